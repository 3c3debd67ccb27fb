/*
 * Tests the notifications view model against the local site: feed rows become urgent items with
 * their flags and minutes, the ad feed gives one sized item, a failed load keeps the earlier list,
 * and TryParseBool reads words and numbers.
 */
using DalviLin.Models;
using DalviLin.ViewModels;

namespace DalviLin.Tests;

/// <summary>
/// NotificationsViewModel: the feeds' rows, a failed feed, TryParseBool.
/// </summary>
public class NotificationsTests : IClassFixture<PhoneFixture>
{
    [Fact]
    public async Task Feeds_RowsBecomeUrgentDataWithFlagsAndTheAdsSize()
    {
        var notifications = new NotificationsViewModel();

        var urgents = await notifications.GetDRUrgents();
        // Passing true reads the ad feed, which holds exactly one row; its width and height come
        // from that row.
        var ad = Assert.Single(await notifications.GetDRUrgents(true));

        Assert.Equal(
            [("STORM WARNING ISSUED FOR THE NORTH COAST", "https://news.example/urgent/storm-warning", 5, true, true, false),
             ("MAYOR RESIGNS", "https://news.example/urgent/mayor-resigns", 95, false, false, true),
             ("POWER RESTORED ACROSS THE CITY", "https://news.example/urgent/power-restored", 60, false, false, false),
             ("SEND US YOUR STORM PHOTOS", "mailto:photos@newsdesk.example", 200, true, false, true)],
            urgents.Select(u => (u.Label, u.Href, u.MinutesAgo, u.bHighlighted, u.bSiren, u.bBanner)));
        Assert.Equal(("https://www.newsdesk.example/img/urgent-ad.png", "https://ads.example/urgent-sponsor", 300, 50, false, false),
            (ad.Label, ad.Href, ad.width, ad.height, ad.bSiren, ad.bBanner));
    }

    [Fact]
    public async Task Load_KeepsTheListItHadWhenAFeedFails()
    {
        var notifications = new NotificationsViewModel();
        await notifications.LoadNotifications();
        var loaded = notifications.NotificationsList.ToList();
        // After a good load the ad comes first, followed by the four urgent rows.
        Assert.Equal(typeof(DR_URGENT_AD), loaded[0].GetType());
        Assert.Equal(4, loaded.OfType<DR_Urgent>().Count());

        // Stopping the site makes the next load fail; the finally restarts it so later tests in
        // the class still reach it.
        Stands.StopSite();
        try
        {
            await notifications.LoadNotifications();
        }
        finally
        {
            Stands.StartSite();
        }

        // The failed load must leave the list unchanged and must still clear IsBusy.
        Assert.Equal(loaded, notifications.NotificationsList);
        Assert.False(notifications.IsBusy);
    }

    [Fact]
    public void TryParseBool_ReadsWordsAndNumbersAndRejectsOtherText()
    {
        // Inputs are typed object so an int and null can be passed; case and surrounding spaces
        // are ignored, a nonzero number reads as true and zero as false.
        foreach (var (text, parsed, value) in new (object, bool, bool)[] {
            ("TRUE", true, true), (" yes ", true, true), ("t", true, true), ("Y", true, true),
            ("false", true, false), ("No", true, false), ("f", true, false), ("n", true, false),
            ("2", true, true), ("-1.5", true, true), ("0.0", true, false), (0, true, false),
            ("maybe", false, false), ("", false, false), (null, false, false) })
        {
            Assert.Equal(parsed, NotificationsViewModel.TryParseBool(text, out bool result));
            // A rejected input still leaves result false.
            Assert.Equal(value, result);
        }
    }
}
