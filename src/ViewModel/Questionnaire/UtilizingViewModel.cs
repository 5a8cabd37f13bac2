/*
 * First questionnaire page, asking whether CNC machines, robots or both are used. Next builds a
 * new QuestionnaireAnswerStore holding this answer and sets the questionnaire type and total
 * question count from the chosen value. It then opens the first page of the matching branch, or
 * the dealer question when no value matched. Later pages share that store, so coming back here and
 * pressing Next starts a fresh list.
 */
using DraleRen.Commands;
using DraleRen.Helpers;
using DraleRen.Models;
using DraleRen.Properties;
using DraleRen.ViewModel.Questionnaire.CNC;
using System.Collections.Generic;
using DraleRen.Models.Json;
using DraleRen.ViewModel.Questionnaire.Robots;

namespace DraleRen.ViewModel.Questionnaire
{
    public class UtilizingViewModel : BaseViewModel
    {
        private string _answer;
        private bool _isNextButtonEnabled;
        private int _currentIndexOfQuestion;
        private int _totalNumberOfQuestions;

        public string QuestionText => Resources.UtilizingQuestionText;
        public string Answer
        {
            get { return _answer; }
            set
            {
                _answer = value;
                // The first non-empty answer enables Next, and nothing in this setter disables it
                // again.
                if (!string.IsNullOrEmpty(Answer))
                {
                    IsNextButtonEnabled = true;
                }

                // Updates the total shown on this page before Next: 6 when the answer equals the
                // Both resource text, otherwise 4. Answer must not be null here, since Equals is
                // called on it.
                if(Answer.Equals(Resources.BothButtonText))
                {
                    TotalNumberOfQuestions = 6;
                }
                else
                {
                    TotalNumberOfQuestions = 4;
                }

            }
        }
        public bool IsNextButtonEnabled
        {
            get { return _isNextButtonEnabled; }
            set
            {
                _isNextButtonEnabled = value;
                OnPropertyChanged(nameof(IsNextButtonEnabled));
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

        public string CNCButtonText { get; } = Resources.CNCButtonText;
        public string RobotsButtonText { get; } = Resources.RobotsButtonText;
        public string BothButtonText { get; } = Resources.BothButtonText;
        public string NextButtonText { get; } = Resources.NextButtonText;
        public string SkipQuestionButtonText { get; } = Resources.SkipQuestionButtonText;
        public string OfText { get; } = Resources.Of;
        public RelayCommand OnNextButtonClickCommand { get; }
        public RelayCommand SetAnswerCommand { get; }

        public UtilizingViewModel(NavigationStore navigationStore)
        {
            // This page is always question 1; a total of 4 matches the CNC and Robots paths until
            // an answer says otherwise.
            CurrentIndexOfQuestion = 1;
            TotalNumberOfQuestions = 4;
            OnNextButtonClickCommand = new RelayCommand(isQuestionSkipped => NavigateToNextPage(navigationStore, ((bool)isQuestionSkipped)));
            SetAnswerCommand = new RelayCommand(answer => Answer = (answer).ToString());
        }

        private void NavigateToNextPage(NavigationStore navigationStore, bool isQuestionSkipped)
        {
            var answerStore = new QuestionnaireAnswerStore()
            {
                Answers = new List<QuestionnaireAnswer>()
                {
                    new QuestionnaireAnswer()
                    {
                        // This entry starts the list, and SpecifyApplicationsViewModel derives its
                        // shown index from the list's count.
                        Key = "cnc_or_robots",
                        Answered = !isQuestionSkipped,
                        Question = QuestionText,
                        Answer = Answer ?? ""
                    }
                }
            };
            // The branch compares Answer with the literal strings, not with the resource texts
            // used above. Skipping only sets Answered, so a skipped question with an earlier pick
            // still follows that pick.
            switch (Answer)
            {
                case "CNC":
                    answerStore.QuestionnaireType = QuestionnaireType.CNC;
                    answerStore.TotalNumberOfQuestions = 4;
                    navigationStore.CurrentViewModel = new TypeOfEquipmentViewModel(navigationStore,  answerStore);
                    break;

                case "Robots":
                    answerStore.QuestionnaireType = QuestionnaireType.Robots;
                    answerStore.TotalNumberOfQuestions = 4;
                    navigationStore.CurrentViewModel = new SpecifyApplicationsViewModel(navigationStore,  answerStore);
                    break;

                case "Both":
                    answerStore.QuestionnaireType = QuestionnaireType.Both;
                    answerStore.TotalNumberOfQuestions = 6;
                    navigationStore.CurrentViewModel = new TypeOfEquipmentViewModel(navigationStore,  answerStore);
                    break;

                // Reached when nothing was picked or the answer matches none of the literals. The
                // total of 2 counts this question and the dealer question.
                default:
                    answerStore.QuestionnaireType = QuestionnaireType.Skipped;
                    answerStore.TotalNumberOfQuestions = 2;
                    navigationStore.CurrentViewModel = new NotificationFromDealerViewModel(navigationStore,
                        answerStore);
                    break;
            }
        }
    }
}
