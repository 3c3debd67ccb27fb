/*
 * Runs DRParseRaw over small HTML bodies and compares the items it returns, and checks HTMLTools'
 * span building and rule removal on parsed fragments. Parse wraps each body in a page whose head
 * carries the marker comment the parser needs, and Describe turns each item into a short string so
 * a whole list can be compared at once. The class fixture keeps the phone running, because span
 * colours and font families come from its resources.
 */
using AngleSharp;
using DalviLin.Helpers;
using DalviLin.Models;
using DalviLin.Services;

namespace DalviLin.Tests;

/// <summary>
/// DRParseRaw and HTMLTools. The spans take their styles from the running app's resources.
/// </summary>
public class ParseTests : IClassFixture<PhoneFixture>
{
    /// <summary>
    /// Without the marker comment in the head, Parse returns no items at all, as the first test
    /// shows.
    /// </summary>
    static List<IHeadlinesHome> Parse(string body) =>
        new DRParseRaw().Parse($"<html><head><!-- DO NOT REMOVE THIS LINE --Morgan --></head><body>{body}</body></html>", null).Result;

    /// <summary>
    /// Cases are tried top to bottom, so a type has to come before any type it derives from; the
    /// last case names any type that has no case of its own.
    /// </summary>
    static string Describe(IHeadlinesHome item) => item switch
    {
        DR_SECTION section => $"§{section.pos} {section.text}",
        DR_WebVersion_Headline web => $"web {web.text} {web.adID}",
        DR_Headlines_Main main => $"main {main.textFormatted} {main.sectionNo}",
        DR_Headline headline => $"{headline.textFormatted} {headline.href} {headline.sectionNo}",
        DR_IMG image => $"img {image.src}",
        DR_IMG_Main image => $"main img {image.src}",
        DR_IMG_Logo logo => $"logo {logo.src}",
        DR_IMG_LINKED linked => $"linked {linked.src} {linked.href}",
        DR_PLAINTEXT text => $"text {text.text} {text.sectionNo}",
        DR_HR => "----",
        DR_doubleBreak => "====",
        _ => item.GetType().Name
    };

    static IElement Html(string html) =>
        BrowsingContext.New().OpenAsync(r => r.Content($"<body>{html}</body>")).Result.Body.FirstElementChild;

    [Fact]
    public void Parse_WithoutTheMarkerLineGivesNoItems()
    {
        string frontPage = File.ReadAllText(Path.Combine(Stands.Root, "stubs", "site", "index.html"));

        // Shortening the marker text in the stub front page, or passing an empty page, both yield
        // an empty list.
        Assert.Empty(new DRParseRaw().Parse(frontPage.Replace("DO NOT REMOVE THIS LINE --Morgan", "DO NOT REMOVE"), null).Result);
        Assert.Empty(new DRParseRaw().Parse("", null).Result);
    }

    [Fact]
    public void Parse_RemovesFormsAdDivsListedLinksAndTrackingImagesAndMakesImageUrlsAbsolute()
    {
        var items = Parse("""
            <!-- top --><a href="https://n.example/keep">KEEP</a><a href='https://n.example/single'>SINGLE</a>
            <form action="/search"><a href="https://n.example/form">IN A FORM</a></form>
            <div id='desk-ad-top'><a href="https://ads.example/a">IN AN AD</a></div>
            <a href="https://n.example/dns">Do Not Sell My Info</a><a href="https://n.example/rd">REFERENCE DESK</a>
            <img src="https://pixel.eproof.example/1x1.gif"><img src="https://pixel.quantserve.example/q.gif">
            <img src="/img/rooted.png"><img src="img/relative.png"><img src="https://cdn.example/absolute.png">
            <a href="">UNLINKED TEXT</a>
            """).Select(Describe);

        // Items after the n-th counted comment carry section n+1, so KEEP and SINGLE carry 2 after
        // "top". The form, the ad div, the two listed links and both tracking pixels leave
        // nothing. The rooted and relative image paths both resolve against the site root. An
        // empty href becomes plain text. The list ends with the Web Version headline, a rule and a
        // double break.
        Assert.Equal([
            "§1 1 TOP", $"web web version {AdUnits.GetAdID("topAd")}", "KEEP https://n.example/keep 2", "SINGLE https://n.example/single 2",
            $"img {Stands.SiteUrl}img/rooted.png", $"img {Stands.SiteUrl}img/relative.png", "img https://cdn.example/absolute.png",
            "text UNLINKED TEXT 2", $"Web Version {DRVariables.url_dr_home_noResponsive} 2", "----", "===="], items);
    }

