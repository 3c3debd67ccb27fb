using DalviLin.Helpers;
using DalviLin.Models;
using DalviLin.ViewModels;

namespace DalviLin.Views;

/// <summary>
/// One bottom column of the front page. Taps go to the headlines page at the root of the
/// navigation stack, so they behave as they do there.
/// </summary>
public partial class ColumnPage : ContentPage, IPageWithTappableElements
{
    public ColumnPage(Func<HeadlinesHomeViewModel, List<IHeadlinesHome>> column)
    {
        InitializeComponent();
        columnCollectionView.ItemsSource = column(Startup.ServiceProvider.GetService<HeadlinesHomeViewModel>());
    }

    IPageWithTappableElements HeadlinesPage => (IPageWithTappableElements)Navigation.NavigationStack[0];

    public void OnHeadlineTapped(object sender, EventArgs e) => HeadlinesPage.OnHeadlineTapped(sender, e);

    public void OnImageTapped(object sender, EventArgs e) => HeadlinesPage.OnImageTapped(sender, e);
}

public class ColumnBottomLeft() : ColumnPage(viewModel => viewModel.ColumnLeftList);

public class ColumnBottomCenter() : ColumnPage(viewModel => viewModel.ColumnCenterList);

public class ColumnBottomRight() : ColumnPage(viewModel => viewModel.ColumnRightList);
