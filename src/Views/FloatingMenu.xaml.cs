using CommunityToolkit.Mvvm.Messaging;
using DalviLin.Models;
using DalviLin.ViewModels;
using DalviLin.WeakReferenceMessages;

namespace DalviLin.Views;

/// <summary>
/// The phone's floating menu on the headlines page: reload, columns, notifications.
/// </summary>
public partial class FloatingMenu : ContentView
{
    const string imageColumns = "button_columns_all.png";
    const string imageTop = "button_columns_top.png";

    public FloatingMenu()
    {
        InitializeComponent();
    }

    void drMenuReload_Clicked(object sender, EventArgs e)
    {
        // The reload scrolls the list to the top, so the columns button starts over.
        drMenuColumns.Source = imageColumns;
        WeakReferenceMessenger.Default.Send(new ReloadDR(true));
    }

    /// <summary>
    /// Goes to the column links (the DR_Headline items that open the column pages), and pressed
    /// again back to the top; the image shows where the next press goes.
    /// </summary>
    void drMenuColumns_Clicked(object sender, EventArgs e)
    {
        if (drMenuColumns.Source is FileImageSource { File: imageTop })
        {
            drMenuColumns.Source = imageColumns;
            WeakReferenceMessenger.Default.Send(new ScrollTo(0));
            return;
        }

        var headlines = (BindingContext as HeadlinesHomeViewModel).HeadlinesHomeObservableCollection;
        var firstColumnLink = headlines.OfType<DR_Headline>().FirstOrDefault(h => h.href.StartsWith("column"));
        if (firstColumnLink == null)
            return;

        drMenuColumns.Source = imageTop;
        WeakReferenceMessenger.Default.Send(new ScrollTo(headlines.IndexOf(firstColumnLink)));
    }

    async void drMenuNotifications_Clicked(object sender, EventArgs e)
    {
        // Disabled while the push runs, so repeated taps open one page.
        drMenuNotifications.IsEnabled = false;
        // The menu's own page is the one on top of the stack.
        await Navigation.PushAsync(new NotificationsPage(Navigation.NavigationStack[^1].Width));
        drMenuNotifications.IsEnabled = true;
    }
}
