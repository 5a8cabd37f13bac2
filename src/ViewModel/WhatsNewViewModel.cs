/*
 * Backs the What's New screen: five slide texts, a survey prompt with its button text, and a
 * command that starts the questionnaire at UtilizingViewModel on the shared NavigationStore.
 */
using DraleRen.Commands;
using DraleRen.Helpers;
using DraleRen.Properties;
using DraleRen.ViewModel.Questionnaire;
using System.Windows.Input;


namespace DraleRen.ViewModel
{
    public class WhatsNewViewModel : BaseViewModel
    {
        public ICommand ChangeViewCommand { get; }

        /// <summary>
        /// Settable but without change notification, so ChangeTextOfSurveyPanel has to run before a
        /// view reads these two texts.
        /// </summary>
        public string PurposeOfUseQuestionText { get; set; } = Resources.PurposeOfUseQuestionText;

        public string AnswerQuestionsButtonText { get; set; } = Resources.AnswerQuestionsButtonText;

        public string Slide1Text { get; } = Resources.Slide1Text;

        public string Slide2Text { get; } = Resources.Slide2Text;

        public string Slide3Text { get; } = Resources.Slide3Text;

        public string Slide4Text { get; } = Resources.Slide4Text;

        public string Slide5Text { get; } = Resources.Slide5Text;

        public WhatsNewViewModel(NavigationStore navigationStore)
        {
            // Each use creates a new UtilizingViewModel, so answering again builds a new answer
            // store.
            ChangeViewCommand = new NavigateCommand<UtilizingViewModel>(navigationStore, () => new UtilizingViewModel(navigationStore));
        }

        public void ChangeTextOfSurveyPanel()
        {
            PurposeOfUseQuestionText = Resources.ThanksForAnswers;
            AnswerQuestionsButtonText = Resources.ChangeAnswers;
        }
    }
}
