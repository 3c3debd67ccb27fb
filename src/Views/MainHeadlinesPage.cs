/*
 * Hosts the headlines list page. The constructor gets a view model from the service provider,
 * applies the saved theme, and registers messenger handlers that reload the headlines, scroll the
 * list and react to app resume. OnAppearing and OnDisappearing pair up so the connectivity handler
 * is attached only while the page shows, and OnDisappearing also writes the image cache to a JSON
 * file. Tap handlers send a tapped headline to an email client, a column page or the browser.
 * Browser opens go through OpenBrowser and OpenAsync, and headline opens also start
 * EProofClickAsync in the background.
 */
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Mvvm.Messaging;
using Newtonsoft.Json;
using System.Web;
using System.IO;
using Microsoft.Maui.Networking;
using DalviLin.Services;
using DalviLin.Helpers;
using DalviLin.Models;
using DalviLin.WeakReferenceMessages;
using DalviLin.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using System.Text;

namespace DalviLin.Views;

public partial class MainHeadlinesPage : ContentPage, IPageWithTappableElements
{
    /// <summary>
    /// Static, so other code can reach the list through GetDrCollectionView; each new page instance
    /// overwrites it in its constructor.
    /// </summary>
    public static CollectionView drCollectionView;
    /// <summary>
    /// Filled by InitializeAsync and read by OnDisappearing; it stays null until the factory's task
    /// finishes.
    /// </summary>
    private DRImageCache _drImageCache;

    /// <summary>
    /// The constructor calls this without waiting, so page setup goes on while the cache loads.
    /// </summary>
    private async void InitializeAsync()
    {
        _drImageCache = await Startup.ServiceProvider.GetService<DRImageCacheFactory>().CreateAsync();
    }

    public MainHeadlinesPage()
	{
		InitializeComponent();
		InitializeAsync();

		var viewModel = Startup.ServiceProvider.GetService<HeadlinesHomeViewModel>();
		BindingContext = viewModel;

        Application.Current.MainPage = mainHeadlinesPage;

		// Looked up by its XAML name after InitializeComponent has built the element tree, which
		// must come first for the name to resolve.
		drCollectionView = this.FindByName<CollectionView>("myCollectionView");

		// The dark-mode switch defaults to false, so an unset preference gives the light theme.
		if (Preferences.Get(DRVariables.switch_darkMode, false))
            Application.Current.UserAppTheme = AppTheme.Dark;
        else
            Application.Current.UserAppTheme = AppTheme.Light;

		// Reloads the headlines, and scrolls to the top only when the message asks for it, once
		// the new items have arrived.
		WeakReferenceMessenger.Default.Register<ReloadDR>(this, async (sender, args) =>
        {
			var reload = (BindingContext as HeadlinesHomeViewModel).GetHeadlinesHomeAsync();
			// The reload starts in every case and only the scroll waits for it; without scrolling,
			// the handler returns while loading continues.
			if(args.bScrollTop)
			{
				await reload;
				DRScrollTo.MainPageScrollTo(0);
			}
        });

		WeakReferenceMessenger.Default.Register<ScrollTo>(this, (sender, args) =>
        {
			DRScrollTo.MainPageScrollTo(args.scrollToPosition);
		});

		WeakReferenceMessenger.Default.Register<Resume>(this, (sender, args) =>
		{
			((App)Application.Current).StartTimer();
			// A missing timestamp defaults to now, which gives an elapsed time near zero and so no
			// scroll. Example: a stamp saved five minutes before resume gives 5 >= 3 and scrolls
			// to the top, while one saved two minutes before leaves the position as it is.
			DateTime oldDateTime = Preferences.Get(DRVariables.preference_ResumeReload_TimeStamp_Key, DateTime.Now);
			if ((DateTime.Now - oldDateTime).TotalMinutes >= 3)
				DRScrollTo.MainPageScrollTo(0);	
		});

		// update AWS info once every device launch
		MainThread.InvokeOnMainThreadAsync(async () =>
		{
			await SettingsPage.CheckEndPointARN();
		});

		// subscribe notification when there are no notification settings.
		if (string.IsNullOrEmpty(Preferences.Get(DRVariables.preference_virginSwitch, string.Empty)))
		{
			// All three switches default to false, so a device with none stored falls through to
			// the subscription below.
			bool bSwitch_notifications_siren = Preferences.Get(DRVariables.switch_notifications_siren, false);
			bool bSwitch_notifications_banner = Preferences.Get(DRVariables.switch_notifications_banner, false);
			bool bSwitch_notifications_highlighted = Preferences.Get(DRVariables.switch_notifications_highlighted, false);

			if (bSwitch_notifications_siren == false && bSwitch_notifications_banner == false && bSwitch_notifications_highlighted == false)
			{
				MainThread.InvokeOnMainThreadAsync(async () =>
				{
					// Subscribe to "all" if no notification parameter ... 
					// if ReceiveNotification is "all" => SubscribeToTopic 
					await SettingsPage.Subscribe("all", "");
				});
			}
		}
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();

		Connectivity.ConnectivityChanged += OnConnectivityChanged;

        const string _noInternetConnectionErr = "No Internet Connection";
        const string _pleaseCheckYourInternet = "Please check your internet connection and try again.";

        // The alert shows only when there is no network access at all and the platform is not
        // Android; any other access level, or Android, returns early. The alert is not awaited, so
        // OnAppearing completes while it is open.
        if (Connectivity.NetworkAccess != NetworkAccess.None)
            return;
		if ((DeviceInfo.Platform == DevicePlatform.Android))
			return;

		DisplayAlert(_noInternetConnectionErr, _pleaseCheckYourInternet, "OK");
    }

