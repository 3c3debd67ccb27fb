/*
 * Content view whose code-behind only loads its XAML-defined layout.
 */
namespace DalviLin.Views;

public partial class DRActivityIndicator : ContentView
{
    public DRActivityIndicator()
    {
        InitializeComponent();
    }
}
