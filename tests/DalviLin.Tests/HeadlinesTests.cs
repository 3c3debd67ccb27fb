/*
 * Tests how HeadlinesHomeViewModel sorts a front page into its main list and three columns, when
 * it skips a fetch while busy or offline, how it merges a new list into the shown one, and how
 * DRFetchDR retries. NineSections builds a view model on a FakeServer that serves one fixed page,
 * so each test controls the HTML and can count requests. Describe reduces each parsed item to a
 * short tag, so a whole list can be compared in one Assert.Equal. The offline and retry tests
 * change state shared through the class fixture, the phone's connectivity and the site, and
 * restore it in finally blocks.
 */
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using DalviLin.Models;
using DalviLin.Services;
using DalviLin.ViewModels;

namespace DalviLin.Tests;

/// <summary>
/// HeadlinesHomeViewModel's sorting and merging, and DRFetchDR's retries.
/// </summary>
public class HeadlinesTests(PhoneFixture fixture) : IClassFixture<PhoneFixture>
{
    /// <summary>
    /// The first matching case wins, so keep more specific item types above any type they might
    /// derive from. An unlisted type prints as its type name, which makes an unexpected item show
    /// up in a failed assertion.
    /// </summary>
    static string Describe(IHeadlinesHome item) => item switch
    {
        DR_SECTION section => $"§{section.pos}",
        DR_Ad ad => $"ad {ad.adName} {ad.width}x{ad.height}",
        DR_WebVersion_Headline web => web.text,
        DR_Headlines_Main main => $"main {main.textFormatted}",
        DR_Headline headline => headline.textFormatted.ToString(),
        DR_HEADER header => $"# {header.text}",
        DR_HR => "----",
        DR_doubleBreak => "====",
        _ => item.GetType().Name
    };

    /// <summary>
    /// A view model whose front page has one link after each of nine comments.
    /// </summary>
    static (HeadlinesHomeViewModel, FakeServer) NineSections()
    {
        var page = new StringBuilder("<html><head><!-- DO NOT REMOVE THIS LINE --Morgan --></head><body>");
        // Each <!-- i --> comment marks section i and is followed by one link, S{i}. The expected
        // lists in the sorting test are written in these section numbers.
        for (int i = 1; i <= 9; i++)
            page.Append($"<!-- {i} --><a href=\"https://n.example/{i}\">S{i}</a>");
        // Every path gets the same page, so server.Requests counts fetches whatever URL the view
        // model builds.
        var server = new FakeServer(path => FakeServer.Ok(Encoding.UTF8.GetBytes(page + "</body></html>")));
        // Connectivity comes through the Essentials facade, so the offline test can switch the
        // fixture's phone offline and this view model sees it.
        return (new HeadlinesHomeViewModel(new DRFetchDR(new HttpClient(server), new MauiEssentialsConnectivity())), server);
    }

    [Fact]
    public async Task Sorting_PutsSections4And6And8InTheColumnsAndTheAdsAfterSections5And7And8()
    {
        var (headlines, _) = NineSections();

        // OK alone doesn't prove that a fetch ran, because a call skipped while busy also returns
        // OK. The list assertions below prove the page was parsed.
        Assert.Equal(HttpStatusCode.OK, (await headlines.GetHeadlinesHomeAsync()).StatusCode);

        // S1 stays after "web version" and S2 becomes the main headline. Sections 4, 6 and 8 leave
        // the main list for the columns, and each ad and its rule lands after section 5, 7 or 8.
        Assert.Equal([
            "web version", "S1", "main S2", "§3", "S3",
            "§5", "ad bottomColumnLefttopColumnCenter 300x250", "----", "S5",
            "§7", "ad bottomColumnCentertopColumnRight 300x250", "----", "S7", "RIGHT COLUMN", "CENTER COLUMN", "LEFT COLUMN", "----",
            "ad bottomColumnRight 300x250", "----", "S9", "Web Version", "----", "===="],
            headlines.HeadlinesHomeObservableCollection.Select(Describe));
        Assert.Equal(["# LEFT COLUMN", "S4"], headlines.ColumnLeftList.Select(Describe));
        Assert.Equal(["# CENTER COLUMN", "S6"], headlines.ColumnCenterList.Select(Describe));
        Assert.Equal(["# RIGHT COLUMN", "S8"], headlines.ColumnRightList.Select(Describe));
        // IsBusy must be cleared when the fetch ends, because the next test shows that a busy view
        // model skips fetching.
        Assert.False(headlines.IsBusy);
    }

