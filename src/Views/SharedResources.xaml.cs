/*
 * Forwards headline and image tap events from this XAML resource dictionary to the page held in
 * CallingPage, if it implements IPageWithTappableElements, and logs ad load failures to the
 * console.
 */
using DalviLin.Helpers;
using Plugin.MauiMTAdmob.Extra;

namespace DalviLin.Views;

public partial class SharedResources : ResourceDictionary
{
    /// <summary>
    /// The host page must set this before taps arrive; while it is null or lacks the interface,
    /// both tap handlers silently do nothing.
    /// </summary>
    public object CallingPage { get; set; }

    public SharedResources()
    {
        InitializeComponent();
    }

    public void OnHeadlineTapped(object sender, EventArgs e)
    {
        if (CallingPage is IPageWithTappableElements page)
        {
            page.OnHeadlineTapped(sender, e);
        }
    }

    public void OnImageTapped(object sender, EventArgs e)
    {
        if (CallingPage is IPageWithTappableElements page)
        {
            page.OnImageTapped(sender, e);
        }
    }

    private void MTAdView_AdsFailedToLoad(object sender, MTEventArgs e)
    {
        System.Console.WriteLine($"<<< Ad Failed To Load: ErrorCode = {e.ErrorCode}, Message = {e.ErrorMessage} >>>");
    }
}
