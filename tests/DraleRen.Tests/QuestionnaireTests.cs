using System.IO;
using System.Linq;
using DraleRen.Helpers;
using DraleRen.ViewModel;
using DraleRen.ViewModel.Questionnaire;
using DraleRen.ViewModel.Questionnaire.CNC;
using DraleRen.ViewModel.Questionnaire.Robots;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DraleRen.Tests
{
    public class QuestionnaireTests
    {
        private readonly NavigationStore _store = new NavigationStore();
        private readonly string _resultPath;

        public QuestionnaireTests()
        {
            Program.Settings = SettingsTests.Read();
            _resultPath = Path.Combine(Program.TempFolder, "customer-meta.json");
            File.Delete(_resultPath);
        }

        /// <summary>
        /// Opens the first question the way InstallationView does: from the WhatsNew page.
        /// </summary>
        private UtilizingViewModel Start()
        {
            _store.CurrentViewModel = new WhatsNewViewModel(_store);
            ((WhatsNewViewModel)_store.CurrentViewModel).ChangeViewCommand.Execute(null);
            return Assert.IsType<UtilizingViewModel>(_store.CurrentViewModel);
        }

        private T Page<T>(int index, int total) where T : BaseViewModel
        {
            var page = Assert.IsType<T>(_store.CurrentViewModel);
            dynamic counter = page;
            Assert.Equal(index, (int)counter.CurrentIndexOfQuestion);
            Assert.Equal(total, (int)counter.TotalNumberOfQuestions);
            return page;
        }

        private JArray SavedAnswers() => (JArray)JObject.Parse(File.ReadAllText(_resultPath))["installer-quiz"]["answers"];

        [Fact]
        public void CncPathSavesFourAnswersAndThanks()
        {
            var utilizing = Start();
            Assert.Equal(1, utilizing.CurrentIndexOfQuestion);
            utilizing.SetAnswerCommand.Execute("CNC");
            utilizing.OnNextButtonClickCommand.Execute(false);

            var equipment = Page<TypeOfEquipmentViewModel>(2, 4);
            equipment.SetAnswerCommand.Execute(equipment.FiveAxisMachine);
            equipment.OnNextButtonClickCommand.Execute(false);

            var models = Page<ProvideModelsViewModel>(3, 4);
            models.Answer = "Mill 500";
            models.OnNextButtonClickCommand.Execute(false);

            var dealer = Page<NotificationFromDealerViewModel>(4, 4);
            dealer.SetAnswerCommand.Execute(dealer.YesButtonText);
            dealer.OnFinishButtonClickCommand.Execute(false);

            var answers = SavedAnswers();
            Assert.Equal(new[] { "cnc_or_robots", "cnc_type", "cnc_models", "dealer_contact" }, answers.Select(x => (string)x["Key"]));
            Assert.Equal(new[] { "CNC", equipment.FiveAxisMachine, "Mill 500", dealer.YesButtonText }, answers.Select(x => (string)x["Answer"]));
            Assert.All(answers, x => Assert.True((bool)x["Answered"]));
            Assert.Equal("Thank you for your answers!", Assert.IsType<WhatsNewViewModel>(_store.CurrentViewModel).PurposeOfUseQuestionText);
        }

        [Fact]
        public void SkipLeadsToDealerPageAndBackLeavesNoAnswer()
        {
            Start().OnNextButtonClickCommand.Execute(true);
            var dealer = Page<NotificationFromDealerViewModel>(2, 2);

            dealer.OnBackButtonClickCommand.Execute(null);
            Assert.IsType<UtilizingViewModel>(_store.CurrentViewModel);

            // The answers that the store still holds are those saved with the next finish.
            dealer.OnFinishButtonClickCommand.Execute(true);
            Assert.Equal(new[] { "dealer_contact" }, SavedAnswers().Select(x => (string)x["Key"]));
        }

        [Fact]
        public void BothLeadsFromCncPagesToRobotApplications()
        {
            var utilizing = Start();
            utilizing.SetAnswerCommand.Execute("Both");
            Assert.Equal(6, utilizing.TotalNumberOfQuestions);
            utilizing.OnNextButtonClickCommand.Execute(false);
            Page<TypeOfEquipmentViewModel>(2, 6).OnNextButtonClickCommand.Execute(true);
            Page<ProvideModelsViewModel>(3, 6).OnNextButtonClickCommand.Execute(true);

            Page<SpecifyApplicationsViewModel>(4, 6);
        }

        [Fact]
        public void ChoosingAnApplicationTwiceTakesItOut()
        {
            var utilizing = Start();
            utilizing.SetAnswerCommand.Execute("Robots");
            utilizing.OnNextButtonClickCommand.Execute(false);
            var applications = Page<SpecifyApplicationsViewModel>(2, 4);

            applications.SetAnswerCommand.Execute(applications.Welding);
            applications.SetAnswerCommand.Execute(applications.Painting);
            applications.SetAnswerCommand.Execute(applications.Welding);
            Assert.Equal(applications.Painting, applications.Answer);

            applications.SetAnswerCommand.Execute(applications.Painting);
            Assert.False(applications.IsNextButtonEnabled);
        }

        [Fact]
        public void BackFromModelsDropsTheEquipmentAnswer()
        {
            var utilizing = Start();
            utilizing.SetAnswerCommand.Execute("CNC");
            utilizing.OnNextButtonClickCommand.Execute(false);
            Page<TypeOfEquipmentViewModel>(2, 4).OnNextButtonClickCommand.Execute(true);

            Page<ProvideModelsViewModel>(3, 4).OnBackButtonClickCommand.Execute(null);

            Page<TypeOfEquipmentViewModel>(2, 4);
        }
    }
}