    [Fact]
    public async Task Fetching_IsSkippedWhileBusyOrOffline()
    {
        var (headlines, server) = NineSections();

        headlines.IsBusy = true;
        // While busy, the call returns OK without reaching the server; the Requests check at the
        // end proves this.
        Assert.Equal(HttpStatusCode.OK, (await headlines.GetHeadlinesHomeAsync()).StatusCode);
        headlines.IsBusy = false;
        // The wait lets the offline command take effect before the fetch reads the network state.
        fixture.Phone.Run("offline", "wait 0.1");
        try
        {
            // A pull while offline stops its spinner.
            headlines.IsRefreshing = true;
            Assert.Equal(HttpStatusCode.Ambiguous, (await headlines.GetHeadlinesHomeAsync()).StatusCode);
            Assert.False(headlines.IsRefreshing);
        }
        finally
        {
            // This runs in finally because the PhoneFixture is shared by this class's tests, and a
            // failed assertion would otherwise leave them offline.
            fixture.Phone.Run("online", "wait 0.1");
        }

        // Neither the busy call nor the offline call sent a request or added an item.
        Assert.Equal(0, server.Requests);
        Assert.Empty(headlines.HeadlinesHomeObservableCollection);
    }

    [Fact]
    public async Task Merge_FillsAnEmptyListKeepsAnEqualOneAndEditsAChangedOneInPlace()
    {
        var (headlines, _) = NineSections();
        var shown = headlines.HeadlinesHomeObservableCollection;
        List<IHeadlinesHome> Items(string letters) => letters.Select(c => (IHeadlinesHome)new DR_HEADER { text = c.ToString() }).ToList();
        async Task Merge(List<IHeadlinesHome> items)
        {
            headlines.HeadlinesHomeObservableCollectionNew.Clear();
            headlines.HeadlinesHomeObservableCollectionNew.AddRange(items);
            // Loads the new list the way a fetch would, then merges it into
            // HeadlinesHomeObservableCollection.
            await headlines.MergeNewHeadlinesIntoExistingHeadlinesAsync();
        }

        var first = Items("ABCDE");
        await Merge(first);
        Assert.Equal(first, shown);

        // The second list has new DR_HEADER instances with the same texts, yet every shown item
        // stays the original instance. Screen keeps a drawn view only for the same item instance,
        // so nothing is redrawn.
        await Merge(Items("ABCDE"));
        Assert.True(first.Zip(shown).All(pair => ReferenceEquals(pair.First, pair.Second)));

        // B and E removed, X inserted after A, D replaced by Y.
        await Merge(Items("AXCY"));
        Assert.Equal("AXCY", string.Concat(shown.Select(i => ((DR_HEADER)i).text)));
        // A keeps its original object while the rest of the list is edited around it.
        Assert.Same(first[0], shown[0]);

        // A shorter list that overlaps only partly still ends exactly as given.
        await Merge(Items("CD"));
        Assert.Equal("CD", string.Concat(shown.Select(i => ((DR_HEADER)i).text)));
    }

    [Fact]
    public async Task Fetch_TriesThreeTimesASecondApartAlertingAfterTheFirstTwoFailures()
    {
        // Taken from the app's container, so its alerts appear on the fixture phone's screen.
        var fetch = Startup.ServiceProvider.GetService<DRFetchDR>();
        // Only screen text written after this point is searched for alerts.
        string before = fixture.Phone.Screen;
        var watch = Stopwatch.StartNew();
        // With the site stopped, every attempt fails. StartSite runs in finally so that later
        // tests find the site up.
        Stands.StopSite();
        try
        {
            await Assert.ThrowsAsync<HttpRequestException>(() => fetch.GetFromUrlAsync(Stands.SiteUrl));
        }
        finally
        {
            Stands.StartSite();
        }

        // Three attempts a second apart take at least two seconds. The upper bound leaves room for
        // each failing request's own time.
        Assert.InRange(watch.Elapsed, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(15));
        // There are two alerts, one after each of the first two failures. The third failure
        // reaches the caller as the HttpRequestException that ThrowsAsync expects.
        Assert.Equal(2, Regex.Matches(fixture.Phone.Screen[before.Length..], "ALERT Host not found. \\| Please check internet and try again. \\| OK").Count);
    }
}
