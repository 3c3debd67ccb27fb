/*
 * Checks which fields model items compare by, that hash codes follow equality, and that items of
 * different types never compare equal even with matching fields, so a HashSet drops only true
 * duplicates.
 */
using DalviLin.Models;

namespace DalviLin.Tests;

/// <summary>
/// Headline_Models: equal items and their hashes, and items that differ only by type.
/// </summary>
public class ModelTests
{
    /// <summary>
    /// Each call builds a new FormattedString, so the headlines below are equal by their text and
    /// not by sharing one instance.
    /// </summary>
    static FormattedString Text(string text) => new() { Spans = { new Span { Text = text } } };

    [Fact]
    public void Items_AreEqualByTheirFieldsOnlyWithinOneType()
    {
        // sectionNo differs (2 and 7), yet the two are equal and hash alike, so section numbers
        // are left out of equality.
        var headline = new DR_Headline { href = "h", textFormatted = Text("A"), sectionNo = 2 };
        var sameHeadline = new DR_Headline { href = "h", textFormatted = Text("A"), sectionNo = 7 };
        var mainHeadline = new DR_Headlines_Main { href = "h", textFormatted = Text("A") };
        Assert.Equal(headline, sameHeadline);
        Assert.Equal(headline.GetHashCode(), sameHeadline.GetHashCode());
        Assert.NotEqual<IHeadlinesHome>(headline, mainHeadline);
        Assert.NotEqual(headline, new DR_Headline { href = "h", textFormatted = Text("B") });

        var rule = new DR_HR { indexPosition = 3, bHR = true };
        Assert.Equal(rule, new DR_HR { indexPosition = 3, sectionNo = 9 });
        Assert.NotEqual<IHeadlinesHome>(rule, new DR_doubleBreak { indexPosition = 3 });

        Assert.Equal(new DR_Ad { adName = "top", adID = "1", width = 300 }, new DR_Ad { adName = "top", adID = "2", width = 320 });
        Assert.Equal(new DR_IMG { src = "s", sectionNo = 1 }, new DR_IMG { src = "s", sectionNo = 4 });
        Assert.NotEqual<IHeadlinesHome>(new DR_IMG { src = "s" }, new DR_IMG_Main { src = "s" });
        Assert.NotEqual(new DR_SECTION { text = "x", pos = 1 }, new DR_SECTION { text = "x", pos = 2 });
        Assert.False(new DR_HEADER { text = "x" }.Equals("x"));

        // Six items but four distinct: the two headlines count once, the two rules at position 3
        // count once, and the main headline and the double break each stand alone as other types.
        var distinct = new HashSet<IHeadlinesHome> { headline, sameHeadline, mainHeadline, rule, new DR_HR { indexPosition = 3 }, new DR_doubleBreak { indexPosition = 3 } };
        Assert.Equal(4, distinct.Count);
    }
}
