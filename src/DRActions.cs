/*
 * Handles user actions for a news reader: taps on rows in the headline and notifications lists,
 * taps on floating-menu image buttons, and showing or hiding the busy spinner and the layer on
 * top. A tapped row is turned into a link, either by matching its text or image source against
 * parsed anchor lists or by a fixed title. The link is then opened in the system browser through
 * OpenHeadline, and a click pixel is sent through EProofClick. State is shared through static
 * members of MainPage, DRMenus and DRNotificationsPanel, and the tap handlers index CellList and
 * recentDisplayList by the tapped row. UI changes are queued with Device.BeginInvokeOnMainThread,
 * so background tasks such as the refresh started by DRGetAndDisplay can call these methods.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using DalviLin.Services;
using FFImageLoading.Forms;
using HtmlAgilityPack;
using Xamarin.Essentials;
using Xamarin.Forms;
using static DalviLin.DRNotificationsPanel;
using static DalviLin.DRParsing;
using static DalviLin.MainPage;

namespace DalviLin
{
    public static class DRActions
    {

        public static double initWidth = 0;
        /// <summary>
        /// Refreshes the home headlines. While App.bSleeping is true it returns a completed task at
        /// once, so a backgrounded app starts no parse, no spinner and no pixels.
        /// </summary>
        public static Task DRGetAndDisplay()
        {
            if (App.bSleeping == true)
            {
                return Task.CompletedTask;
            }
            ActivityShow();
            // The spinner is hidden after Parse finishes, whether it succeeded or failed, and the
            // returned task ends then. The two pixels run in parallel and do not wait on the parse.
            var parsing = Task.Run(async () => await DRParsing.Parse()).ContinueWith(t =>
            {
                ActivityHide();
            });
            // These two tasks are neither awaited nor stored. Each pixel method catches its own
            // exceptions, so a failed request does not surface here.
            Task.Run(async () => await EProofPageView());
            Task.Run(async () => await Granite3PageView());

            return parsing;
        }

        /// <summary>
        /// Subscribes the tap handlers of both list views, so the views must exist before this
        /// runs. Calling it twice attaches each handler twice, and one tap would then open the link
        /// twice.
        /// </summary>
        public static void Init()
        {
            DRNotificationsPanel.notificationsView.ItemTapped += (sender, e) =>
            {
                // The tapped index is applied directly to recentDisplayList, so that list must
                // hold the same rows in the same order as notificationsView shows them.
                object o = DRNotificationsPanel.recentDisplayList[e.ItemIndex];
                int idx = e.ItemIndex;
                // The row at index 1 is treated as an image ad whose target URL is kept in
                // StyleId; it opens that URL alone.
                if (idx.Equals(1))
                {
                    // Row 1 must be a CellImage. Removing the "Uri " text from its StyleId leaves
                    // the URL, so a StyleId of "Uri abc" becomes "abc".
                    string getThisImageAdURL = ((CellImage)o).Content.StyleId.ToString().Replace("Uri ", "");
                    // An invalid ad URL is only logged. No browser opens and no click pixel is
                    // sent.
                    bool bAdURLValid = DRUtilities.CheckURLValid(getThisImageAdURL);
                    if (bAdURLValid)
                    {
                        OpenHeadline(getThisImageAdURL);

                    }
                    else
                    {
                        Console.WriteLine("NOT a valid moi ad url: " + getThisImageAdURL);
                    }
                }
                else if (o.GetType().Name.Equals("CellImage"))
                {
                    string getThisUrl = ((CellImage)o).Content.Source.ToString();

                    string getThisURLString = null;
                    foreach (var anchor in DRNotificationsPanel.recentHeadlinesList)
                    {
                        if (getThisUrl.Trim().Contains(anchor.Label.Trim()))
                        {
                            getThisURLString = anchor.Href;
                            break;
                        }
                    }
                    if (getThisURLString != null)
                    {
                        OpenHeadline(getThisURLString);
                        // For image rows the click pixel gets the image source text as its label,
                        // not a headline title.
                        EProofClick(getThisUrl, getThisURLString);
                    }
                }
                else if (o.GetType().Name.Equals("CellHeadline"))
                {
                    Label lab = ((CellHeadline)o).Content;
                    string getThisString = "";
                    string getThisURLString = null;
                    // FormattedText is preferred over Text when it renders to a non-empty string.
                    // If both are empty the string stays "", which matches no fixed title and
                    // matches only anchors whose trimmed label is also empty.
                    if (lab.FormattedText != null && !string.IsNullOrEmpty(lab.FormattedText.ToString()))
                    {
                        getThisString = lab.FormattedText.ToString();
                    }
                    else if (!(lab.Text == null || String.IsNullOrEmpty(lab.Text)))
                    {
                        getThisString = lab.Text;
                    }

                    // These three titles map to fixed pages instead of parsed anchors. The
                    // comparisons are exact and case-sensitive, so a title with different casing
                    // or extra spaces falls through to the anchor search.
                    if (getThisString.Equals("App Support"))
                    {
                        // Builds a pipe-separated list of app build and device fields and
                        // URL-encodes it as the v parameter, so the support page receives it in a
                        // single value. For example, "Model: X|Platform: iOS" becomes
                        // "Model%3a+X%7cPlatform%3a+iOS".
                        var versionInfo = DeviceInfo.Version;
                        var results = new StringBuilder();
                        results.Append($"AppBuild: {AppInfo.BuildString}|");
                        results.Append($"Build: {versionInfo.Build}|");
                        results.Append($"Major: {versionInfo.Major}|");
                        results.Append($"MajorRevision: {versionInfo.MajorRevision}|");
                        results.Append($"Minor: {versionInfo.Minor}|");
                        results.Append($"MinorRevision: {versionInfo.MinorRevision}|");
                        results.Append($"Revision: {versionInfo.Revision}|");
                        results.Append($"DeviceType: {DeviceInfo.DeviceType}|");
                        results.Append($"Idiom: {DeviceInfo.Idiom}|");
                        results.Append($"Manufacturer: {DeviceInfo.Manufacturer}|");
                        results.Append($"Model: {DeviceInfo.Model}|");
                        results.Append($"Name: {DeviceInfo.Name}|");
                        results.Append($"Platform: {DeviceInfo.Platform}|");
                        results.Append($"VersionString: {DeviceInfo.VersionString}");
                        var resultsEncoded = HttpUtility.UrlEncode(results.ToString());
                        getThisURLString = $"https://archives.newsapp.example/dsp/DRAPP/appSupport.cfm?v={resultsEncoded}";
                    }
                    else if (getThisString.Equals("SEND NEWS TIPS TO THE EDITORS"))
                    {
                        getThisURLString = "https://www.newsapp.example/mobile_feedback.html";

                    }
                    else if (getThisString.Equals("Search Archives"))
                    {
                        getThisURLString = "https://archives.newsapp.example/dsp/DRAPP/searchArchives.cfm";
                    }
                    else
                    {
                        // Here the headline text must contain the anchor label, trimmed on both
                        // sides. The first match ends the search.
                        foreach (var anchor in DRNotificationsPanel.recentHeadlinesList)
                        {
                            if (getThisString.Trim().Contains(anchor.Label.Trim()))
                            {
                                getThisURLString = anchor.Href;
                                break;
                            }
                        }
                    }

                    if (getThisURLString != null)
                    {
                        Console.WriteLine("getThisURl b taps clicks on urgent panel: " + getThisURLString);
                        OpenHeadline(getThisURLString);
                        EProofClick(getThisString, getThisURLString);

                    }
                }
                ((ListView)sender).SelectedItem = null;
            };



            MainPage.headlineView.ItemTapped += (sender, e) =>
            {
                // The tapped index is applied to MainPage.CellList, so CellList must match the
                // rows shown by headlineView one for one.
                object o = MainPage.CellList[e.ItemIndex];
                if (o.GetType().Name.Equals("CellCachedImage"))
                {
                    // Removing "Uri: " from the image source text leaves the link. Image taps here
                    // open that link directly and send no click pixel.
                    string getThisImageURL = ((CellCachedImage)o).Content.Source.ToString().Replace("Uri: ", "");
                    bool bImageURLValid = DRUtilities.CheckURLValid(getThisImageURL);
                    if (bImageURLValid)
                    {
                        OpenHeadline(getThisImageURL);

                    }
                    else
                    {
                        Console.WriteLine("IMGSRC URL NOT VALID");
                    }
                }
                else if (o.GetType().Name.Equals("CellHeadline"))
                {
                    Label lab = ((CellHeadline)o).Content;
                    string getThisString = "";
                    string getThisHref = null;
                    if (lab.FormattedText != null && !string.IsNullOrEmpty(lab.FormattedText.ToString()))
                    {
                        getThisString = lab.FormattedText.ToString();
                    }
                    else if (!(lab.Text == null || String.IsNullOrEmpty(lab.Text)))
                    {
                        getThisString = lab.Text;
                    }
                    // "Web Version" opens a fixed page. Every other title is looked up in the
                    // parsed anchor list.
                    if (getThisString.Equals("Web Version"))
                    {
                        getThisHref = "https://www.newsapp.example/?responsive=off&os=webversion";
                    }
                    else
                    {
                        // The loop does not break, so when several anchors match, the last one in
                        // masterList wins. Only anchors with bPlainText false count, and the match
                        // is whole-text equality, not containment.
                        foreach (var anchor in DRParsing.masterList)
                        {
                            if (anchor.innerText != null && anchor.innerText.Equals(getThisString) && anchor.bPlainText.Equals(false))
                            {
                                getThisHref = anchor.href;
                            }
                        }
                    }
                    if (getThisHref != null)
                    {
                        OpenHeadline(getThisHref);
                        EProofClick(getThisString, getThisHref);
                    }
                }
                ((ListView)sender).SelectedItem = null;
            };
        }
        /// <summary>
        /// Dispatches on the button's StyleId. A StyleId that matches none of the branches does
        /// nothing.
        /// </summary>
        public static void OnImageButtonClickedHome(object sender, EventArgs e)
        {
            var thisButton = (ImageButton)sender;
            if (thisButton.StyleId.Equals("colAll"))// a scroll button to jump between columns
            {
                // On phones the button cycles all, left, center, right, then all again, and its
                // image names the column just scrolled to. Tablets ignore this button. Fixing the
                // request sizes to the current size keeps the button from resizing when its image
                // changes.
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    thisButton.MinimumWidthRequest = thisButton.Width;
                    thisButton.MinimumHeightRequest = thisButton.Height;
                    thisButton.HeightRequest = thisButton.Height;
                    thisButton.WidthRequest = thisButton.Width;

                    // The branches are tested in order, so an image name containing several
                    // keywords takes the first branch that matches.
                    if (thisButton.Source.ToString().ToLower().Contains("all"))//Contains IS CASE SENSitive
                    {
                        thisButton.Source = Device.RuntimePlatform == Device.Android ? "@drawable/button_columns_left.png" : "MenuBar-Col-Left";
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // DRMenus.colLeftIdx, colCenterIdx and colRightIdx must be valid
                            // indices into CellList at the moment of the tap.
                            MainPage.headlineView.ScrollTo(MainPage.CellList[DRMenus.colLeftIdx], ScrollToPosition.Start, true);
                        });

                    }
                    else if (thisButton.Source.ToString().ToLower().Contains("left"))
                    {
                        thisButton.Source = Device.RuntimePlatform == Device.Android ? "@drawable/button_columns_center.png" : "MenuBar-Col-Center";
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MainPage.headlineView.ScrollTo(MainPage.CellList[DRMenus.colCenterIdx], ScrollToPosition.Start, true);
                        });
                    }
                    else if (thisButton.Source.ToString().ToLower().Contains("center"))
                    {
                        thisButton.Source = Device.RuntimePlatform == Device.Android ? "@drawable/button_columns_right.png" : "MenuBar-Col-Right";
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MainPage.headlineView.ScrollTo(MainPage.CellList[DRMenus.colRightIdx], ScrollToPosition.Start, true);
                        });
                    }
                    else if (thisButton.Source.ToString().ToLower().Contains("right"))
                    {
                        thisButton.Source = Device.RuntimePlatform == Device.Android ? "@drawable/button_columns_all.png" : "MenuBar-Col-All";
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            MainPage.headlineView.ScrollTo(MainPage.CellList.FirstOrDefault(), ScrollToPosition.Start, true);
                        });

                    }
                    else if (thisButton.Source.ToString().ToLower().Contains("home"))
                    {
                        // A "home" image only resets the shared column button to its "all" state.
                        // It does not scroll.
                        DRMenus.imgColAll.Source = Device.RuntimePlatform == Device.Android ? "@drawable/button_columns_all.png" : "MenuBar-Col-All";
                    }
                }

            }
            else if (thisButton.StyleId.Equals("homeTablet"))
            {
                DRUtilities.TabletOpen();
            }
            else if (thisButton.StyleId.Equals("back"))
            {
                // Goes back in the shared web view when it has history. Otherwise the tap has no
                // effect.
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    if (MainPage.webViewIPad.CanGoBack)
                    {
                        MainPage.webViewIPad.GoBack();
                    }
                }
                else
                {
                    if (MainPage.webViewIPad.CanGoBack)
                    {
                        MainPage.webViewIPad.GoBack();
                    }
                }
            }
            else if (thisButton.StyleId.Equals("reloadHome"))
            {
                // Tablets reload the page in the web view. Phones re-parse the headlines and
                // scroll to the top once parsing ends.
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    MainPage.webViewIPad.Reload();
                }
                else
                {
                    // The scroll to top waits for the task DRGetAndDisplay returns, so it runs after
                    // parsing ends.
                    Task.Run(() =>
                    {
                        return DRGetAndDisplay();
                    })
                        .ContinueWith(t =>
                        {
                            MainPage.DRScrollToTop();
                        });
                }
            }
            else if (thisButton.StyleId.Equals("notifications"))
            {
                OpenNotificationsPanel();
            }
        }
        /// <summary>
        /// Switches to the notifications panel: sets the notifications icon to its off image,
        /// raises the panel and menu, shows the spinner, and fetches recents on a background
        /// thread.
        /// </summary>
        public static void OpenNotificationsPanel()
        {
            DRMenus.imgNotificationsOff.Source = Device.RuntimePlatform == Device.Android ? "@drawable/button_notifications_off.png" : "MenuBar-Notifications-Off";

            ShowNotificationsBar();
            ActivityShow();
            Task.Run(async () =>
            {
                await DRNotificationsPanel.GetRecents();
                // The scroll runs only after GetRecents completes. If GetRecents throws, await
                // rethrows and the scroll is skipped.
                DRScrollToTopNotifications();
            });
        }
        /// <summary>
        /// Dispatches notification-bar buttons on StyleId. An unmatched StyleId does nothing.
        /// </summary>
        public static void OnImageButtonClickedNotifications(object sender, EventArgs e)
        {
            var thisButton = (ImageButton)sender;
            if (thisButton.StyleId.Equals("homeNotifications"))
            {
                ShowHomeBar();
                // Phones fetch the headlines again when returning home. Tablets only switch
                // layers, because their home content is the web view.
                if (Device.Idiom != TargetIdiom.Tablet)
                {
                    ActivityShow();
                    DRGetAndDisplay();
                }

            }
            else if (thisButton.StyleId.Equals("reloadNotifications"))
            {
                // Resets the more-button image to "left", so the first jump after a reload goes to
                // the center again.
                DRMenus.imgMoreLeft.Source = Device.RuntimePlatform == Device.Android ? "@drawable/button_more_left.png" : "MenuBar-More-Left";

                ActivityShow();
                Task.Run(async () =>
                {
                    await GetRecents();
                })
                    .ContinueWith(t =>
                    {
                        DRScrollToTopNotifications();
                    });
            }
            else if (thisButton.StyleId.Equals("settings"))
            {
                // The settings rows are the last 11; a list with fewer rows (an error) has none, so
                // there is nothing to scroll to.
                if (DRNotificationsPanel.recentDisplayList.Count >= 11)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DRNotificationsPanel.notificationsView.ScrollTo(DRNotificationsPanel.recentDisplayList[DRNotificationsPanel.recentDisplayList.Count - 11], ScrollToPosition.Start, true);
                    });
                }
            }
            else if (thisButton.StyleId.Equals("moreLeft"))
            {
                // Pins the button's minimum size to its current size, so swapping the image does
                // not shrink the button.
                thisButton.MinimumWidthRequest = thisButton.Width;
                thisButton.MinimumHeightRequest = thisButton.Height;

                int moreLeftIdx = 0;
                // Center is half the row count rounded up, minus three. With 40 rows this gives 20
                // - 3 = 17; with 5 rows, 3 - 3 = 0; with 4 rows, 2 - 3 = -1, and the jump is
                // skipped. The right target is the last row, which is -1 for an empty list.
                int moreCenterIdx = (int)Math.Ceiling(DRNotificationsPanel.recentDisplayList.Count / 2.00) - 3;
                int moreRightIdx = DRNotificationsPanel.recentDisplayList.Count - 1;
                // The cycle runs left to center, center to right, right to left. After each tap
                // the image names the part of the list just scrolled to.
                if (thisButton.Source.ToString().ToLower().Contains("left"))//Contains IS CASE SENSitive
                {
                    thisButton.Source = Device.RuntimePlatform == Device.Android ? "@drawable/button_more_center.png" : "MenuBar-More-Center";
                    if (moreCenterIdx >= 0)
                    {
                        if (DRNotificationsPanel.recentDisplayList.Count > moreCenterIdx)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                DRNotificationsPanel.notificationsView.ScrollTo(DRNotificationsPanel.recentDisplayList[moreCenterIdx], ScrollToPosition.Start, true);
                            });
                        }
                    }
                }
                else if (thisButton.Source.ToString().ToLower().Contains("center"))
                {
                    thisButton.Source = Device.RuntimePlatform == Device.Android ? "@drawable/button_more_right.png" : "MenuBar-More-Right";
                    if (moreRightIdx >= 0)
                    {
                        if (DRNotificationsPanel.recentDisplayList.Count > moreRightIdx)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                DRNotificationsPanel.notificationsView.ScrollTo(DRNotificationsPanel.recentDisplayList[moreRightIdx], ScrollToPosition.Start, true);
                            });
                        }
                    }
                }
                else if (thisButton.Source.ToString().ToLower().Contains("right"))
                {
                    thisButton.Source = Device.RuntimePlatform == Device.Android ? "@drawable/button_more_left.png" : "MenuBar-More-Left";
                    if (moreLeftIdx >= 0 && DRNotificationsPanel.recentDisplayList.Count > moreLeftIdx)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DRNotificationsPanel.notificationsView.ScrollTo(DRNotificationsPanel.recentDisplayList[moreLeftIdx], ScrollToPosition.Start, true);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Opens the link in the in-app system browser with the toolbar and control colors set.
        /// Because it is async void, the tap handlers continue at once, and the click pixel is sent
        /// without waiting for the browser.
        /// </summary>
        public static async void OpenHeadline(string newSource)
        {
            var options = new Xamarin.Essentials.BrowserLaunchOptions
            {
                LaunchMode = Xamarin.Essentials.BrowserLaunchMode.SystemPreferred,
                TitleMode = Xamarin.Essentials.BrowserTitleMode.Show,
                PreferredToolbarColor = Xamarin.Forms.Color.LightGray,
                PreferredControlColor = Xamarin.Forms.Color.DarkSlateGray,
                Flags = Xamarin.Essentials.BrowserLaunchFlags.PresentAsPageSheet,

            };

            await DRBrowser.Current.OpenAsync(newSource, options);
        }
        /// <summary>
        /// Assigning a string converts it to a URL source, and the web view navigates to it.
        /// </summary>
        public static void OpenInWebView(string newSource)
        {
            MainPage.webViewIPad.Source = newSource;
        }

        /// <summary>
        /// Brings the home layer back. The notifications panel is lowered first. Then the idiom's
        /// content is raised, followed by the menu container, so the menu ends up on top. Tablets
        /// show the web view with the tablet menu; phones show the headline list with the phone
        /// menu.
        /// </summary>
        public static void ShowHomeBar()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                MainPage.masterLayout.LowerChild(DRNotificationsPanel.notificationsView);

                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    MainPage.webViewIPad.IsVisible = true;
                    DRMenus.floatingMenuContainer.Content = DRMenus.floatingMenuTablets;

                    MainPage.masterLayout.RaiseChild(MainPage.webViewIPad);
                    MainPage.masterLayout.RaiseChild(DRMenus.floatingMenuContainer);
                }
                else
                {
                    DRMenus.floatingMenuContainer.Content = DRMenus.floatingMenuPhone;
                    MainPage.masterLayout.RaiseChild(MainPage.headlineView);
                    MainPage.masterLayout.RaiseChild(DRMenus.floatingMenuContainer);

                }
            });

        }

        /// <summary>
        /// On tablets the web view is hidden as well as covered. The panel is raised before the
        /// menu container, so the menu stays above it.
        /// </summary>
        public static void ShowNotificationsBar()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    MainPage.webViewIPad.IsVisible = false;
                }
                DRMenus.floatingMenuContainer.Content = DRMenus.floatingMenuNotifications;
                MainPage.masterLayout.RaiseChild(DRNotificationsPanel.notificationsView);
                MainPage.masterLayout.RaiseChild(DRMenus.floatingMenuContainer);
            });
        }

        /// <summary>
        /// Builds a click pixel URL with the label and link URL-encoded and a new GUID as sc, so no
        /// two requests share a URL. The download starts asynchronously into a local file.
        /// Exceptions thrown while starting it are caught and dropped, so a failed pixel never
        /// disturbs the tap.
        /// </summary>
        public static void EProofClick(string label, string href)
        {
            StringBuilder eproofPixelUrl = new StringBuilder();
            eproofPixelUrl.Append("https://cdn.eproof.com/1x1_cc.gif?s=1");
            eproofPixelUrl.Append("&t=" + System.Web.HttpUtility.UrlEncode(label));
            eproofPixelUrl.Append("&l=" + System.Web.HttpUtility.UrlEncode(href));
            eproofPixelUrl.Append("&pp=drapp");
            eproofPixelUrl.Append($"&sc={Guid.NewGuid()}");
            try
            {
                using (WebClient wc = new WebClient())
                {
                    wc.DownloadFileAsync(new System.Uri(eproofPixelUrl.ToString()), "eProofClickPixel");
                    wc.DownloadFileCompleted += DRActions.EProofClickCompleted(eproofPixelUrl.ToString());
                }
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Returns a handler that takes no action when the pixel download completes. The filename
        /// argument is not read.
        /// </summary>
        public static AsyncCompletedEventHandler EProofClickCompleted(string filename)
        {
            return delegate (object sender, AsyncCompletedEventArgs e)
            {
            };
        }

        /// <summary>
        /// Builds the page-view pixel URL around a per-install id. The first call creates a GUID
        /// and stores it in Application.Current.Properties, and later calls read the same id back.
        /// </summary>
        public static Uri EProofPageViewUri()
        {
            string idValue = "unknown";
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("eproofid"))
            {
                idValue = Xamarin.Forms.Application.Current.Properties["eproofid"].ToString();
            }
            else
            {
                idValue = Guid.NewGuid().ToString();
                Xamarin.Forms.Application.Current.Properties["eproofid"] = idValue;
            }

            StringBuilder eproofClickPixelUrl = new StringBuilder();
            // fp is sent empty, and rfr carries the platform name, such as "iOS" or "Android". A
            // new GUID in sc keeps each request URL distinct.
            eproofClickPixelUrl.Append("https://cdn.eproof.com/1x1_gs.gif?s=1");
            eproofClickPixelUrl.Append("&ui=" + idValue);
            eproofClickPixelUrl.Append("&fp=");
            eproofClickPixelUrl.Append("&rfr=" + System.Web.HttpUtility.UrlEncode(Xamarin.Forms.Device.RuntimePlatform));
            eproofClickPixelUrl.Append("&host=app.newsapp.example");
            eproofClickPixelUrl.Append($"&sc={Guid.NewGuid()}");
            return new Uri(eproofClickPixelUrl.ToString());
        }
        /// <summary>
        /// Sends the page-view pixel. GetResult blocks the calling thread until the response
        /// arrives, so this method does its work synchronously despite returning a Task, and
        /// DRGetAndDisplay runs it inside Task.Run. Any exception is caught and dropped, so the
        /// returned task never faults.
        /// </summary>
        public static Task EProofPageView()
        {
            Uri eproofUri = EProofPageViewUri();
            try
            {
                using (HttpClient httpCli = new HttpClient())
                {
                    // The request URI is absolute, so HttpClient uses it as given and the base
                    // address has no effect on the request.
                    httpCli.BaseAddress = eproofUri;
                    HttpResponseMessage message = httpCli.GetAsync(eproofUri).GetAwaiter().GetResult();
                    System.Console.WriteLine($"############################################ EProofPageView IsSuccessStatusCode: {message.IsSuccessStatusCode}");
                }
            }
            catch (Exception ex) { }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Requests a fixed image URL the same blocking way as EProofPageView. Only the success
        /// flag is logged, and all errors are swallowed.
        /// </summary>
        public static Task Granite3PageView()
        {
            Uri granite3Uri = new Uri("https://www.newsapp.example/204.png");
            try
            {
                using (HttpClient httpCli = new HttpClient())
                {
                    httpCli.BaseAddress = granite3Uri;
                    HttpResponseMessage message = httpCli.GetAsync(granite3Uri).GetAwaiter().GetResult();
                    System.Console.WriteLine($"############################################ Granite3PageView: {message.IsSuccessStatusCode}");
                }
            }
            catch (Exception ex) { }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Requests a counter URL and discards the response. The call blocks until it finishes, and
        /// errors are logged with their message instead of being dropped silently.
        /// </summary>
        public static Task EProofNotificationsCounter()
        {
            Uri counterUri = new Uri("https://archives.newsapp.example/dsp/drapp/services/urgentCounter.cfm");
            try
            {
                using (HttpClient httpCli = new HttpClient())
                {
                    httpCli.BaseAddress = counterUri;
                    httpCli.GetAsync(counterUri).GetAwaiter().GetResult();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("EProofNotificationsCounter error: " + ex.Message);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Raising the frame and then the spinner puts the spinner above its frame and both above
        /// every other layer.
        /// </summary>
        public static void ActivityShow()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                MainPage.masterLayout.RaiseChild(MainPage.activityFrame);
                MainPage.masterLayout.RaiseChild(MainPage.activity);
                MainPage.activityFrame.IsVisible = true;
                MainPage.activity.IsRunning = true;
                MainPage.activity.IsVisible = true;
            });


        }
        /// <summary>
        /// Hiding also lowers both views to the bottom, so they cannot block taps. Show and hide
        /// are queued on the main thread in call order, so a hide queued after a show wins.
        /// </summary>
        public static void ActivityHide()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                MainPage.masterLayout.LowerChild(MainPage.activityFrame);
                MainPage.masterLayout.LowerChild(MainPage.activity);
                MainPage.activityFrame.IsVisible = false;
                MainPage.activity.IsRunning = false;
                MainPage.activity.IsVisible = false;
            });


        }
    }
    
}
