/*
 * Holds the current view model and raises CurrentViewModelChanged on every assignment, even when
 * the same instance is assigned again, so subscribers can refresh.
 */
using System;
using DraleRen.ViewModel;

namespace DraleRen.Helpers;

public class NavigationStore
{
    private BaseViewModel _currentViewModel;

    public BaseViewModel CurrentViewModel
    {
        get => _currentViewModel;
        set
        {
            _currentViewModel = value;
            OnCurrentViewModelChanged();
        }
    }

    public event Action CurrentViewModelChanged;

    private void OnCurrentViewModelChanged()
    {
        CurrentViewModelChanged?.Invoke();
    }
}
