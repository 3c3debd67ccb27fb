using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalviLin.Helpers
{
    /// <summary>
    /// Converts scraped headline markup into MAUI rich text; all members are static.
    /// </summary>
    public class HTMLTools
    {
        public HTMLTools()
        {

        }
        /// <summary>
        /// Null returns false; a string only counts as absolute when it parses with both a
        /// non-empty scheme and a non-empty host.
        /// </summary>
        public static bool IsAbsoluteUrl(string url)
        {
            if (url == null)
                return false;

            return Uri.TryCreate(url, UriKind.Absolute, out Uri result) && result.IsAbsoluteUri
                   && !string.IsNullOrEmpty(result.Scheme) && !string.IsNullOrEmpty(result.Host);
        }
        // Removes an hr element when only line breaks separate it from the next hr.
        public static void RemoveDuplicateHRTags(ref IDocument document)
        {
            // Works on a snapshot list so entries can be dropped as their elements are removed.
            var hrElements = document.QuerySelectorAll("hr").ToList();

            for (int i = 0; i < hrElements.Count - 1; i++)
            {
                var current = hrElements[i];
                var next = hrElements[i + 1];
                bool onlyLineBreaksBetween = true;

                // Only element siblings are inspected, so a br is the only element that may sit
                // between two hr elements for one to go.
                for (var sibling = current.NextElementSibling; sibling != null && sibling != next; sibling = sibling.NextElementSibling)
                {
                    if (IsVisibleElement(sibling))
                    {
                        onlyLineBreaksBetween = false;
                        break;
                    }
                }

                // The earlier hr is removed and i steps back so the later hr is compared with its
                // own successor; in a run of three hr elements split only by br, the last one
                // remains. An hr in another container is never reached by the sibling walk, so the
                // earlier hr then stays.
                if (onlyLineBreaksBetween && current.ParentElement == next.ParentElement)
                {
                    current.Remove();
                    hrElements.RemoveAt(i);
                    i--;
                }
            }
        }

        private static bool IsVisibleElement(IElement element)
        {
            return element.NodeName != "BR";
        }

        /// <summary>
        /// Only anchors produce spans; other elements are just walked. lineBreaksCount is shared by
        /// reference across the whole walk, so the two-break limit holds for the entire element,
        /// not per link.
        /// </summary>
        public static void AddSpansFromElementReverse(IElement element, FormattedString formattedString, ref int lineBreaksCount, bool isMainHeadline = false)
        {
            if (element == null)
                return;

            if (element is IHtmlAnchorElement link)
            {
                ProcessChildNode(link, formattedString, ref lineBreaksCount, isMainHeadline, null, false);
            }

            // Recursively call the method for all child elements in reverse order.
            var childElements = element.Children.ToList();
            // Children are visited last to first, so a later link in the markup lands earlier in
            // the output.
            for (int i = childElements.Count - 1; i >= 0; i--)
            {
                AddSpansFromElementReverse(childElements[i], formattedString, ref lineBreaksCount, isMainHeadline);
            }
        }

        private static void ProcessChildNode(INode node, FormattedString formattedString, ref int lineBreaksCount, bool isMainHeadline, string currentColor = null, bool isItalic = false)
        {
            // Once two breaks exist, further br elements add nothing.
            int lineBreaksCountMax = 2; // if there already exist two linebreaks, do not add a 3rd anymore.
            if (node == null)
                return;

            // For <font color="red">...</font> node
            // .Name = "font"

            // Check if the node is a 'font' element
            if (node.NodeName.Equals("font", StringComparison.OrdinalIgnoreCase))
            {
                // Directly apply the color from the 'font' element to its children
                IElement fontElement = node as IElement;
                // A font without a color attribute yields null, so its text falls back to black
                // instead of keeping an outer font's colour.
                currentColor = fontElement?.GetAttribute("color");

                foreach (var childNode in fontElement.ChildNodes)
                {
                    ProcessChildNode(childNode, formattedString, ref lineBreaksCount, isMainHeadline, currentColor, isItalic);
                }
            }
            else if (node.NodeName.Equals("i", StringComparison.OrdinalIgnoreCase))
            {
                // Italic passes down to every descendant and cannot be switched off further in.
                isItalic = true;
                foreach (var childNode in (node as IElement).ChildNodes)
                {
                    ProcessChildNode(childNode, formattedString, ref lineBreaksCount, isMainHeadline, currentColor, isItalic);
                }
            }
            else if (node is IHtmlBreakRowElement)
            {
                // HTML <br> element to new in FormattedString if max not reached yet.
                if (lineBreaksCount < lineBreaksCountMax)
                {
                    formattedString.Spans.Add(new Span
                    {
                        Text = Environment.NewLine
                    });
                    // Only added breaks count; skipped br elements leave the counter unchanged.
                    lineBreaksCount++;
                }
            }
            else if (node is IText textNode)
            {
                // Creates FormattedString from AngleSharp INodes.
                formattedString.Spans.Add(new Span
                {
                    Text = textNode.Text,
                    Style = GetStyle(isMainHeadline, isItalic),
                    TextColor = !string.IsNullOrEmpty(currentColor) ? Converters.FromKnownName(currentColor) : Colors.Black
                });
            }
            else
            {
                // This is a fallback for elements that we haven't specifically handled but may contain valid child nodes.
                foreach (var childNode in node.ChildNodes)
                {
                    // Unknown elements such as b or span add no styling but keep the colour and
                    // italic state of their ancestors.
                    ProcessChildNode(childNode, formattedString, ref lineBreaksCount, isMainHeadline, currentColor, isItalic);
                }
            }
             
        }

       
        /// <summary>
        /// Starts a fresh break counter, so each headline may hold up to two line breaks.
        /// </summary>
        public static FormattedString IElementToFormattedString(IElement el, bool isMainHeadline)
        {
            FormattedString formattedString = new FormattedString();
            int lineBreaksCount = 0;
            AddSpansFromElementReverse(el, formattedString, ref lineBreaksCount, isMainHeadline);
            return formattedString;
        }

        private static int CountLineBreaksInFormattedString(FormattedString formattedString)
        {
            return String.Concat(formattedString.Spans.Select(x => x.Text)).Split(new[] { Environment.NewLine }, StringSplitOptions.None).Length - 1;
        }

        private static Style GetStyle(bool isMainHeadline, bool bItalic)
        {
            Style style;

            if (isMainHeadline && bItalic)
                style = (Style)Microsoft.Maui.Controls.Application.Current.Resources[DRVariables.dr_style_headline_main_italic];
            else if (isMainHeadline)
                style = (Style)Microsoft.Maui.Controls.Application.Current.Resources[DRVariables.dr_style_headline_main];
            else if (bItalic)
                style = (Style)Microsoft.Maui.Controls.Application.Current.Resources[DRVariables.dr_style_headline_normal_italic];
            else
                style = (Style)Microsoft.Maui.Controls.Application.Current.Resources[DRVariables.dr_style_headline_normal];
               
            return style;
        }

        /// <summary>
        /// Looks at direct children only; a br nested deeper returns false.
        /// </summary>
        public static bool ContainsBreakRowElement(IElement element)
        {
            return element.Children.OfType<IHtmlBreakRowElement>().Any();
        }

    } // end-class
} // end-namespace
