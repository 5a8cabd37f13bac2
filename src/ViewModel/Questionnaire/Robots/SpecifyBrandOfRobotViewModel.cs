/*
 * Drives the robot questionnaire step where the user picks one or more robot brands from a
 * filterable list and can add brands that are not listed. BrandsList holds the brands with their
 * checked state, and BrandsCollectionView shows only those whose name contains BrandsFilter.
 * SelectedItemsList holds the chosen names, and the commands keep it in step with the checked
 * flags. Next stores the joined selection under "robot_models" and goes to the dealer notification
 * step; Back removes stored answers and returns to the applications step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using DraleRen.Commands;
using DraleRen.Helpers;
using DraleRen.Models;
using DraleRen.Models.Json;
using DraleRen.Properties;

namespace DraleRen.ViewModel.Questionnaire.Robots
{
    public class SpecifyBrandOfRobotViewModel : BaseViewModel
    {
        private string _brandsFilter = string.Empty;
        private int _currentIndexOfQuestion;
        private bool _isCreateBrandPanelVisible;
        private int _totalNumberOfQuestions;

        /// <summary>
        /// These are the built-in brands, and AddBrand appends new ones. Each instance of the view
        /// model starts again from this list.
        /// </summary>
        public ObservableCollection<RobotBrand> BrandsList { get; } = new ObservableCollection<RobotBrand>
        {
            new RobotBrand { Name = "ABB" },
            new RobotBrand { Name = "Annin" },
            new RobotBrand { Name = "AUBO" },
            new RobotBrand { Name = "Borunte" },
            new RobotBrand { Name = "Comau" },
            new RobotBrand { Name = "Dobot" },
            new RobotBrand { Name = "Doosan" },
            new RobotBrand { Name = "Efort" },
            new RobotBrand { Name = "Eidos" },
            new RobotBrand { Name = "Epson" },
            new RobotBrand { Name = "EVS" },
            new RobotBrand { Name = "Fanuc" },
            new RobotBrand { Name = "Han's" },
            new RobotBrand { Name = "Hyundai" },
            new RobotBrand { Name = "IIMT" },
            new RobotBrand { Name = "Jaka" },
            new RobotBrand { Name = "Kuka" },
            new RobotBrand { Name = "Kawasaki" },
            new RobotBrand { Name = "LNC" },
            new RobotBrand { Name = "Mitsubishi" },
            new RobotBrand { Name = "Motoman" },
            new RobotBrand { Name = "Nachi" },
            new RobotBrand { Name = "Newker" },
            new RobotBrand { Name = "Regal" },
            new RobotBrand { Name = "Siasun" },
            new RobotBrand { Name = "Staubli" },
            new RobotBrand { Name = "Step Robotics" },
            new RobotBrand { Name = "Tormach" },
            new RobotBrand { Name = "uFactory" },
            new RobotBrand { Name = "Universal" }
        };

        /// <summary>
        /// Default view over BrandsList; the constructor sets its Filter to FilterBrands.
        /// </summary>
        public ICollectionView BrandsCollectionView { get; }

        public string BrandsFilter
        {
            get => _brandsFilter;
            set
            {
                _brandsFilter = value;
                OnPropertyChanged(nameof(BrandsFilter));

                // Refresh re-runs FilterBrands against the new text. The create panel is shown
                // only while the filter is non-empty.
                BrandsCollectionView.Refresh();
                IsCreateBrandPanelVisible = value != string.Empty && !string.IsNullOrEmpty(value);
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
        public bool IsCreateBrandPanelVisible
        {
            get => _isCreateBrandPanelVisible;
            set
            {
                _isCreateBrandPanelVisible = value;
                OnPropertyChanged(nameof(IsCreateBrandPanelVisible));
            }
        }
        public string QuestionText => Resources.SpecifyBrandQuestionText;
        public string OfText => Resources.Of;
        public string SkipQuestionButtonText => Resources.SkipQuestionButtonText;
        public string BackButtonText => Resources.BackButtonText;
        public string NextButtonText => Resources.NextButtonText;
        public string SelectOption => Resources.SelectOptionText;
        public string Create => Resources.Create;
        public int TotalNumberOfQuestions
        {
            get => _totalNumberOfQuestions;
            set
            {
                _totalNumberOfQuestions = value;
                OnPropertyChanged(nameof(TotalNumberOfQuestions));
            }
        }

        public RelayCommand AddBrandCommand { get; }
        public RelayCommand ClearSelectedItemsListCommand { get; }
        public RelayCommand OnBackButtonClickCommand { get; }
        public RelayCommand OnNextButtonClickCommand { get; }
        public RelayCommand RemoveSelectedItemCommand { get; }
        public RelayCommand SelectedItemsCommand { get; }
        public ObservableCollection<string> SelectedItemsList { get; } = new ObservableCollection<string>();

        public SpecifyBrandOfRobotViewModel(NavigationStore navigationStore, QuestionnaireAnswerStore answerStore)
        {
            // The view and its filter must exist before anything assigns BrandsFilter, because the
            // setter calls Refresh on the view.
            BrandsCollectionView = CollectionViewSource.GetDefaultView(BrandsList);
            BrandsCollectionView.Filter = FilterBrands;

            CurrentIndexOfQuestion = answerStore.Answers.Count + 1;
            TotalNumberOfQuestions = answerStore.TotalNumberOfQuestions;

            AddBrandCommand = new RelayCommand(brand => AddBrand((string)brand));
            ClearSelectedItemsListCommand = new RelayCommand(_ => ClearSelectedItemsList());
            OnBackButtonClickCommand = new RelayCommand(_ => NavigateToPreviousPage(navigationStore, answerStore));
            OnNextButtonClickCommand = new RelayCommand(isQuestionSkipped => NavigateToNextPage(navigationStore, answerStore, (bool)isQuestionSkipped));
            RemoveSelectedItemCommand = new RelayCommand(item => RemoveSelectedItem((string)item));
            SelectedItemsCommand = new RelayCommand(item => UpdateSelectedItemsList((string)item));
        }

        private void AddBrand(string brand)
        {
            // Typed names are matched case-insensitively, so "kuka" finds "Kuka". The list's
            // spelling is the one selected, and no duplicate brand is created.
            if (BrandsList.Any(x => string.Equals(x.Name, brand, StringComparison.CurrentCultureIgnoreCase)))
            {
                var name = BrandsList.First(x => string.Equals(x.Name, brand, StringComparison.CurrentCultureIgnoreCase)).Name;
                // An already selected name is left alone, because UpdateSelectedItemsList would
                // toggle it off.
                if (!SelectedItemsList.Contains(name))
                    UpdateSelectedItemsList(name);
            }
            else
            {
                // An unknown name becomes a new brand that is already checked and selected.
                BrandsList.Add(new RobotBrand {Name = brand, IsChecked = true});
                SelectedItemsList.Add(brand);
            }
            
            // Clearing the filter refreshes the view to show all brands and hides the create
            // panel.
            BrandsFilter = string.Empty;
        }

        private void ClearSelectedItemsList()
        {
            // Brand lookup here is case-sensitive, so a selected name that no brand carries with
            // that exact spelling makes First throw.
            foreach (var selectedItem in SelectedItemsList)
            {
                BrandsList.First(x => x.Name == selectedItem).IsChecked = false;
            }

            SelectedItemsList.Clear();
            BrandsFilter = string.Empty;
        }

        private bool FilterBrands(object obj)
        {
            // Case-insensitive substring match: "ku" keeps "Kuka". An empty filter keeps every
            // brand, because IndexOf of an empty string returns 0.
            return obj is RobotBrand robot && robot.Name.IndexOf(BrandsFilter, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        private void NavigateToNextPage(NavigationStore navigationStore, QuestionnaireAnswerStore answerStore, bool isQuestionSkipped)
        {
            // Selected names are joined in selection order, for example "ABB, Fanuc". With nothing
            // selected, the answer is an empty string.
            answerStore.Answers.Add(new QuestionnaireAnswer
            {
                Key = "robot_models",
                Answered = !isQuestionSkipped,
                Question = QuestionText,
                Answer = SelectedItemsList.Any() ? string.Join(", ", SelectedItemsList) : string.Empty
            });

            navigationStore.CurrentViewModel = new NotificationFromDealerViewModel(navigationStore, answerStore);
        }

        private void NavigateToPreviousPage(NavigationStore navigationStore, QuestionnaireAnswerStore answerStore)
        {
            // Removes any answer already stored for this question, matched by its question text.
            if (answerStore.Answers.Any(x => x.Question == QuestionText))
            {
                answerStore.Answers.RemoveAll(x => x.Question == QuestionText);
            }

            // It then drops the last remaining answer, so the applications step is answered again.
            // This throws when no answers remain.
            answerStore.Answers.RemoveAt(answerStore.Answers.Count - 1);
            navigationStore.CurrentViewModel = new SpecifyApplicationsViewModel(navigationStore, answerStore);
        }

        private void RemoveSelectedItem(string item)
        {
            // Unchecks the brand found by exact name and removes it from the selection.
            BrandsList.First(x => x.Name == item).IsChecked = false;
            SelectedItemsList.Remove(item);
        }

        private void UpdateSelectedItemsList(string item)
        {
            // Acts as a toggle: a selected name is unchecked and removed, and any other name is
            // checked and added. The brand is found case-insensitively, but the name is stored
            // exactly as passed.
            if (SelectedItemsList.Contains(item))
            {
                BrandsList.First(x => string.Equals(x.Name, item, StringComparison.CurrentCultureIgnoreCase)).IsChecked = false;
                SelectedItemsList.Remove(item);
            }
            else
            {
                BrandsList.First(x => string.Equals(x.Name, item, StringComparison.CurrentCultureIgnoreCase)).IsChecked = true;
                SelectedItemsList.Add(item);
            }
        }
    }
}