    [Fact]
    public void Parse_NumbersSectionsByCommentsMarksTheColumnsAndAddsTheColumnLinksAtTheEighthComment()
    {
        var items = Parse("""
            <!-- top stories --><a href="https://n.example/1">ONE</a><!-- granite pixel --><!-- /DR-ad -->
            <!-- main --><a href="/"><img src="/i/logo.png"></a><img src="/img/main.png"><a href="https://n.example/2">TWO</a>
            <table><tr><td>LEFT</td><td>SPACER</td><td>CENTER<a href="https://n.example/3"><img src="/img/3.png"></a></td><td></td><td>RIGHT</td></tr></table>
            <!-- c6 --><!-- c7 --><a href="https://n.example/7">SEVEN</a><!-- c8 --><a href="https://n.example/8">EIGHT</a>
            """).Select(Describe).ToList();

        // The "granite pixel" and "/DR-ad" comments open no section. The table's LEFT, CENTER and
        // RIGHT cells open TOPOFCOLUMN1 to 3, while SPACER stays in column 1 and the empty cell
        // adds nothing. The root link holding an image becomes the logo. Before section 8, the
        // three column links and a rule are inserted, already carrying section 9.
        Assert.Equal([
            "§1 1 TOPSTORIES", "web web version " + AdUnits.GetAdID("topAd"), "ONE https://n.example/1 2",
            "§2 2 MAIN", $"logo {Stands.SiteUrl}i/logo.png", $"main img {Stands.SiteUrl}img/main.png", "main TWO 3",
            "§3 3 TOPOFCOLUMN1", "text LEFT 4", "text SPACER 4",
            "§4 4 TOPOFCOLUMN2", "text CENTER 5", $"linked {Stands.SiteUrl}img/3.png https://n.example/3",
            "§5 5 TOPOFCOLUMN3", "text RIGHT 6",
            "§6 6 C6", "§7 7 C7", "SEVEN https://n.example/7 8",
            "RIGHT COLUMN columnBottomRight 9", "CENTER COLUMN columnBottomCenter 9", "LEFT COLUMN columnBottomLeft 9", "----",
            "§8 8 C8", "EIGHT https://n.example/8 9",
            $"Web Version {DRVariables.url_dr_home_noResponsive} 9", "----", "===="], items);
    }

    [Fact]
    public void Parse_PutsTheFontOrItalicOfAWrappedLinkInsideItAndKeepsTheWrappersOtherLinksAndText()
    {
        var items = Parse("""
            <font color="red"><a href="https://n.example/a">A</a>AND<a href="https://n.example/b">B</a></font><i><a href="https://n.example/c">C</a></i>
            """);

        // With no comment every item is in section 1, and the wrapper's plain text AND stays
        // between its two links.
        Assert.Equal(["A https://n.example/a 1", "text AND 1", "B https://n.example/b 1", "C https://n.example/c 1"],
            items.Skip(1).Take(4).Select(Describe));
        // The wrapper's font colour moves into the link's own span.
        Assert.Equal(Colors.Red, ((DR_Headline)items[1]).textFormatted.Spans.Single().TextColor);
        // The italic wrapper adds Italic to the link's Bold, giving both.
        Assert.Equal(FontAttributes.Bold | FontAttributes.Italic, ((DR_Headline)items[4]).textFormatted.Spans.Single().FontAttributes);
    }

    [Fact]
    public void HtmlTools_ColourAndItalicSpansWithAtMostTwoBreaks()
    {
        var spans = HTMLTools.IElementToFormattedString(Html("""
            <a href="x"><font color="red">RED</font><font color="00ff00">GREEN<font>UNCOLOURED</font></font><i>SLANTED</i>a<br>b<br>c<br>d</a>
            """), false).Spans;

        // A colour without a leading # still parses. Of the three breaks only the first two become
        // newlines, so c and d come out as adjacent spans.
        Assert.Equal(["RED", "GREEN", "UNCOLOURED", "SLANTED", "a", Environment.NewLine, "b", Environment.NewLine, "c", "d"], spans.Select(s => s.Text));
        // A font tag with no colour gives black, not the green of its parent.
        Assert.Equal([Colors.Red, Color.FromArgb("#00FF00"), Colors.Black, Colors.Black], spans.Take(4).Select(s => s.TextColor));
        Assert.Equal(FontAttributes.Bold | FontAttributes.Italic, spans[3].FontAttributes);
        Assert.Equal("RegularHeadlineFontItalic", spans[3].FontFamily);
        Assert.Equal("RegularHeadlineFont", spans[0].FontFamily);

        var main = HTMLTools.IElementToFormattedString(Html("""<a href="x"><i>MAIN</i></a>"""), true).Spans.Single();
        Assert.Equal("MainHeadlineFontItalic", main.FontFamily);
    }

    [Fact]
    public void HtmlTools_PutsLaterLinksFirstAndRemovesRulesSeparatedOnlyByBreaks()
    {
        // The link inside the later b element comes out ahead of the first link.
        Assert.Equal("SECONDFIRST", HTMLTools.IElementToFormattedString(Html("""<div><a href="1">FIRST</a><b><a href="2">SECOND</a></b></div>"""), false).ToString());

        var document = BrowsingContext.New().OpenAsync(r => r.Content("<body><hr><br><hr><br><br><hr><p>text</p><hr></body>")).Result;
        HTMLTools.RemoveDuplicateHRTags(ref document);
        // Three rules with only breaks between them collapse to the last one, and all the breaks
        // stay; the rule after the paragraph survives because text separates it.
        Assert.Equal("<br><br><br><hr><p>text</p><hr>", document.Body.InnerHtml);

        // A rule that ends its container stays when the next one is in another.
        document = BrowsingContext.New().OpenAsync(r => r.Content("<body><div><a>x</a><hr></div><p>text</p><hr></body>")).Result;
        HTMLTools.RemoveDuplicateHRTags(ref document);
        Assert.Equal("<div><a>x</a><hr></div><p>text</p><hr>", document.Body.InnerHtml);
    }
}
