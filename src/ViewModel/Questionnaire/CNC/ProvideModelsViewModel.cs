/*
 * Drives the CNC questionnaire step that asks for machine models as free text. The answer arrives
 * through SetAnswerCommand. Next stores it in the shared QuestionnaireAnswerStore under
 * "cnc_models" and moves to the robot applications step when QuestionnaireType is Both, or to the
 * dealer notification step otherwise. Back removes stored answers and returns to the equipment
 * type step.
 */
using System.Linq;
using DraleRen.Commands;
using DraleRen.Helpers;
using DraleRen.Models;
using DraleRen.Models.Json;
using DraleRen.Properties;
using DraleRen.ViewModel.Questionnaire.Robots;

namespace DraleRen.ViewModel.Questionnaire.CNC
{
    public class ProvideModelsViewModel : BaseViewModel
    {
        private string _answer;
        private bool _isNextButtonEnabled;
        private int _currentIndexOfQuestion;
        private int _totalNumberOfQuestions;

        public string QuestionText => Resources.ProvideModelsQuestionText;
        public string OfText => Resources.Of;
        public string SkipQuestionButtonText { get; } = Resources.SkipQuestionButtonText;
        public string BackButtonText { get; } = Resources.BackButtonText;
        public string NextButtonText { get; } = Resources.NextButtonText;
        public string Answer
        {
            get => _answer;
            set
            {
                _answer = value;
                // Next is enabled only while the answer is non-empty, and it is disabled again
                // when the answer is cleared.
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

        public ProvideModelsViewModel(NavigationStore navigationStore, QuestionnaireAnswerStore answerStore)
        {
            // The step number is one past the count of stored answers, so with 2 answers stored
            // this shows question 3.
            CurrentIndexOfQuestion = answerStore.Answers.Count + 1;
            TotalNumberOfQuestions = answerStore.TotalNumberOfQuestions;

            // The command parameter must be a bool that says whether Skip was pressed; any other
            // value throws on the cast.
            OnNextButtonClickCommand = new RelayCommand(isQuestionSkipped => NavigateToNextPage(navigationStore, answerStore, (bool)isQuestionSkipped));
            OnBackButtonClickCommand = new RelayCommand(_ => NavigateToPreviousPage(navigationStore, answerStore));
            SetAnswerCommand = new RelayCommand(answer => Answer = answer.ToString());
        }

        private void NavigateToNextPage(NavigationStore navigationStore, QuestionnaireAnswerStore answerStore, bool isQuestionSkipped)
        {
            // A skipped question is still recorded, with Answered set to false, and a null answer
            // is stored as an empty string.
            answerStore.Answers.Add(new QuestionnaireAnswer
            {
                Key = "cnc_models",
                Answered = !isQuestionSkipped,
                Question = QuestionText,
                Answer = Answer ?? ""
            });

            if (answerStore.QuestionnaireType == QuestionnaireType.Both)
            {
                navigationStore.CurrentViewModel = new SpecifyApplicationsViewModel(navigationStore, answerStore);
            }
            else
            {
                navigationStore.CurrentViewModel = new NotificationFromDealerViewModel(navigationStore, answerStore);

            }
        }

        private void NavigateToPreviousPage(NavigationStore navigationStore, QuestionnaireAnswerStore answerStore)
        {
            // Drops any answer already stored for this question, matched by its question text.
            if (answerStore.Answers.Any(x => x.Question == QuestionText))
            {
                answerStore.Answers.RemoveAll(x => x.Question == QuestionText);
            }

            // It then drops the last remaining answer, which in forward order is the equipment
            // type answer, so that step is answered afresh. With no answers left, RemoveAt(-1)
            // throws ArgumentOutOfRangeException.
            answerStore.Answers.RemoveAt(answerStore.Answers.Count - 1);
            navigationStore.CurrentViewModel = new TypeOfEquipmentViewModel(navigationStore, answerStore);
        }
    }
}