	protected override void OnDisappearing()
	{
		base.OnDisappearing();

		// OnAppearing subscribes again, so connectivity alerts show only while the page shows.
		Connectivity.ConnectivityChanged -= OnConnectivityChanged;

		try
		{
			// Serializes the cache's drImageCache member to JSON and overwrites the file in the
			// app cache directory each time the page hides. A null cache, a serialization error or
			// a write error lands in the catch, where only the stack trace is logged, and the page
			// still disappears normally.
			string json = JsonConvert.SerializeObject(_drImageCache.drImageCache);
			File.WriteAllText(Path.Combine(FileSystem.CacheDirectory, DRVariables.fileName_image_cache), json);
        }
		catch (Exception e)
		{
			Console.WriteLine("<<< OnDisappearing : " + e.StackTrace + " >>>");
		}

	}

#pragma warning disable CS8622 // Nullability of reference types in type of parameter doesn't match the target delegate (possibly because of nullability attributes).
    void OnDrRootGridSizeChanged(object sender, EventArgs e)
#pragma warning restore CS8622 // Nullability of reference types in type of parameter doesn't match the target delegate (possibly because of nullability attributes).
    {
        // On iOS the root grid is first sized to the window; on other platforms it keeps its
        // layout size.
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            var w = this.GetVisualElementWindow().Width;
            var h = this.GetVisualElementWindow().Height;
            drRootGrid.WidthRequest = w;
            drRootGrid.HeightRequest = h;
        }

