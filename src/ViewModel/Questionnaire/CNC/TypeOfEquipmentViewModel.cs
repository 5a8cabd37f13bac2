/*
 * Drives the CNC questionnaire step where the user picks a type of equipment from fixed resource
 * labels exposed as properties. SetAnswerCommand stores the choice. Next adds it to the shared
 * QuestionnaireAnswerStore under "cnc_type" and opens the models step. Back returns to
 * UtilizingViewModel without touching the stored answers.
 */
using DraleRen.Commands;
using DraleRen.Helpers;
using DraleRen.Models;
using DraleRen.Models.Json;
using DraleRen.Properties;

namespace DraleRen.ViewModel.Questionnaire.CNC
{
    public class TypeOfEquipmentViewModel : BaseViewModel
    {
        private string _answer;
        private bool _isNextButtonEnabled;
        private int _currentIndexOfQuestion;
        private int _totalNumberOfQuestions;

        public string QuestionText => Resources.TypeOfEquipmentQuestionText;
        public string OfText => Resources.Of;
        public string SkipQuestionButtonText { get; } = Resources.SkipQuestionButtonText;
        public string BackButtonText { get; } = Resources.BackButtonText;
        public string NextButtonText { get; } = Resources.NextButtonText;
        public string ThreeAxisMachine { get; } = Resources.ThreeAxisMachine;
        public string FiveAxisMachine { get; } = Resources.FiveAxisMachine;
        public string MillTurnMachine { get; } = Resources.MillTurnMachine;
        public string SwissType { get; } = Resources.SwissType;
        public string Router { get; } = Resources.Router;
        public string AdditiveHybridWireEDM { get; } = Resources.AdditiveHybridWireEDM;
        public string Answer
        {
            get => _answer;
            set
            {
                _answer = value;

                // Next is only ever switched on here. Once a non-empty answer has been set,
                // clearing it later leaves the button enabled.
                if (!string.IsNullOrEmpty(Answer))
                {
                    IsNextButtonEnabled = true;
                }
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

        public TypeOfEquipmentViewModel(NavigationStore navigationStore, QuestionnaireAnswerStore answerStore)
        {
            // With no answers stored yet, this shows question 1 of the total.
            CurrentIndexOfQuestion = answerStore.Answers.Count + 1;
            TotalNumberOfQuestions = answerStore.TotalNumberOfQuestions;

            // The parameter is cast to bool; true means Skip was pressed, and the answer is then
            // stored with Answered set to false.
            OnNextButtonClickCommand = new RelayCommand(isQuestionSkipped => NavigateToNextPage(navigationStore, answerStore, (bool)isQuestionSkipped));
            OnBackButtonClickCommand = new RelayCommand(_ => NavigateToPreviousPage(navigationStore));
            // The answer is the parameter's ToString text, and a null parameter throws
            // NullReferenceException.
            SetAnswerCommand = new RelayCommand(answer => Answer = answer.ToString());
        }

        private void NavigateToNextPage(NavigationStore navigationStore, QuestionnaireAnswerStore answerStore, bool isQuestionSkipped)
        {
            // A null answer is stored as an empty string, so a skipped question still yields a
            // complete entry.
            answerStore.Answers.Add(new QuestionnaireAnswer
            {
                Key = "cnc_type",
                Answered = !isQuestionSkipped,
                Question = QuestionText,
                Answer = Answer ?? ""
            });

            navigationStore.CurrentViewModel = new ProvideModelsViewModel(navigationStore, answerStore);
        }

        /// <summary>
        /// Back removes no answer, because this step adds its own answer only when Next is pressed.
        /// </summary>
        private void NavigateToPreviousPage(NavigationStore navigationStore)
        {
            navigationStore.CurrentViewModel = new UtilizingViewModel(navigationStore);
        }
    }
}
