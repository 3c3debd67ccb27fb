/*
 * Turns a raw HTML page into a flat, ordered list of IHeadlinesHome items for the home screen.
 * Parse rejects input that is empty or lacks a fixed marker line, applies string replacements and
 * parses the result with AngleSharp. It then edits the DOM in a fixed series of passes: it strips
 * scripts, forms, unwanted links, ad images and ad divs, moves styling tags inside the links they
 * wrap, marks table columns with comments, and prefetches images through DRImageCache when one is
 * given. A final walk over the body turns each link, image, rule, loose text node and comment into
 * a model object. Each comment met in that walk starts a new section number, and
 * CreateHeadlinesHome uses that number to pick the item type.
 */
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using AngleSharp.Io;
using DalviLin.Helpers;
using DalviLin.Models;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace DalviLin.Services;

public class DRParseRaw
{
    /// <summary>
    /// Every return path hands back the same list object, so callers get an empty list rather than
    /// null when input is rejected or an editing pass fails.
    /// </summary>
    public async Task<List<IHeadlinesHome>> Parse(string raw, DRImageCache imageCache)
    {
        List<IHeadlinesHome> listHeadlinesHome = new();

        // Validate the raw HTML content
        if (string.IsNullOrEmpty(raw))
        {
            Console.WriteLine("<<< Parse : raw is null >>>");
            return listHeadlinesHome;
        }

        // Check for specific indicators (e.g., "DO NOT REMOVE THIS LINE --Morgan")
        if (!raw.Contains("DO NOT REMOVE THIS LINE --Morgan"))
        {
            Console.WriteLine("<<< Parse : no Morgan >>>");
            return listHeadlinesHome;
        }

        // Clean up the HTML content (remove unnecessary characters, tags, etc.)
        StringBuilder rawCleaned = new(raw);

        // These text replacements run before parsing, so the selectors below see double-quoted ids
        // and no b, tt or center wrappers.
        rawCleaned.Replace("’", "'")
            .Replace("\r", "").Replace("\n", "")
            .Replace("<div id='", "<div id=\"")
            .Replace("<b>", "").Replace("<B>", "")
            .Replace("</b>", "").Replace("</B>", "")
            .Replace("<tt>", "").Replace("<TT>", "")
            .Replace("</tt>", "").Replace("</TT>", "")
            .Replace("<center>", "").Replace("<CENTER>", "")
            .Replace("</center>", "").Replace("</CENTER>", "")
            .Replace("<font FACE=\"ARIAL,VERDANA,HELVETICA\"><font size=\"+7\">", "")
            .Replace("VISITS TO NEWSDESK", "<!-- COL3BOTTOM -->" + DRVariables.plug_doubleBreak + "VISITS TO NEWSDESK")
            .Replace("<a href=\"mailto:editor@newsdesk.example\">EMAIL: EDITOR@NEWSDESK.EXAMPLE</a>", "<a href=\"mailto:editor@newsdesk.example\">EMAIL: EDITOR@NEWSDESK.EXAMPLE</a><br><br><a href=\"" + DRVariables.url_dr_send_tips + "\">SEND NEWS TIPS TO NEWSDESK</a><br><br><a href=\"" + DRVariables.url_dr_search_archives + "\">SEARCH NEWSDESK</a>");
        // Only the quote that closes such a div id turns double; any other single-quoted attribute
        // that ends a tag keeps its quotes.
        rawCleaned = new(Regex.Replace(rawCleaned.ToString(), "(<div id=\"[^\"'>]*)'>", "$1\">"));

        // Each entry is compared with an anchor's whole text, ignoring case, so a link is removed
        // only when its text equals an entry exactly, not when it merely contains one.
        HashSet<string> removeTheseLinks = new()
        {
            "DO NOT SELL MY INFO",
            "CALIFORNIA NOTICE",
            "REFERENCE DESK",
            "UPDATE:  NEWSDESK APP IPHONE, IPAD...",
            "ANDROID..."
        };

        var config = Configuration.Default;
        var context = BrowsingContext.New(config);
        IDocument document;

        // Parse the cleaned-up HTML content
        try
        {
            // req.Content supplies the cleaned string as the response body, so the document is
            // parsed from memory and the page is not requested again.
            document = await context.OpenAsync(req => req.Content(rawCleaned.ToString()));
        }
        catch (Exception ex)
        {
            // Handle parsing errors
            Console.WriteLine($"<<< Parse : ERROR 0 : {ex.Message} >>>");
            return listHeadlinesHome;
        }

        // Remove unnecessary elements (scripts, forms, empty anchor tags, etc.)
        try
        {
            // Scripts and forms are removed first so that no later pass, including the final walk,
            // turns their links, images or text into items.
            foreach (var element in document.QuerySelectorAll("script"))
            {
                element.Remove();
            }
            foreach (var element in document.QuerySelectorAll("form"))
            {
                element.Remove();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"<<< Parse : ERROR 1 : {ex.Message} >>>");
            // Items are only added in the final walk, so a failure in this pass or any pass before
            // that walk returns an empty list.
            return listHeadlinesHome;
        }

        try
        {
            // After this loop every anchor still in the tree has a non-blank href, because anchors
            // without one are unwrapped. CreateHeadlinesHome relies on this when it calls Contains
            // on the href in section 2 without a null check.
            foreach (var element in document.QuerySelectorAll("a"))
            {
                // Remove opening and closing A tags that have no HREF attribute (e.g., <A href="">DREF POST 1105a</a>).
                if (string.IsNullOrWhiteSpace(element.GetAttribute("href")))
                {
                    // The link's children are moved into its place, so its text or image stays in
                    // the page as plain content instead of becoming a headline. For example, an
                    // anchor with href="" and the text "POST 1105a" leaves only that text node
                    // behind.
                    element.Replace(element.ChildNodes.ToArray());
                }

                // Remove specified links
                if (removeTheseLinks.Any(link => string.Equals(link, element.TextContent, StringComparison.OrdinalIgnoreCase)))
                {
                    element.Remove();
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"<<< Parse : ERROR 2 : {ex.Message} >>>");
            return listHeadlinesHome;
        }

        // Clean up image tags (remove certain ads, convert relative URLs to absolute, etc.)
        try
        {
            // Ad and tracking images are removed in their own pass, and the next loop queries the
            // tree again, so the URL rewrite and the prefetch below never see them.
            foreach (var element in document.QuerySelectorAll("img"))
            {
                if (element.HasAttribute("src"))
                {
                    // The test is a case-insensitive substring match on the whole src, so a match
                    // anywhere in the host or the path removes the image.
                    if (element.GetAttribute("src").Contains("eproof", StringComparison.OrdinalIgnoreCase)
                        || element.GetAttribute("src").Contains("quantcast", StringComparison.OrdinalIgnoreCase)
                        || element.GetAttribute("src").Contains("quantserve", StringComparison.OrdinalIgnoreCase)
                        || element.GetAttribute("src").Contains("eproof.", StringComparison.OrdinalIgnoreCase))
                    {
                        element.Remove();
                    }
                }
            }
            foreach (var element in document.QuerySelectorAll("img"))
            {
                if (element.HasAttribute("src"))
                {
                    // Convert relative URLs to absolute URLs
                    if (!HTMLTools.IsAbsoluteUrl(element.GetAttribute("src")))
                    {
                        var src = element.GetAttribute("src");
                        // The src must become absolute because FetchImageIntoCacheAsync builds a
                        // Uri from it, and that Uri constructor accepts only absolute addresses. A
                        // src starting with "/" is joined to the home address without a trailing
                        // slash, and any other relative src is joined to the address that keeps
                        // it.
                        var imageUrl = src.StartsWith("/") ? DRVariables.url_dr_home_no_trailing_slash + src : DRVariables.url_dr_home + src;
                        Console.WriteLine($"<<< {imageUrl} >>>");
                        element.SetAttribute("src", imageUrl);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"<<< Parse : ERROR 3 : {ex.Message} >>>");
            return listHeadlinesHome;
        }

        // Clean up "blink" elements (replace them with their content)
        try
        {
            // Unwrapping a blink tag gives its text the enclosing element as its parent. When that
            // parent is BODY or TD, the final walk can then list the text as DR_PLAINTEXT.
            foreach (var element in document.QuerySelectorAll("blink"))
            {
                // Replace the <blink> element with its child nodes
                element.Replace(element.ChildNodes.ToArray());
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"<<< Parse : ERROR 4 : {ex.Message} >>>");
            return listHeadlinesHome;
        }

        // Fix headline styling (e.g., wrap <i> content in <a> tags)
        try
        {
            // FindChild picks the first anchor that is a direct child of each i tag. An i tag
            // without such a child yields null, and the loop skips it.
            var brokenHeadlines = document.QuerySelectorAll("i").Select(x => x.FindChild<IHtmlAnchorElement>());
            foreach (var item in brokenHeadlines)
            {
                if (item != null)
                {
                    if (item.ChildNodes.Length > 0)
                    {
                        // Example: <i><a href="x">Hello</a> more</i> becomes <a
                        // href="x"><i>Hello</i></a> more. The i is cloned holding only the link's
                        // text, that clone goes inside an emptied clone of the link, and the
                        // original i is then unwrapped.
                        var clonedItemParent = item.Parent.Clone(true);
                        // Attach the text inside the i tag to the cloned parent element
                        clonedItemParent.TextContent = item.TextContent;
                        var clonedItem = item.Clone(true);
                        clonedItem.TextContent = string.Empty;
                        clonedItem.AppendNodes(clonedItemParent);
                        // Replace the link with the rebuilt one, then the i tag with its children,
                        // so any other links and text it holds stay
                        var wrapper = item.ParentElement;
                        // Order matters here. The wrapper is read before the swap, and the link is
                        // replaced first, so unwrapping the i moves the rebuilt link out along
                        // with the i's other children.
                        item.Replace(clonedItem);
                        wrapper.Replace(wrapper.ChildNodes.ToArray());
                    }
                }
            } 
        }
        catch (Exception ex)
        {
            Console.WriteLine($"<<< Parse : ERROR 5 : {ex.Message} >>>");
            return listHeadlinesHome;
        }

        try
        {
            // The same rebuild is applied to font tags. For example, <font color="red"><a
            // href="x">Hi</a></font> becomes <a href="x"><font color="red">Hi</font></a>, so the
            // font's attributes end up inside the link that CreateHeadlinesHome formats.
            var brokenHeadlines = document.QuerySelectorAll("font").Select(x => x.FindChild<IHtmlAnchorElement>());
            foreach (var item in brokenHeadlines)
            {
                if (item != null)
                {
                    if (item.ChildNodes.Length > 0)
                    {
                        var clonedItemParent = item.Parent.Clone(true);
                        // Attach the text inside the font tag to the cloned parent element
                        clonedItemParent.TextContent = item.TextContent;
                        var clonedItem = item.Clone(true);
                        clonedItem.TextContent = string.Empty;
                        clonedItem.AppendNodes(clonedItemParent);
                        // Replace the link with the rebuilt one, then the font tag with its children,
                        // so any other links and text it holds stay
                        var wrapper = item.ParentElement;
                        item.Replace(clonedItem);
                        wrapper.Replace(wrapper.ChildNodes.ToArray());
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"<<< Parse : ERROR 6 : {ex.Message} >>>");
            return listHeadlinesHome;
        }

        // Mark each column with a comment
        try
        {
            // count numbers every td in document order, including the cells that are skipped, so
            // only the 1st, 3rd and 5th cells get a marker.
            var count = 1;
            foreach (var element in document.QuerySelectorAll("td"))
            {
                switch (count)
                {
                    case 1:
                        {
                            break;
                        }
                    case 3:
                        {
                            break;
                        }
                    case 5:
                        {
                            break;
                        }
                    default:
                        {
                            // Skipped cells still advance count; without this step count would
                            // stay at 2 and no later cell would be marked.
                            count++;
                            continue; // Skip any other columns
                        }
                }

                // Maps the cell number to a column number: cell 1 stays 1, cell 3 becomes 2 and
                // cell 5 becomes 3.
                int value = count;

                if (count.Equals(3))
                {
                    value = 2;
                }
                if (count.Equals(5))
                {
                    value = 3;
                }

                var markTopOfColumn = document.CreateComment($"TOP OF COLUMN {value}");
                // Prepend makes the comment the cell's first child, so the final walk meets it
                // before any content of that column and opens a new section there.
                element.Prepend(markTopOfColumn);
                count++;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"<<< Parse : ERROR 7 : {ex.Message} >>>");
            return listHeadlinesHome;
        }

        // Update comments and remove unnecessary ones
        try
        {
            // Comments are normalised before the filter below runs. For example, "TOP OF COLUMN 2"
            // becomes "TOPOFCOLUMN2", and the " COL3BOTTOM " comment inserted before parsing
            // becomes "COL3BOTTOM". The filter therefore matches only these upper-case forms.
            foreach (var item in document.Descendents<IComment>())
            {
                // Remove space from comments
                item.TextContent = item.TextContent.ToUpper().Replace(" ", "");
            }
            // Every comment that survives this step raises the section counter in the final walk,
            // so removing these comments keeps them from shifting the section numbers.
            foreach (var item in document.Descendents<IComment>().Where(m => m.TextContent.Contains("GRANITE") || m.TextContent.Contains("/DR-")))
            {
                item.Remove();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"<<< Parse : ERROR 1 : {ex.Message} >>>");
            return listHeadlinesHome;
        }

        // Remove div elements containing ads
        try
        {
            // Any div under the body whose id contains "-ad-", for example "top-ad-1", is removed
            // together with everything inside it.
            foreach (var item in document.Body.DescendentsAndSelf<IHtmlDivElement>().Where(m => m.HasAttribute("id") && m.GetAttribute("id").Contains("-ad-")))
            {
                item.Remove();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"<<< Parse : ERROR 1 : {ex.Message} >>>");
            return listHeadlinesHome;
        }

        // Remove duplicate <hr> tags
        try
        {
            // The document is passed by ref, so the helper can put a different document instance
            // in its place, and all later passes use whatever it leaves there.
            HTMLTools.RemoveDuplicateHRTags(ref document);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"<<< Parse : ERROR 8 : {ex.Message} >>>");
            return listHeadlinesHome;
        }

        try
        {
            // Each ImageSet call is awaited in turn, so Parse waits until every src has been
            // handled. ImageSet returns at once for a URL already cached; otherwise it downloads
            // the image, shrinks it if it is larger than 280 pixels, and logs any fetch error
            // itself rather than ending Parse.
            foreach (var element in document.QuerySelectorAll("img"))
            {
                if (element.HasAttribute("src"))
                {
                    if (!String.IsNullOrEmpty(element.GetAttribute("src")))
                    {
                        // When imageCache is null, prefetching is skipped and the rest of parsing
                        // runs unchanged.
                        if (imageCache != null)
                        {
                            await imageCache.ImageSet(element.GetAttribute("src"));
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"<<< Parse : ERROR 9 : {ex.Message} >>>");
            return listHeadlinesHome;
        }

        try
        {
            // Add a header element with the web version link
            IHtmlAnchorElement headerAnchor = document.CreateElement<IHtmlAnchorElement>();
            // This link is inserted before the body's first element and is met before any comment,
            // so the walk emits it as a DR_Headline in section 1.
            headerAnchor.TextContent = "web version";
            headerAnchor.Href = DRVariables.url_dr_home_noResponsive;

            // Insert the header element at the beginning of the document
            if (document.Body.ChildElementCount > 0)
            {
                // If the body has no element children, the link is not added.
                document.Body.InsertBefore(headerAnchor, document.Body.FirstElementChild);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"<<< Parse : ERROR 10 : {ex.Message} >>>");
            return listHeadlinesHome;
        }

        try
        {
            // section starts at 1 and rises by one at each comment the walk meets. It is passed by
            // ref, but CreateHeadlinesHome only reads it.
            int section = 1;
            int positionInSection = 0;
            // DescendentsAndSelf visits nodes in document order, a parent before its children, so
            // an anchor is handled before any image inside it. CreateHeadlinesHome returns null
            // for an image whose parent is an anchor, which keeps a linked image from being listed
            // twice.
            foreach (var el in document.Body.DescendentsAndSelf<INode>())
            {
                switch (el)
                {
                    case IElement tmpElement:
                        {
                            switch (tmpElement.NodeName)
                            {
                                // CreateHeadlinesHome has cases only for IMG, A and HR. For BR it
                                // returns null, so a BR adds nothing here.
                                case "IMG":
                                case "A":
                                case "BR":
                                case "HR":
                                    {
                                        var createHeadlinesHome = CreateHeadlinesHome(ref document, ref tmpElement, ref section, ref positionInSection);
                                        if (createHeadlinesHome != null)
                                        {
                                            listHeadlinesHome.Add(createHeadlinesHome);
                                        };
                                    }
                                    break;
                            }
                        }
                        break;
                    case IText tmpText:
                        {
                            // Only text sitting directly in BODY or TD is listed; text inside
                            // links, fonts and other elements is left to the element that holds
                            // it. The plug_doubleBreak marker, inserted before "VISITS TO
                            // NEWSDESK" ahead of parsing, is stripped from the listed text.
                            if (string.IsNullOrWhiteSpace(tmpText.NodeName) == false && tmpText.TextContent.Trim().Length > 0)
                            {
                                var parentElement = tmpText.ParentElement.NodeName;
                                if (parentElement.Equals("BODY") || parentElement.Equals("TD"))
                                {
                                    listHeadlinesHome.Add(new DR_PLAINTEXT() { text = tmpText.TextContent.Trim().Replace(DRVariables.plug_doubleBreak, ""), sectionNo = section });
                                }
                            };
                        }
                        break;
                    case IComment tmpComment:
                        {
                            // Post-increment means count keeps the old section number while
                            // section moves on. For example, the first comment gives count 1 and
                            // section 2, and its marker and all later items carry section 2.
                            var count = section++;
                            // At the eighth comment (count 8, section 9), links to the right,
                            // centre and left bottom columns and a rule are emitted ahead of that
                            // section's marker, all in section 9. Their hrefs are fixed names, not
                            // URLs.
                            if (count.Equals(8))
                            {
                                var columnRightLink = document.CreateElement<IHtmlAnchorElement>();
                                columnRightLink.TextContent = DRVariables.header_column_right;
                                listHeadlinesHome.Add(
                                    new DR_Headline()
                                    {
                                        textFormatted = HTMLTools.IElementToFormattedString(columnRightLink, false),
                                        href = "columnBottomRight",
                                        sectionNo = section
                                    });

                                var columnCenterLink = document.CreateElement<IHtmlAnchorElement>();
                                columnCenterLink.TextContent = DRVariables.header_column_center;
                                listHeadlinesHome.Add(
                                    new DR_Headline()
                                    {
                                        textFormatted = HTMLTools.IElementToFormattedString(columnCenterLink, false),
                                        href = "columnBottomCenter",
                                        sectionNo = section
                                    });

                                var columnLeftLink = document.CreateElement<IHtmlAnchorElement>();
                                columnLeftLink.TextContent = DRVariables.header_column_left;
                                listHeadlinesHome.Add(
                                    new DR_Headline()
                                    {
                                        textFormatted = HTMLTools.IElementToFormattedString(columnLeftLink, false),
                                        href = "columnBottomLeft",
                                        sectionNo = section
                                    });

                                listHeadlinesHome.Add(new DR_HR() { sectionNo = section });
                            }

                            // Example: a comment "TOPOFCOLUMN2" met as the fourth comment yields
                            // the text "4 TOPOFCOLUMN2", pos 4 and sectionNo 5.
                            listHeadlinesHome.Add(new DR_SECTION() { text = $"{count} {tmpComment.TextContent}", pos = count, sectionNo = section });
                        }
                        break;
                }
            }

            // Create web version links
            var webVersionLink = document.CreateElement<IHtmlAnchorElement>();
            // After the walk, three closing items are appended in the last section reached: a "Web
            // Version" link, a rule and a double break.
            webVersionLink.TextContent = "Web Version";
            listHeadlinesHome.Add(
                new DR_Headline()
                {
                    textFormatted = HTMLTools.IElementToFormattedString(webVersionLink, false),
                    href = DRVariables.url_dr_home_noResponsive,
                    sectionNo = section
                });

            listHeadlinesHome.Add(new DR_HR() { sectionNo = section });
            listHeadlinesHome.Add(new DR_doubleBreak() { bDoubleBreak = true, sectionNo = section });
        }
        catch (Exception ex)
        {
            // Unlike the earlier passes, this catch falls through to the return, so the items
            // built before the failure are kept.
            Console.WriteLine($"<<< ERROR: DRParseRaw.Parse {ex.Message}  >>>");
        }
        return listHeadlinesHome;
    }

    /// <summary>
    /// Maps one element to a model item, chosen by its tag and the current section number. It
    /// returns null for tags without a case and for elements that fit no branch, and it does not
    /// change any of its ref arguments.
    /// </summary>
    private IHeadlinesHome CreateHeadlinesHome(ref IDocument doc, ref IElement el, ref int sectionPos, ref int indexPosition)
    {
        IHeadlinesHome result = null;
        switch (el.NodeName)
        {
            case "IMG":
                {
                    // An image inside a link is represented by the link's own item, so it yields
                    // null here; an image without a src also yields null.
                    if (el.ParentElement.NodeName.Equals("A").Equals(false))
                    {
                        // If parent element is not an "A" and the element has a "src" attribute
                        if (el.HasAttribute("src"))
                        {
                            // List images within the main center column (section 3)
                            if (sectionPos.Equals(3))
                            {
                                // Section 3 is the section opened by the second surviving comment.
                                // Images there become DR_IMG_Main, and images in all other
                                // sections become DR_IMG.
                                result = new DR_IMG_Main()
                                {
                                    src = el.GetAttribute("src"),
                                    sectionNo = sectionPos
                                };
                            }
                            else
                            {
                                result = new DR_IMG()
                                {
                                    src = el.GetAttribute("src"),
                                    sectionNo = sectionPos
                                };
                            }
                        }
                    }
                }
                break;
            case "A":
                {
                    bool hasIMG = false;
                    string srcValue = string.Empty;

                    // If the "A" element has child elements, check if any of them are "IMG" elements
                    if (el.ChildElementCount > 0)
                    {
                        // When several child images with a src exist, the last one's src is kept.
                        foreach (var childEl in el.Children)
                        {
                            // Only direct child elements are checked, so an image nested deeper
                            // inside the link leaves hasIMG false, and the link is treated as a
                            // text link.
                            if (childEl.NodeName.Equals("IMG") && childEl.HasAttribute("src"))
                            {
                                hasIMG = true;
                                srcValue = childEl.GetAttribute("src");
                            }
                        }
                    }

                    if (hasIMG)
                    {
                        if (srcValue.Contains("/i/logo")) // Logo images begin with the HTML element <img width="485" height="110" border="0" src="/i/logo....
                        {
                            result = new DR_IMG_Logo()
                            {
                                href = el.HasAttribute("href") ? el.GetAttribute("href") : string.Empty,
                                src = srcValue,
                                sectionNo = sectionPos
                            };
                        }
                        else // Remaining images will be listed properly
                        {
                            result = new DR_IMG_LINKED()
                            {
                                href = el.HasAttribute("href") ? el.GetAttribute("href") : string.Empty,
                                src = srcValue,
                                sectionNo = sectionPos
                            };
                        }
                    }
                    else
                    {
                        // Text links in section 3 become main headlines formatted with the true
                        // flag. In section 2, a link whose href contains url_dr_home becomes a
                        // DR_WebVersion_Headline that carries the raw InnerHtml and the "topAd" ad
                        // id. Every other text link becomes a plain DR_Headline.
                        if (sectionPos == 3)
                        {
                            result = new DR_Headlines_Main()
                            {
                                textFormatted = HTMLTools.IElementToFormattedString(el, true),
                                href = el.HasAttribute("href") ? el.GetAttribute("href") : string.Empty,
                                sectionNo = sectionPos
                            };
                        }
                        else if (sectionPos == 2 && el.GetAttribute("href").Contains(DRVariables.url_dr_home))
                        {
                            result = new DR_WebVersion_Headline()
                            {
                                text = el.InnerHtml,
                                href = el.HasAttribute("href") ? el.GetAttribute("href") : string.Empty,
                                adID = AdUnits.GetAdID("topAd"),
                                sectionNo = sectionPos
                            };
                        }
                        else
                        {
                            result = new DR_Headline()
                            {
                                textFormatted = HTMLTools.IElementToFormattedString(el, false),
                                href = el.HasAttribute("href") ? el.GetAttribute("href") : string.Empty,
                                sectionNo = sectionPos
                            };
                        }
                    }
                }
                break;
            case "HR":
                {
                    result = new DR_HR() { bHR = true, indexPosition = indexPosition, sectionNo = sectionPos };
                }
                break;
        }
        return result;
    }
}
