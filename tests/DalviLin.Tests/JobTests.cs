/*
 * Tests that start the whole app on a Phone and drive it with the device's console commands. Each
 * test checks what is drawn, the requests the news site received through Stands.SiteRequests, and
 * the endpoint's topic subscriptions in SNS. Every Phone sits in a using block, so its device is
 * disposed even when an assertion fails. The Stands servers are shared between tests, so each test
 * counts requests against a value it took earlier, never absolutely. A tap takes the bracketed
 * number that a drawing printed beside the element whose text it looks up.
 */
using Amazon.SimpleNotificationService;
using DalviLin.Helpers;
using DalviLin.Models;
using DalviLin.ViewModels;
using Newtonsoft.Json;
using static DalviLin.Tests.Phone;

namespace DalviLin.Tests;

/// <summary>
/// One test for each job the app offers, on the device stand-in against the news site and SNS
/// stand-ins.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Front-page loads are the requests whose path starts with the drapp=1 query.
    /// </summary>
    static int FrontPageFetches() => Stands.SiteRequests().Count(r => r.StartsWith("/?drapp=1"));

    /// <summary>
    /// Each search starts just past the end of the previous match, so the parts must appear in the
    /// given order and must not overlap. The failure message gives the search position and the
    /// whole text.
    /// </summary>
    static void AssertInOrder(string text, params string[] parts)
    {
        int at = 0;
        foreach (var part in parts)
        {
            int found = text.IndexOf(part, at, StringComparison.Ordinal);
            Assert.True(found >= 0, $"\"{part}\" is missing after position {at} in:\n{text}");
            at = found + part.Length;
        }
    }

    /// <summary>
    /// Unlisted item types print as their type name. The left-column check filters out DR_PLAINTEXT
    /// before comparing.
    /// </summary>
    static string Text(IHeadlinesHome item) => item switch
    {
        DR_HEADER header => header.text,
        DR_Headline headline => headline.textFormatted.ToString(),
        DR_IMG image => image.src,
        DR_HR => "----",
        _ => item.GetType().Name
    };

    [Fact]
    public void Start_ShowsTheHeadlinesPageAndFetchesTheFrontPageAtOnce()
    {
        int fetches = FrontPageFetches();
        using var phone = new Phone();

        // "Web Version" is the last part AssertInOrder expects on this page, so finding it means
        // the front page was parsed and drawn.
        string page = phone.ShowWhen("Web Version");

        Assert.StartsWith("== MainHeadlinesPage", page);
        // Starting the app costs exactly one front-page fetch, and its query names the platform
        // and idiom the phone runs.
        Assert.Equal(fetches + 1, FrontPageFetches());
        Assert.Contains("/?drapp=1&iOS=Android&di=Phone", Stands.SiteRequests());
        // The app's refresh timer exists after start. The sleep test checks that it is cleared and
        // then set again.
        Assert.NotNull(((App)phone.Device.App).checkForTheLatestDRTime);
    }

    [Fact]
    public void FrontPage_IsParsedIntoTheMainListAndTheThreeColumns()
    {
        using var phone = new Phone();

        string page = phone.ShowWhen("Web Version");

        // The main list in drawn order: the top ad, the headlines with their span styles, the main
        // image shrunk to 280x186, the column links, the bottom ad and the footer links.
        AssertInOrder(page,
            "ad slot ADMOB_ANDROID_TOP_BANNER_UNIT_ID 300x50", "label \"web version\"",
            "HARBOUR BRIDGE REOPENS AFTER STORM REPAIRS\" {RegularHeadlineFont 16 Bold Underline #000000}",
            "COUNCIL PASSES BUDGET AT MIDNIGHT\" {RegularHeadlineFont 16 Bold Underline #FF0000}",
            "----", $"image {Stands.SiteUrl}i/logo_newsdesk.png", $"image {Stands.SiteUrl}img/main.png 280x186",
            "COMET LIGHTS UP THE VALLEY SKY\" {MainHeadlineFontItalic 24 Bold, Italic Underline #000000}",
            "NEW FERRY TIMETABLE FROM MONDAY", "LIBRARY EXTENDS OPENING HOURS\" {RegularHeadlineFont 16 Bold Underline #0000FF}",
            $"image {Stands.SiteUrl}img/left.png 200x150", "label \"LOCAL NEWS DESK\"",
            "ad slot ADMOB_ANDROID_CENTER_SQUARE_UNIT_ID 300x250", "----", "SCHOOL WINS NATIONAL SCIENCE PRIZE",
            "ad slot ADMOB_ANDROID_RIGHT_SQUARE_UNIT_ID 300x250", "----", "WEATHER WARNING FOR THE COAST",
            "\"RIGHT COLUMN\"", "\"CENTER COLUMN\"", "\"LEFT COLUMN\"", "----",
            "ad slot ADMOB_ANDROID_BOTTOM_BANNER_UNIT_ID 300x250", "----",
            "VISITS TO NEWSDESK", "EMAIL: EDITOR@NEWSDESK.EXAMPLE", "SEND NEWS TIPS TO NEWSDESK", "SEARCH NEWSDESK",
            "\"Web Version\"");
        // Column stories are kept out of the main page; they are in the column lists checked
        // below.
        Assert.DoesNotContain("GARDEN SHOW", page);
        Assert.DoesNotContain("MUSEUM OPENS", page);

        var headlines = Startup.ServiceProvider.GetService<HeadlinesHomeViewModel>();
        // Image entries are compared by their src.
        Assert.Equal(["LEFT COLUMN", "GARDEN SHOW DRAWS RECORD CROWD", "VOLUNTEERS CLEAN UP THE RIVER", $"{Stands.SiteUrl}img/left-bottom.png"],
            headlines.ColumnLeftList.Where(i => i is not DR_PLAINTEXT).Select(Text));
        Assert.Equal(["CENTER COLUMN", "TRAIN STRIKE CALLED OFF", $"{Stands.SiteUrl}img/broken.png"], headlines.ColumnCenterList.Select(Text));
        Assert.Equal(["RIGHT COLUMN", "MUSEUM OPENS AT NIGHT", "ZOO WELCOMES A PANDA"], headlines.ColumnRightList.Select(Text));
    }

    [Fact]
    public void PullAndFloatingMenu_ReloadScrollToTheColumnsAndOpenTheNotifications()
    {
        using var phone = new Phone();
        string page = phone.ShowWhen("Web Version");

        int fetches = FrontPageFetches();
        phone.Run("pull");
        // Waiting on the site's count confirms the pull reached the server and was not just drawn.
        phone.WaitUntil(() => FrontPageFetches() == fetches + 1);

        var headlines = Startup.ServiceProvider.GetService<HeadlinesHomeViewModel>().HeadlinesHomeObservableCollection;
        // The columns button should scroll to the shown-list index of the headline whose href is
        // columnBottomRight.
        int firstColumnLink = headlines.IndexOf(headlines.OfType<DR_Headline>().First(h => h.href == "columnBottomRight"));
        Assert.Contains($"SCROLL {firstColumnLink}", phone.Run($"tap {Number(page, "button_columns_all.png")}", "wait 0.2"));
        // Redrawn after the scroll, so the next tap number comes from the current page.
        page = phone.Show();
        Assert.Contains("SCROLL 0", phone.Run($"tap {Number(page, "button_columns_top.png")}", "wait 0.2"));

        fetches = FrontPageFetches();
        // Only output after this point is searched, so the SCROLL 0 from the earlier tap cannot
        // satisfy the wait.
        int shown = phone.Screen.Length;
        phone.Run($"tap {Number(page, "button_reload.png")}");
        // Reload both fetches the front page again and scrolls back to the top.
        phone.WaitUntil(() => FrontPageFetches() == fetches + 1 && phone.Screen[shown..].Contains("SCROLL 0"));

        phone.Run($"tap {Number(page, "button_notifications_off.png")}");
        Assert.StartsWith("== NotificationsPage", phone.ShowWhen("Urgent Headlines"));
    }

    [Fact]
    public void Taps_OpenTheBrowserTheMailAppAndTheColumnPages()
    {
        using var phone = new Phone();
        string page = phone.ShowWhen("Web Version");

        Assert.Contains("BROWSER https://news.example/harbour-bridge-reopens", phone.Run($"tap {Number(page, "HARBOUR BRIDGE")}"));
        // Opening a headline also requests a counter image on the site, with the headline's text
        // in the query and its spaces written as +.
        phone.WaitUntil(() => Stands.SiteRequests().Any(r => r.StartsWith("/1x1_cc.gif?s=1&t=HARBOUR+BRIDGE+REOPENS")));
        // The email line opens a mailto link through the launcher, which prints LAUNCH rather than
        // BROWSER.
        Assert.Contains("LAUNCH mailto:editor@newsdesk.example", phone.Run($"tap {Number(page, "EMAIL: EDITOR")}", "wait 0.2"));
        Assert.Contains($"BROWSER {Stands.SiteUrl}img/main.png", phone.Run($"tap {Number(page, "img/main.png")}", "wait 0.2"));

        // Each column label opens its column page. After back, the same numbers from the front
        // page's first drawing are used again.
        phone.Run($"tap {Number(page, "\"LEFT COLUMN\"")}");
        string column = phone.ShowWhen("== ColumnBottomLeft");
        // The last left-column story is drawn in the italic headline font.
        AssertInOrder(column, "label \"LEFT COLUMN\"", "GARDEN SHOW DRAWS RECORD CROWD", "VOLUNTEERS CLEAN UP THE RIVER\" {RegularHeadlineFontItalic");
        Assert.Contains("BROWSER https://news.example/garden-show", phone.Run($"tap {Number(column, "GARDEN SHOW")}"));

        phone.Run("back", $"tap {Number(page, "\"CENTER COLUMN\"")}");
        Assert.Contains("TRAIN STRIKE CALLED OFF", phone.ShowWhen("== ColumnBottomCenter"));
        phone.Run("back", $"tap {Number(page, "\"RIGHT COLUMN\"")}");
        Assert.Contains("ZOO WELCOMES A PANDA", phone.ShowWhen("== ColumnBottomRight"));
    }

    [Fact]
    public void Images_AreShrunkCachedSavedWhenThePageDisappearsAndReadBackAtTheNextStart()
    {
        string data;
        using (var phone = new Phone())
        {
            string page = phone.ShowWhen("Web Version");
            // Both pictures are drawn at their shrunk sizes.
            Assert.Contains("img/main.png 280x186", page);
            Assert.Contains("img/left.png 200x150", page);
            // Leaving the page is what saves the cache file, and the wait gives the save time to
            // finish before the phone is disposed.
            phone.Run($"tap {Number(page, "button_notifications_off.png")}", "wait 0.5");
            data = phone.DataFolder;
        }

        var saved = JsonConvert.DeserializeObject<Dictionary<string, byte[]>>(File.ReadAllText(Path.Combine(data, "cache", DRVariables.fileName_image_cache)));
        // Four pictures from the front page are saved, keyed by their full URLs.
        Assert.Equal(new[] { "i/logo_newsdesk.png", "img/left-bottom.png", "img/left.png", "img/main.png" }.Select(p => Stands.SiteUrl + p), saved.Keys.Order());

        int requests = Stands.SiteRequests().Count;
        // A second phone on the same data folder reads the saved file, so main.png is drawn
        // without another request to the site.
        using (var phone = new Phone(dataFolder: data))
        {
            Assert.Contains("img/main.png 280x186", phone.ShowWhen("Web Version"));
            Assert.DoesNotContain(Stands.SiteRequests().Skip(requests), r => r.StartsWith("/img/main.png"));
        }
    }

    [Fact]
    public void Notifications_ShowTheUrgentAdAndHeadlinesAndOpenTheirLinks()
    {
        using var phone = new Phone();
        string page = phone.ShowWhen("Web Version");
        phone.Run($"tap {Number(page, "button_notifications_off.png")}");

        // MAYOR RESIGNS comes from the urgent list, so seeing it means the notifications have
        // loaded.
        string notifications = phone.ShowWhen("MAYOR RESIGNS");
        // Screen flattens each headline's line break to " / ". The age and the flags after it are
        // drawn in a second, smaller span style.
        AssertInOrder(notifications, "image https://www.newsdesk.example/img/urgent-ad.png 300x50", "----", "label \"Urgent Headlines\"",
            "STORM WARNING ISSUED FOR THE NORTH COAST / 5m ago. Highlighted, Siren\" {RegularHeadlineFont 16 Bold Underline #000000; MainHeadlineFont 12 None None #696969}",
            "MAYOR RESIGNS / 1h 35m ago. Banner", "POWER RESTORED ACROSS THE CITY / 60m ago. \"",
            "SEND US YOUR STORM PHOTOS / 3h 20m ago. Highlighted, Banner");
        Assert.Contains("BROWSER https://news.example/urgent/mayor-resigns", phone.Run($"tap {Number(notifications, "MAYOR RESIGNS")}", "wait 0.2"));
        Assert.Contains("LAUNCH mailto:photos@newsdesk.example", phone.Run($"tap {Number(notifications, "SEND US YOUR")}", "wait 0.2"));
        Assert.Contains("BROWSER https://ads.example/urgent-sponsor", phone.Run($"tap {Number(notifications, "urgent-ad.png")}", "wait 0.2"));

        // Reload requests urgent.cfm again, counted against the number of loads before the tap.
        int loads = Stands.SiteRequests().Count(r => r == "/dsp/DRAPP/services/urgent.cfm");
        phone.Run($"tap {Number(notifications, "button_reload.png")}");
        phone.WaitUntil(() => Stands.SiteRequests().Count(r => r == "/dsp/DRAPP/services/urgent.cfm") == loads + 1);
        phone.Run($"tap {Number(notifications, "button_settings.png")}");
        Assert.StartsWith("== SettingsPage", phone.ShowWhen("Sirens"));
        // After back, the notifications page's earlier numbers still apply, and the home button
        // returns to MainHeadlinesPage.
        phone.Run("back", $"tap {Number(notifications, "button_home.png")}");
        Assert.StartsWith("== MainHeadlinesPage", phone.Show());
    }

    [Fact]
    public void Settings_PushSwitchesSubscribeTheEndpointAndDarkModeChangesTheTheme()
    {
        using var sns = new AmazonSimpleNotificationServiceClient(new AmazonSimpleNotificationServiceConfig { ServiceURL = Stands.SnsUrl });
        using var phone = new Phone();
        string endpoint = null;
        // The topic names (the last segment of each ARN) this device's endpoint is subscribed to,
        // sorted so they compare as a sequence.
        List<string> Topics() => sns.ListSubscriptionsAsync().Result.Subscriptions
            .Where(s => s.Endpoint == endpoint).Select(s => s.TopicArn.Split(':')[^1]).Order().ToList();

        // The first run creates the device's endpoint and subscribes it to "all".
        phone.WaitUntil(() => (endpoint = phone.Device.OnUi(() => Preferences.Get("EndpointArn", null))) != null && Topics().SequenceEqual(["all"]));

        string page = phone.ShowWhen("Web Version");
        phone.Run($"tap {Number(page, "button_notifications_off.png")}");
        phone.Run($"tap {Number(phone.ShowWhen("Urgent Headlines"), "button_settings.png")}");
        string settings = phone.ShowWhen("Dark mode");
        // There are four switches, all enabled because the endpoint exists. Switch 1 subscribes to
        // sirens, 3 to highlighted, and 4 turns on dark mode.
        AssertInOrder(settings, "label \"Settings\"", "label \"Notifications\"", "[1] switch off", "Sirens", "[2] switch off", "Banner Headlines",
            "[3] switch off", "Highlighted Headlines / (e.g. colored red, etc.)", "[4] switch off", "Dark mode");

        phone.Run("tap 1");
        // Turning on the first switch replaces the "all" subscription with "sirens".
        phone.WaitUntil(() => Topics().SequenceEqual(["sirens"]));
        phone.Run("tap 3");
        phone.WaitUntil(() => Topics().SequenceEqual(["highlighted", "sirens"]));
        // Turning both off again leaves no subscriptions, and virginSwitch then reads "nolonger".
        phone.Run("tap 1", "wait 0.5", "tap 3");
        phone.WaitUntil(() => Topics().Count == 0);
        Assert.Equal("nolonger", phone.Device.OnUi(() => Preferences.Get("virginSwitch", "")));

        // Switch 4 turns dark mode on, and the drawn theme follows at once.
        Assert.Contains("theme Dark", phone.Run("tap 4", "show"));
        phone.Run("back", "back");
        // Back on the front page, its status bar is drawn in #000000 to match the dark theme.
        Assert.Contains("status bar #000000", phone.Show());

        // A later launch leaves a user who switched every topic off without subscriptions.
        phone.Dispose();
        // The relaunched phone keeps the earlier preferences, and two seconds after start nothing
        // has been subscribed again.
        using (var relaunched = new Phone(dataFolder: phone.DataFolder))
        {
            relaunched.ShowWhen("Web Version");
            relaunched.Run("wait 2");
            Assert.Empty(Topics());
        }
    }

    [Fact]
    public void Settings_WithoutAnEndpointThePushSwitchesAreDisabled()
    {
        using var phone = new Phone();
        string page = phone.ShowWhen("Web Version");

        // Without an endpoint the push switches cannot be used, and the heading says why.
        phone.Device.OnUi(() => { Preferences.Remove("EndpointArn"); return true; });
        phone.Run($"tap {Number(page, "button_notifications_off.png")}");
        phone.Run($"tap {Number(phone.ShowWhen("Urgent Headlines"), "button_settings.png")}");
        // The heading explains the problem, and the three push switches are drawn disabled with no
        // number. Only enabled switches get numbers, so dark mode's switch becomes [1].
        AssertInOrder(phone.ShowWhen("Dark mode"), "Notifications If you can't get these notification toggles to stay on",
            "switch off (disabled)", "switch off (disabled)", "switch off (disabled)", "[1] switch off");
    }

    [Fact]
    public void Tablet_ShowsTheTabletPageInTheWebViewWithItsFloatingMenu()
    {
        // A tablet on iOS starts on TabletMainPage with a web view instead of the parsed lists.
        using var tablet = new Phone(DeviceIdiom.Tablet, DevicePlatform.iOS);

        string page = tablet.Show();
        Assert.StartsWith("== TabletMainPage", page);
        Assert.Contains($"web view {DRVariables.url_dr_home_tablet}", page);
        // The web view prints the status code when its fetch completes, and 200 means the request
        // reached the site.
        tablet.WaitUntil(() => tablet.Screen.Contains($"WEB {DRVariables.url_dr_home_tablet} 200"));

        // Home loads the same URL again, so the history holds two entries and back works once.
        Assert.Contains($"WEB LOAD {DRVariables.url_dr_home_tablet}", tablet.Run($"tap {Number(page, "button_home.png")}"));
        Assert.Contains($"WEB BACK {DRVariables.url_dr_home_tablet}", tablet.Run($"tap {Number(page, "button_back.png")}"));
        // With one history entry left, a second back prints no WEB BACK.
        Assert.DoesNotContain("WEB BACK", tablet.Run($"tap {Number(page, "button_back.png")}"));
        // Reload shows the last history entry again.
        Assert.Contains($"WEB RELOAD {DRVariables.url_dr_home_tablet}", tablet.Run($"tap {Number(page, "button_reload.png")}"));
        tablet.Run($"tap {Number(page, "button_notifications_off.png")}");
        Assert.StartsWith("== NotificationsPage", tablet.ShowWhen("MAYOR RESIGNS"));
    }

    [Fact]
    public void Offline_AlertsOutsideAndroidAndFetchesNothing()
    {
        int fetches = FrontPageFetches();
        using (var phone = new Phone(platform: DevicePlatform.iOS, offline: true))
        {
            // On iOS, an offline start and an offline pull both show the No Internet alert and
            // fetch nothing.
            phone.Run("wait 1", "pull", "wait 0.5");
            Assert.Contains("ALERT No Internet Connection | Please check your internet connection and try again. | OK", phone.Screen);
            Assert.Equal(fetches, FrontPageFetches());
        }
        using (var phone = new Phone(offline: true))
        {
            // Without the iOS platform, an offline start shows no alert.
            phone.Run("wait 1");
            Assert.DoesNotContain("ALERT", phone.Screen);
        }
        using (var phone = new Phone(platform: DevicePlatform.iOS))
        {
            string page = phone.ShowWhen("Web Version");
            // Going offline while the page is shown raises the alert. After a column page covers
            // it and is closed, going offline must alert again.
            Assert.Contains("ALERT No Internet Connection", phone.Run("offline", "wait 0.3"));
            // Covered by a column page and shown again, the page still alerts.
            phone.Run("online", $"tap {Number(page, "\"RIGHT COLUMN\"")}", "wait 0.3", "back", "wait 0.3");
            Assert.Contains("ALERT No Internet Connection", phone.Run("offline", "wait 0.3"));
        }
    }

    [Fact]
    public void SleepAndResume_StopAndRestartTheTimerAndScrollToTopAfterThreeMinutes()
    {
        using var phone = new Phone();
        phone.ShowWhen("Web Version");
        var app = (App)phone.Device.App;

        // Sleep clears the refresh timer. The resume right after it fetches once and restarts the
        // timer, but does not scroll, because little time has passed.
        phone.Run("sleep");
        Assert.Null(app.checkForTheLatestDRTime);
        int fetches = FrontPageFetches();
        Assert.DoesNotContain("SCROLL", phone.Run("resume", "wait 0.3"));
        phone.WaitUntil(() => FrontPageFetches() == fetches + 1);
        Assert.NotNull(app.checkForTheLatestDRTime);

        phone.Run("sleep");
        // Dates the resume timestamp three minutes back, on the UI thread like the other
        // preference calls here, so the next resume scrolls to the top.
        phone.Device.OnUi(() => { Preferences.Set(DRVariables.preference_ResumeReload_TimeStamp_Key, DateTime.Now.AddMinutes(-3)); return true; });
        Assert.Contains("SCROLL 0", phone.Run("resume", "wait 0.3"));
    }
}
