namespace DalviLin.Helpers;

/// <summary>
/// The ad unit of each ad slot on the headlines page, for the device's platform.
/// </summary>
public static class AdUnits
{
    public static string GetAdID(string adName)
    {
        bool android = DeviceInfo.Platform == DevicePlatform.Android;
        return adName switch
        {
            // top banner, above the web version link
            "topAd" => android ? "ADMOB_ANDROID_TOP_BANNER_UNIT_ID" : "ADMOB_IOS_TOP_BANNER_UNIT_ID",
            // centre square, between the left and the center column
            "bottomColumnLefttopColumnCenter" => android ? "ADMOB_ANDROID_CENTER_SQUARE_UNIT_ID" : "ADMOB_IOS_CENTER_SQUARE_UNIT_ID",
            // right square, between the center and the right column
            "bottomColumnCentertopColumnRight" => android ? "ADMOB_ANDROID_RIGHT_SQUARE_UNIT_ID" : "ADMOB_IOS_RIGHT_SQUARE_UNIT_ID",
            // bottom banner, after the right column
            "bottomColumnRight" => android ? "ADMOB_ANDROID_BOTTOM_BANNER_UNIT_ID" : "ADMOB_IOS_BOTTOM_BANNER_UNIT_ID",
            _ => null
        };
    }
}
