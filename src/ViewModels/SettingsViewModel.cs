/*
 * Empty view model that adds nothing to BaseViewModel's busy state.
 */
namespace DalviLin.ViewModels;

public partial class SettingsViewModel : BaseViewModel
{
  public SettingsViewModel()
  {
  }
}