        // The refresh view then copies the grid's current size, so it follows the grid after each
        // size change.
        myRefreshView.WidthRequest = drRootGrid.Width;
        myRefreshView.HeightRequest = drRootGrid.Height;
    }

    /// <summary>
    /// Handle Network Error
    /// IsFirstAppRunning + DR Exist = Show Error Alert Box
    /// </summary>
    private async void OnConnectivityChanged(object sender , ConnectivityChangedEventArgs e)
    {
        const string _noInternetConnectionErr = "No Internet Connection";
        const string _pleaseCheckYourInternet = "Please check your internet connection and try again.";

        // Uses the access level carried by the event rather than a fresh query, and applies the
        // same two early returns as OnAppearing.
        if (e.NetworkAccess != NetworkAccess.None)
                return;
        if ((DeviceInfo.Platform == DevicePlatform.Android))
                return;

        await DisplayAlert(_noInternetConnectionErr, _pleaseCheckYourInternet, "OK");		
    }

	#region -------------------- GetInterface --------------------
    /// <summary>
    /// Returns the static field, so it gives the list of whichever page was constructed last.
    /// </summary>
    public CollectionView GetDrCollectionView() 
		=> drCollectionView;

    #endregion -------------------- GetInterface --------------------

    #region -------------------- URL Functions --------------------

    /// <summary>
    /// Any exception from the browser launch is caught and reported as false instead of
    /// propagating, so callers can test the result.
    /// </summary>
    public async Task<bool> OpenAsync(string uri, BrowserLaunchOptions options)
    {
        try
        {
            await Browser.OpenAsync(uri, options);
            return true;
        }
        catch (Exception ex)
        {
            // An unexpected error occured. No browser may be installed on the device.
            Console.WriteLine("Error opening browser: " + ex.Message);
            return false;
        }
    }

 
    /// <summary>
    /// Gesture tap event for image tab
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void OnImageTapped(object sender, EventArgs e)
	{
		var tappedEventArgs = e as TappedEventArgs;
		if (tappedEventArgs != null)
		{
		    // The tap parameter is cast directly to string; a null or whitespace value opens
		    // nothing.
		    var url = (string)tappedEventArgs.Parameter;
            if (!string.IsNullOrWhiteSpace(url))
            {
				OpenBrowser(url);
			}
		}
	}

	/// <summary>
	/// Gesture tap event for headline tab
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	public async void OnHeadlineTapped(object sender, EventArgs e)
	{
		String url;

		// handle title tap element . which is Label type. both for main and sub-headlines 
		if (sender is Label label)                                                                  
		{
			// Only the first gesture recognizer is read, and the URL comes from its
			// CommandParameter.
			var tapGesture = label.GestureRecognizers.FirstOrDefault() as TapGestureRecognizer;
			if (tapGesture != null)
			{
				url = tapGesture.CommandParameter?.ToString();                                      // 記事のURL取得
			
				if (string.IsNullOrWhiteSpace(url))
					return;
				// 「この記事として情報を送る」メール対策用。Linkが「mailto」で始まるならメール起動
				if (url.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))                  
				{
					// Launcher.OpenAsync returns false when no app handles the mail link, which
					// triggers the alert. Mail links never reach the browser or the click
					// tracking.
					if (!await Launcher.OpenAsync(url))                                             // 「この記事として情報を送る」メール対策用。Linkが「mailto」で始まるならメール起動
						await DisplayAlert("Alert", "Email client on device needs to be configured.", "OK");
					return;
				}
				if (url.StartsWith("column"))                                                       // 腹案用処理
				{
					// Any other value starting with column matches no case and does nothing,
					// because the return below still skips the browser.
					switch(url)
					{
						case "columnBottomLeft":
							await Navigation.PushAsync(new ColumnBottomLeft());
							break;
                        case "columnBottomCenter":
                            await Navigation.PushAsync(new ColumnBottomCenter());
                            break;
                        case "columnBottomRight":
                            await Navigation.PushAsync(new ColumnBottomRight());
                            break;
                    }
					return;
				}

                OpenBrowser(url);                                                                   // Open linked page with URL received.
				// Runs on a thread-pool task and is not awaited, so the tap handler returns at
				// once. The link text and URL are passed along for the tracking request.
				Task.Run(async () => await EProofClickAsync(label.FormattedText.ToString(), url));  // E Proof Click
            }
        }
        else if (sender is DRImage image)                                                           // 画像タッチ処理
        {
            var tapGesture = image.GestureRecognizers.FirstOrDefault() as TapGestureRecognizer;
            if (tapGesture != null)
            {
                url = tapGesture.CommandParameter?.ToString();
                if (!string.IsNullOrWhiteSpace(url))
                {
                    OpenBrowser(url);
                }
            }
        }
    }

    /// <summary>
    /// Launch Web Browser 
    /// </summary>
    /// <param name="url"></param>
    public async void OpenBrowser(string url)
	{
		var options = new BrowserLaunchOptions
		{
			LaunchMode = BrowserLaunchMode.SystemPreferred,
			TitleMode = BrowserTitleMode.Show,																// Note: iOS/iPadOS 11+ only
			PreferredToolbarColor = Colors.LightGray,                                                       // Note: Android only
			PreferredControlColor = Colors.DarkSlateGray,                                                   // Note: Android only
			Flags = BrowserLaunchFlags.PresentAsPageSheet,                                                  // Note: .NET MAUI 7 on iPadOS only
		};

        // The true or false result is discarded; a failed launch is only logged to the console
        // inside OpenAsync.
        await OpenAsync(url, options);
    }

    /// <summary>
    /// Send request to Eproof to register traffic number
    /// </summary>
    /// <param name="label">Selected headline</param>
    /// <param name="href">Selected link</param>
    /// <returns></returns>
    public static async Task EProofClickAsync(string label, string href)
	{
        // Create URL
        var builder = new System.Text.StringBuilder();
		builder.Append(DRVariables.OnSite("https://cdn.eproof.com/1x1_cc.gif?s=1"));														// EProof
		// UrlEncode turns spaces into plus signs and escapes reserved characters, so a label of A
		// & B becomes A+%26+B and cannot split the query string.
		builder.Append($"&t={HttpUtility.UrlEncode(label)}");															// Link Text : タイトルに関して URLエンコード
		builder.Append($"&l={HttpUtility.UrlEncode(href)}");															// Link URL : URLに関して URLエンコード
		builder.Append("&pp=drapp");                                                                                    // 媒体シリアル
		// A new GUID on every call makes each request URL unique.
		builder.Append($"&sc={Guid.NewGuid()}");

		var response = await Startup.ServiceProvider.GetService<DRFetchDR>().GetFromUrlAsync(builder.ToString()); 
        // A non-success status is only logged; the method completes normally and the request is
        // not retried.
        if (!response.IsSuccessStatusCode)
        {
            Console.WriteLine($"<<< EProofClickAsync : Failed to load pixel. Status code: {response.StatusCode} >>>");
        }
    }

    #endregion -------------------- URL Launch Functions --------------------

}
