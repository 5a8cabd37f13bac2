/*
 * Robot questionnaire page where several applications can be picked at once. Each selection
 * toggles a value in a private set and rebuilds Answer as a comma-separated list, which enables
 * Next while anything is picked. Next appends the answer to the shared QuestionnaireAnswerStore
 * and moves to SpecifyBrandOfRobotViewModel. Back either trims the store and returns to the CNC
 * models page, or restarts at UtilizingViewModel on the robots-only path.
 */
using DraleRen.Commands;
using DraleRen.Helpers;
using DraleRen.Models;
using DraleRen.Properties;
using System.Collections.Generic;
using System.Windows;
using DraleRen.Models.Json;

namespace DraleRen.ViewModel.Questionnaire.Robots
{
    public class SpecifyApplicationsViewModel : BaseViewModel
    {
        private string _answer;
        private bool _isNextButtonEnabled;
        private int _currentIndexOfQuestion;
        private int _totalNumberOfQuestions;

        /// <summary>
        /// Holds the applications currently picked. The HashSet keeps each value once, so a second
        /// click on the same option removes it.
        /// </summary>
        private readonly HashSet<string> _answers = new HashSet<string>();

        public string QuestionText => Resources.SpecifyApplicationsQuestionText;
        public string OfText => Resources.Of;
        public string SkipQuestionButtonText => Resources.SkipQuestionButtonText;
        public string BackButtonText => Resources.BackButtonText;
        public string NextButtonText => Resources.NextButtonText;
        public string RobotMilling => Resources.RobotMilling;
        public string Additive => Resources.Additive;
        public string TrimmingCutting => Resources.TrimmingCutting;
        public string Polishing => Resources.Polishing;
        public string Welding => Resources.Welding;
        public string PickAndPlaceAssembly => Resources.PickAndPlaceAssembly;
        public string Painting => Resources.Painting;
        public string MachineTending => Resources.MachineTending;

        public string Answer
        {
            get => _answer;
            set
            {
                _answer = value;
                IsNextButtonEnabled = !string.IsNullOrEmpty(Answer);
            }
        }

        public bool IsNextButtonEnabled
        {
            get => _isNextButtonEnabled;
            set
            {
                _isNextButtonEnabled = value;
                OnPropertyChanged(nameof(IsNextButtonEnabled));
            }
        }

        public int CurrentIndexOfQuestion
        {
            get => _currentIndexOfQuestion;
            set
            {
                _currentIndexOfQuestion = value;
                OnPropertyChanged(nameof(CurrentIndexOfQuestion));
            }
        }

        public int TotalNumberOfQuestions
        {
            get => _totalNumberOfQuestions;
            set
            {
                _totalNumberOfQuestions = value;
                OnPropertyChanged(nameof(TotalNumberOfQuestions));
            }
        }

        public RelayCommand OnNextButtonClickCommand { get; }
        public RelayCommand OnBackButtonClickCommand { get; }
        public RelayCommand SetAnswerCommand { get; }

        public SpecifyApplicationsViewModel(NavigationStore navigationStore, QuestionnaireAnswerStore answerStore)
        {
            // The index counts the answers already stored plus this one. On the robots-only path
            // the store holds only the first answer, so this page shows question 2 of 4.
            CurrentIndexOfQuestion = answerStore.Answers.Count + 1;
            TotalNumberOfQuestions = answerStore.TotalNumberOfQuestions;

            // The command parameter must be a boolean saying whether the question was skipped; any
            // other value makes the cast throw.
            OnNextButtonClickCommand = new RelayCommand(
                isQuestionSkipped => NavigateToNextPage(navigationStore,
                    answerStore, ((bool)isQuestionSkipped)));
            OnBackButtonClickCommand = new RelayCommand(_ => NavigateToPreviousPage(navigationStore, answerStore));
            SetAnswerCommand = new RelayCommand(answer => SetAnswer(answer.ToString()));
        }

        private void SetAnswer(string answer)
        {
            // Add returns false when the value is already present, which turns the click into a
            // deselect. For example, Welding, then Painting, then Welding again leaves only
            // Painting.
            if (!_answers.Add(answer))
                _answers.Remove(answer);

            // The values are joined in the set's enumeration order. An empty set gives an empty
            // string, which disables Next again.
            Answer = string.Join(", ", _answers);
        }

        private void NavigateToNextPage(NavigationStore navigationStore,
            QuestionnaireAnswerStore answerStore, bool isQuestionSkipped)
        {
            // A skipped question still records any picks made, or an empty string if there are
            // none.
            answerStore.Answers.Add(new QuestionnaireAnswer()
            {
                Key = "robot_applications",
                Answered = !isQuestionSkipped,
                Question = QuestionText,
                Answer = Answer ?? ""
            });
            navigationStore.CurrentViewModel = new SpecifyBrandOfRobotViewModel(navigationStore, answerStore);
        }

        private void NavigateToPreviousPage(NavigationStore navigationStore, QuestionnaireAnswerStore answerStore)
        {
            // Only the Both path has CNC pages before this one, so only that path edits the store
            // before leaving.
            if (answerStore.QuestionnaireType == QuestionnaireType.Both)
            {
                if (answerStore.Answers.Exists(x => x.Question == QuestionText))
                {
                    // Clears any entry for this question already in the store, so it is not
                    // recorded twice when the page is shown again.
                    answerStore.Answers.RemoveAll(x => x.Question == QuestionText);
                }
                // Removes the last entry, which the CNC models page added on its Next, so that
                // page records it again.
                answerStore.Answers.RemoveAt(answerStore.Answers.Count - 1);
                navigationStore.CurrentViewModel = new CNC.ProvideModelsViewModel(navigationStore,
                    answerStore);
            }
            else
            {
                // The store is dropped here; UtilizingViewModel builds a new one when its Next is
                // pressed.
                navigationStore.CurrentViewModel = new UtilizingViewModel(navigationStore);
            }
        }
    }
}
