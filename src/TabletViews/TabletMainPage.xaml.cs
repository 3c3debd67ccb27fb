/*
 * Hosts the tablet web view and drives it from messenger messages: home loads the tablet home URL,
 * back steps back through history when possible, and reload refreshes the current page. The tap
 * handlers required by its interface do nothing.
 */
using CommunityToolkit.Mvvm.Messaging;
using DalviLin.Helpers;
using DalviLin.WeakReferenceMessages;

namespace DalviLin.TabletViews;

public partial class TabletMainPage : ContentPage, IPageWithTappableElements
{
	public TabletMainPage()
	{
		InitializeComponent();

		// WeakReferenceMessenger holds recipients weakly, so these registrations alone don't keep
		// the page alive.
		WeakReferenceMessenger.Default.Register<TabletHome>(this, OnTabletHome);
		WeakReferenceMessenger.Default.Register<TabletBack>(this, OnTabletBack);
		WeakReferenceMessenger.Default.Register<TabletReload>(this, OnTabletReload);
	}

	private void OnTabletHome(object sender, TabletHome args)
	{
		drWebView.Source = DRVariables.url_dr_home_tablet;
	}

	private void OnTabletBack(object sender, TabletBack args)
	{
		// The guard makes a back message a no-op when there is no history.
		if (drWebView.CanGoBack)
			drWebView.GoBack();
	}

	private void OnTabletReload(object sender, TabletReload args)
	{
		drWebView.Reload();
	}

	public object CallingPage { get; set; }

	void IPageWithTappableElements.OnHeadlineTapped(object sender, EventArgs e){}

	void IPageWithTappableElements.OnImageTapped(object sender, EventArgs e){}
}
