/*
 * Shared busy flag for view models; IsNotBusy is raised whenever IsBusy changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DalviLin.ViewModels;

  public partial class BaseViewModel : ObservableObject
  {
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsNotBusy))]
    private bool isBusy;
    public bool IsNotBusy => !IsBusy;
  }
