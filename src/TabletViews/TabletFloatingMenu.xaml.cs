/*
 * A tablet menu view in which the home, back and reload buttons send message objects through the
 * default weak-reference messenger to any registered receivers. The notifications button instead
 * pushes a notifications page onto this view's own navigation stack.
 */
using CommunityToolkit.Mvvm.Messaging;
using DalviLin.Views;
using DalviLin.WeakReferenceMessages;

namespace DalviLin.TabletViews;

public partial class TabletFloatingMenu : ContentView
{
    public TabletFloatingMenu()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Each tap sends a new message instance, and this view keeps no state of its own.
    /// </summary>
    void drMenuHome_Clicked(object sender, EventArgs e)
    {
        WeakReferenceMessenger.Default.Send(new TabletHome());
    }

    void drMenuBack_Clicked(object sender, EventArgs e)
    {
        WeakReferenceMessenger.Default.Send(new TabletBack());
    }

    void drMenuReload_Clicked(object sender, EventArgs e)
    {
        WeakReferenceMessenger.Default.Send(new TabletReload());
    }

    async void drMenuNotifications_Clicked(object sender, EventArgs e)
    {
        // Runs on the main thread because it changes button state and navigation.
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // Disabled before awaiting the push so repeated taps can't open a second notifications
            // page; re-enabled once the push completes.
            drMenuNotifications.IsEnabled = false;
            await Navigation.PushAsync(new NotificationsPage(364d));
            drMenuNotifications.IsEnabled = true;

            return;
        });
    }
}
