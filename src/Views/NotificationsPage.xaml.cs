using DalviLin.Helpers;
using DalviLin.ViewModels;

namespace DalviLin.Views;

/// <summary>
/// The urgent ad and the urgent headlines, loaded again each time the page appears.
/// </summary>
public partial class NotificationsPage : ContentPage, IPageWithTappableElements
{
    readonly NotificationsViewModel viewModel = Startup.ServiceProvider.GetService<NotificationsViewModel>();

    /// <param name="width">The width the list takes: the screen's on a phone, a column on a tablet.</param>
    public NotificationsPage(double width)
    {
        InitializeComponent();
        notificationsCollectionView.WidthRequest = width;
        BindingContext = viewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await viewModel.LoadNotifications();
    }

    /// <summary>
    /// An urgent headline or the urgent ad carries its link as the tap's parameter: a mailto link
    /// opens the mail app, any other the browser.
    /// </summary>
    public async void OnHeadlineTapped(object sender, EventArgs e)
    {
        string url = (e as TappedEventArgs)?.Parameter as string;
        if (string.IsNullOrWhiteSpace(url))
            return;
        if (url.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
            await Launcher.OpenAsync(url);
        else
            await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
    }

    public void OnImageTapped(object sender, EventArgs e) => OnHeadlineTapped(sender, e);

    async void drMenuHome_Clicked(object sender, EventArgs e) => await Navigation.PopToRootAsync();

    async void drMenuReload_Clicked(object sender, EventArgs e) => await viewModel.LoadNotifications();

    async void drMenuSettings_Clicked(object sender, EventArgs e) => await Navigation.PushAsync(new SettingsPage());
}
