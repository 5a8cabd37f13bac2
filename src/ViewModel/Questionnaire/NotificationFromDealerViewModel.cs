/*
 * Last questionnaire page, asking whether the user wants contact from a dealer, and the point
 * where the collected answers are saved. Finish appends this page's answer to the shared
 * QuestionnaireAnswerStore. It then writes the whole list with a Unix timestamp as indented JSON
 * to customer-meta.json in Program.TempFolder, and shows WhatsNewViewModel with its thank-you
 * texts. Back trims answers from the store so the earlier page can record its own again, then
 * picks that page from the store's QuestionnaireType.
 */
using DraleRen.Commands;
using DraleRen.Helpers;
using DraleRen.Models;
using DraleRen.Properties;
using System.IO;
using Newtonsoft.Json;
using System.Linq;
using DraleRen.Models.Json;

namespace DraleRen.ViewModel.Questionnaire
{
    public class NotificationFromDealerViewModel : BaseViewModel
    {
        private string _answer;
        private bool _isFinishButtonEnabled;
        private int _currentIndexOfQuestion;
        private int _totalNumberOfQuestions;

        public string QuestionText => Resources.NotificationFromDealerQuestionText;
        public string YesButtonText => Resources.Yes;
        public string NoButtonText => Resources.No;
        public string FinishButtonText => Resources.FinishButtonText;
        public string OfText => Resources.Of;
        /// <summary>
        /// A non-empty answer enables Finish. Only IsFinishButtonEnabled raises a change
        /// notification here, not Answer itself.
        /// </summary>
        public string Answer
        {
            get { return _answer; }
            set
            {
                _answer = value;
                IsFinishButtonEnabled = !string.IsNullOrEmpty(Answer);
            }
        }
        public bool IsFinishButtonEnabled
        {
            get { return _isFinishButtonEnabled; }
            set
            {
                _isFinishButtonEnabled = value;
                OnPropertyChanged(nameof(IsFinishButtonEnabled));
            }
        }

        public int CurrentIndexOfQuestion
        {
            get { return _currentIndexOfQuestion; }
            set
            {
                _currentIndexOfQuestion = value;
                OnPropertyChanged(nameof(CurrentIndexOfQuestion));
            }
        }

        public int TotalNumberOfQuestions
        {
            get { return _totalNumberOfQuestions; }
            set
            {
                _totalNumberOfQuestions = value;
                OnPropertyChanged(nameof(TotalNumberOfQuestions));
            }
        }

        public RelayCommand OnFinishButtonClickCommand { get; }
        public RelayCommand OnBackButtonClickCommand { get; }
        public RelayCommand SetAnswerCommand { get; }
        public string SkipQuestionButtonText { get; } = Resources.SkipQuestionButtonText;
        public string BackButtonText { get; } = Resources.BackButtonText;
        public NotificationFromDealerViewModel(NavigationStore navigationStore,
            QuestionnaireAnswerStore answerStore)
        {
            // This page is always the last one, so its index equals the total: 4 of 4 for CNC or
            // Robots, 6 of 6 for Both, and 2 of 2 when the first question led nowhere.
            CurrentIndexOfQuestion = answerStore.TotalNumberOfQuestions;
            TotalNumberOfQuestions = answerStore.TotalNumberOfQuestions;

            // The command parameter must be a boolean saying whether the question was skipped; any
            // other value makes the cast throw.
            OnFinishButtonClickCommand = new RelayCommand(
                isQuestionSkipped => NavigateToNextPage(navigationStore,
                    answerStore, ((bool)isQuestionSkipped)));
            OnBackButtonClickCommand = new RelayCommand(_ => NavigateToPreviousPage(navigationStore, answerStore));
            // The parameter's ToString becomes the answer, so the command needs a non-null
            // parameter.
            SetAnswerCommand = new RelayCommand(answer => Answer = (answer).ToString());
        }

        private void NavigateToNextPage(NavigationStore navigationStore,
            QuestionnaireAnswerStore answerStore, bool isQuestionSkipped)
        {
            // A skipped question still stores whatever answer was picked, or an empty string when
            // none was.
            answerStore.Answers.Add(new QuestionnaireAnswer()
            {
                Key = "dealer_contact",
                Answered = !isQuestionSkipped,
                Question = QuestionText,
                Answer = Answer ?? ""
            });

            Directory.CreateDirectory(Program.TempFolder);
            var path = Path.Combine(Program.TempFolder, "customer-meta.json");
            // Unix time in whole seconds, truncated by the int cast.
            var timestamp = (int)System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1)).TotalSeconds;
            var model = new QuestionnaireModel
            {
                InstallerQuiz = new InstallerQuiz()
                {
                    Timestamp = timestamp,
                    Answers = answerStore.Answers
                }
            };
            // File.CreateText replaces any earlier file of that name, so each Finish writes only
            // the current answer list.
            using (var writer = File.CreateText(path))
                writer.Write(JsonConvert.SerializeObject(model, Newtonsoft.Json.Formatting.Indented));

            var viewModel = new WhatsNewViewModel(navigationStore);
            // Runs before CurrentViewModel is set because the WhatsNewViewModel text setters raise
            // no change notification; the new texts are already in place when the view first reads
            // them.
            viewModel.ChangeTextOfSurveyPanel();
            navigationStore.CurrentViewModel = viewModel;
        }

        private void NavigateToPreviousPage(NavigationStore navigationStore, QuestionnaireAnswerStore answerStore)
        {
            // Drops any entry already stored under this question text, so this page leaves no
            // answer behind.
            if (answerStore.Answers.Any(x => x.Question == QuestionText))
            {
                answerStore.Answers.RemoveAll(x => x.Question == QuestionText);
            }
            // Then removes the last entry, which the previous page added on its Next, so that page
            // records it again. On the skipped path the list holds only the cnc_or_robots entry,
            // and this leaves it empty.
            answerStore.Answers.RemoveAt(answerStore.Answers.Count - 1);

            // Robots and Both fall to the default and return to the robot brand page; CNC returns
            // to the models page, and Skipped restarts at the first question.
            switch (answerStore.QuestionnaireType)
            {
                case QuestionnaireType.CNC:
                    navigationStore.CurrentViewModel = new CNC.ProvideModelsViewModel(navigationStore, answerStore);
                    break;
                case QuestionnaireType.Skipped:
                    navigationStore.CurrentViewModel = new UtilizingViewModel(navigationStore);
                    break;
                default:
                    navigationStore.CurrentViewModel = new Robots.SpecifyBrandOfRobotViewModel(navigationStore, answerStore);
                    break;
            }
        }
    }
}
