/*
 * Page code-behind that only loads its XAML layout through InitializeComponent.
 */
using DalviLin.ViewModels;

namespace DalviLin.Views;

  public partial class TestPage : ContentPage
  {
    public TestPage()
    {
      InitializeComponent();
    }
  }
