namespace DalviLin.Helpers;

/// <summary>
/// URLs, preference keys, headers and resource keys shared by the app. The URLs are static fields
/// because XAML reads two of them with x:Static.
/// </summary>
public static class DRVariables
{
    /// <summary>
    /// DALVILIN_SITE, a base URL ending in "/", replaces the scheme and host of every URL the app
    /// fetches or opens; the path and query stay. Unset, the real hosts are used.
    /// </summary>
    static readonly string site = Environment.GetEnvironmentVariable("DALVILIN_SITE");

    public static string OnSite(string url)
    {
        if (string.IsNullOrEmpty(site))
            return url;
        return site + new Uri(url).PathAndQuery.TrimStart('/');
    }

    public static readonly string url_dr_home = OnSite("https://www.newsdesk.example/");
    public static readonly string url_dr_home_no_trailing_slash = url_dr_home.TrimEnd('/');
    public static readonly string url_dr_home_noResponsive = OnSite("https://www.newsdesk.example/?responsive=off&os=webversion");
    public static readonly string url_dr_home_tablet = url_dr_home;
    public static readonly string url_dr_send_tips = OnSite("https://www.newsdesk.example/mobile_feedback.html");
    public static readonly string url_dr_search_archives = OnSite("https://www.newsdesk.example/dsp/DRAPP/searchArchives.cfm");
    public static readonly string url_dra_urgent_json = OnSite("https://www.newsdesk.example/dsp/DRAPP/services/urgent.cfm");
    public static readonly string url_dra_urgent_ad_json = OnSite("https://www.newsdesk.example/dsp/DRAPP/services/urgentAd.cfm");

    /// <summary>
    /// DALVILIN_SNS_URL, the SNS service to use; unset, the AWS SDK's own endpoint for the region.
    /// </summary>
    public static readonly string url_sns_service = Environment.GetEnvironmentVariable("DALVILIN_SNS_URL");

    /// <summary>
    /// Amazon SNS: the push platform application of each platform (GCM for Android, APNS for
    /// iOS), and the push topics, which are named after the end of sns_arn.
    /// </summary>
    public static readonly string sns_arn = "arn:aws:sns:us-east-1:123456789012:";
    public static readonly string sns_platformApplicationArn_android = sns_arn + "app/GCM/DalviLin";
    public static readonly string sns_platformApplicationArn_iOS = sns_arn + "app/APNS/DalviLin";
    public static readonly string sns_topicArn_sirens = sns_arn + "sirens";
    public static readonly string sns_topicArn_banners = sns_arn + "banners";
    public static readonly string sns_topicArn_highlighted = sns_arn + "highlighted";

    public static readonly string preference_ResumeReload_TimeStamp_Key = "preference_ResumeReload_TimeStamp_Key";
    public static readonly string preference_deviceToken = "deviceToken";
    public static readonly string preference_EndpointArn = "EndpointArn";
    public static readonly string preference_virginSwitch = "virginSwitch";

    public static readonly string switch_notifications_siren = "sirenSwitch";
    public static readonly string switch_notifications_banner = "bannerSwitch";
    public static readonly string switch_notifications_highlighted = "highlightSwitch";
    public static readonly string switch_darkMode = "darkModeSwitch";

    public static readonly string fileName_image_cache = "drImageCache.json";

    public static readonly string header_column_left = "LEFT COLUMN";
    public static readonly string header_column_center = "CENTER COLUMN";
    public static readonly string header_column_right = "RIGHT COLUMN";
    public static readonly string header_urgent = "Urgent Headlines";

    /// <summary>
    /// Keys of the Span styles in App.xaml.
    /// </summary>
    public static readonly string dr_style_headline_normal = "drStyleHeadlineNormal";
    public static readonly string dr_style_headline_normal_italic = "drStyleHeadlineNormalItalic";
    public static readonly string dr_style_headline_main = "drStyleHeadlineMain";
    public static readonly string dr_style_headline_main_italic = "drStyleHeadlineMainItalic";

    /// <summary>
    /// Put before "VISITS TO NEWSDESK" in the raw page, so the counter line starts after a double
    /// break.
    /// </summary>
    public static readonly string plug_doubleBreak = "<br><br>";
}
