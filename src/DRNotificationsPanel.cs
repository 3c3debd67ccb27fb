/*
 * Builds the notifications panel's content as a flat list of cells for a list view. It downloads
 * an urgent-headline feed and an ad feed as JSON objects whose "DATA" arrays hold positional rows.
 * GetRecents stages every cell in recentListTemp: a "Network Error" row on any failure, or else an
 * ad, the headlines, notification toggles, info rows and a footer spacer. It then appends the
 * staged cells to recentDisplayList and empties recentListTemp, so the static lists must exist
 * before it runs. DRScrollToTopNotifications later scrolls notificationsView back to the first of
 * those cells.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DalviLin
{
    public static class DRNotificationsPanel
    {
        /// <summary>
        /// Holds the anchors parsed by the last GetRecents call. GetRecents clears it as its first
        /// step, so it must be assigned before that call. It stays empty when the download or parse
        /// fails.
        /// </summary>
        public static List<Anchor> recentHeadlinesList;
        /// <summary>
        /// Staging buffer that GetRecents fills with cells in display order, then copies into
        /// recentDisplayList and clears. Each call assumes it starts out empty.
        /// </summary>
        public static List<object> recentListTemp;
        /// <summary>
        /// No initializer or static constructor sets these three readonly fields, so they keep
        /// their defaults. Headline labels therefore get a zero margin, a null font family (the
        /// platform default) and TextAlignment.Start.
        /// </summary>
        public readonly static Thickness thisMargin;
        public readonly static string thisFontFamily;
        public readonly static TextAlignment thisHorizontalAlignment;
        /// <summary>
        /// List view that DRScrollToTopNotifications scrolls. It must be assigned before that
        /// method runs.
        /// </summary>
        public static ListView notificationsView;
        /// <summary>
        /// Cells are only ever appended here. Items from an earlier call stay in place and the new
        /// cells follow them. The first item is the target when scrolling to the top.
        /// </summary>
        public static RangeObservableCollection<object> recentDisplayList { get; set; }

        /// <summary>
        /// Returns true only when s parses as a JSON object, and false for null or text that raises
        /// a JsonReaderException. Any other exception from JObject.Parse is not caught here and
        /// passes to the caller.
        /// </summary>
        public static bool ValidateJSON(string s)
        {
            if (s == null)
            {
                return false;
            }
            try
            {
                // The parsed result is discarded. Callers parse the string again when they need
                // the object.
                JObject.Parse(s);
                return true;
            }
            catch (JsonReaderException ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }
        /// <summary>
        /// Downloads the ad feed and returns a single image cell. On success it shows the first ad
        /// at the size the feed gives. On any failure, or when no rows come back, it returns a
        /// transparent 300 by 10 placeholder, so the caller always receives a cell.
        /// </summary>
        public static MainPage.CellImage GetUrgentAd()
        {
            string resultString = null;
            // The flag is only ever set to true, so one failure is enough to force the
            // placeholder, whichever later steps also fail.
            bool bShowErrorMsg = false;
            try
            {
                // The download blocks the calling thread until the response arrives or an
                // exception is thrown.
                using (var webClient = new WebClient())
                {
                    resultString = webClient.DownloadString("https://www.headlinearchives.example/dsp/DRAPP/services/urgentAd.cfm");
                }
            }
            catch (Exception Ex)
            {
                Console.WriteLine(string.Format("webClient.DownloadString error: {0} : {1}", Ex.Message, Ex.InnerException));
                bShowErrorMsg = true;
            }
            if (resultString == null)
            {
                bShowErrorMsg = true;
            }
            // Runs even after a failed download. A null string simply yields false here.
            if (ValidateJSON(resultString).Equals(false))  /// returns true or false
            {
                bShowErrorMsg = true;
            }
            JObject thisJSONObject = null;
            try
            {
                // Parsing is attempted even when the flag is already set. A null or malformed
                // string throws here and the catch sets the flag, which leaves thisJSONObject
                // null.
                thisJSONObject = JObject.Parse(resultString);
            }
            catch (Exception Ex)
            {
                Console.WriteLine(string.Format("GetRecents Parse error: {0} : {1}", Ex.Message, Ex.InnerException));
                bShowErrorMsg = true;
            }
            var ads = new List<Anchor>();
            // This guard keeps the code from reading a null thisJSONObject. A null object is only
            // possible when the flag is already set.
            if (bShowErrorMsg.Equals(false))
            {
                try
                {
                    // Each "DATA" row is an array read by position: element 0 is the image URL, 1
                    // the title, 4 the width and 5 the height. Elements 2 and 3 are not read. A
                    // missing "DATA" token, a short row or a non-numeric size throws and is caught
                    // below.
                    ads = thisJSONObject.SelectToken("DATA").Select(p => new Anchor
                    {
                        Label = (string)p[1],                 //title
                        Href = (string)p[0],                  //url
                        MinutesAgo = 0,
                        bHighlighted = false,
                        bSiren = false,
                        bBanner = false,
                        width = (int)p[4],
                        height = (int)p[5]
                    }).ToList();
                }
                catch (Exception Ex)
                {
                    Console.WriteLine(string.Format("ads SelectToken error: {0} : {1}", Ex.Message, Ex.InnerException));
                    bShowErrorMsg = true;
                }
            }
            // Only ads[0] is shown, even if the feed returns several rows. The title travels in
            // StyleId, because an Image has no text property of its own.
            if (bShowErrorMsg.Equals(false) && ads.Count > 0)
            {
                return new MainPage.CellImage
                {
                    Content = new Image
                    {
                        Source = ads[0].Href, // Image
                        StyleId = ads[0].Label, // Title
                        Aspect = Aspect.AspectFit,
                        Margin = new Thickness(MainPage.CellHoriztonalMargins, 1, MainPage.CellHoriztonalMargins, 0),
                        Opacity = 1,
                        WidthRequest = ads[0].width,
                        HeightRequest = ads[0].height
                    }
                };
            }
            // The fallback uses a platform-specific gray-pixel resource at zero opacity, so it
            // takes up 10 units of height without being visible.
            return new MainPage.CellImage
            {
                Content = new Image
                {
                    Source = (Device.RuntimePlatform == "Android" ? "@drawable/GrayPixel.png" : "Gray-Pixel"),
                    Aspect = Aspect.AspectFit,
                    Margin = new Thickness(MainPage.CellHoriztonalMargins, 1, MainPage.CellHoriztonalMargins, 0),
                    Opacity = 0,
                    HeightRequest = 10,
                    WidthRequest = 300
                }
            };
        }

        /// <summary>
        /// Everything, including two blocking downloads, runs on the calling thread before
        /// Task.CompletedTask is returned. Only the notification counter call is handed to the
        /// thread pool. The caller sees the panel content already appended once the method returns.
        /// </summary>
        public static Task GetRecents()
        {
            // Cleared first so the list only ever holds this call's anchors. If anything below
            // fails, it stays empty.
            recentHeadlinesList.Clear();

            bool bShowErrorMsg = false;
            string resultString = null;

            try
            {
                using (var webClient = new WebClient())
                {
                    resultString = webClient.DownloadString("https://www.headlinearchives.example/dsp/DRAPP/services/urgent.cfm");
                }
            }
            catch (Exception Ex)
            {
                Console.WriteLine(string.Format("webClient.DownloadString error: {0} : {1}", Ex.Message, Ex.InnerException));
                bShowErrorMsg = true;
            }
            if (resultString == null)
            {
                bShowErrorMsg = true;
            }
            // Any failure of the download, the null check or this validation routes the method to
            // the error row instead of the headlines.
            if (ValidateJSON(resultString).Equals(false))  /// returns true or false
            {
                bShowErrorMsg = true;
            }

            IList<Anchor> all_anchors = null;
            JObject thisJSONObject = null;
            try
            {
                // As in GetUrgentAd, a null or invalid string throws here and the exception is
                // caught below, which leaves thisJSONObject null.
                thisJSONObject = JObject.Parse(resultString);
            }
            catch (Exception Ex)
            {
                Console.WriteLine(string.Format("GetRecents Parse error: {0} : {1}", Ex.Message, Ex.InnerException));
                bShowErrorMsg = true;
            }

            if (bShowErrorMsg.Equals(false))
            {
                try
                {
                    // Rows here put the title at 0 and the URL at 1, the reverse of the ad feed.
                    // Element 2 is the age in minutes and elements 3 to 5 are the highlighted,
                    // siren and banner flags. A non-integer age in any single row throws from
                    // int.Parse and discards the whole list. Each flag is taken from
                    // TryParseBool's return value, not from its out variable.
                    all_anchors = thisJSONObject.SelectToken("DATA")
                        .Select(p => new Anchor
                        {
                            Label = (string)p[0],                                           // title
                            Href = (string)p[1],                                            // url
                            MinutesAgo = int.Parse(Convert.ToString((string)p[2])),
                            bHighlighted = DRUtilities.TryParseBool(Convert.ToString((string)p[3]), out bool outHighlighted),
                            bSiren = DRUtilities.TryParseBool(Convert.ToString((string)p[4]), out bool outSiren),
                            bBanner = DRUtilities.TryParseBool(Convert.ToString((string)p[5]), out bool outBanner)
                        }
                        ).ToList();
                }
                catch (Exception Ex)
                {
                    Console.WriteLine(string.Format("GetRecents SelectToken error: {0} : {1}", Ex.Message, Ex.InnerException));
                    bShowErrorMsg = true;
                }
            }
            // Anchors are copied one by one into recentHeadlinesList. An empty or null list is
            // treated like a download failure, so the panel shows the error row instead of an
            // empty headline section.
            if (bShowErrorMsg.Equals(false))
            {
                if (all_anchors != null)
                {
                    if (all_anchors.Count > 0)
                    {
                        foreach (var p in all_anchors)
                        {
                            recentHeadlinesList.Add(p);
                        }
                    }
                    else
                    {
                        Console.WriteLine("GetRecents : anchorsList count < 0");
                        bShowErrorMsg = true;
                    }
                }
                else
                {
                    Console.WriteLine("GetRecents : anchorsList is null");
                    bShowErrorMsg = true;
                }
            }
            else
            {
                Console.WriteLine("GetRecents : bShowErrorMsg is false");
            }

            // The error path stages only an invisible 1-unit spacer and the error label. The ad,
            // the headlines, the settings toggles and the info rows are all left out.
            if (bShowErrorMsg)
            {
                recentListTemp.Add(new MainPage.CellImage
                {
                    Content = new Image
                    {
                        Source = (Device.RuntimePlatform == "Android" ? "@drawable/GrayPixel.png" : "Gray-Pixel"),
                        Aspect = Aspect.AspectFit,
                        Margin = new Thickness(MainPage.CellHoriztonalMargins, 1, MainPage.CellHoriztonalMargins, 0),
                        Opacity = 0,
                        HeightRequest = 1
                    }
                });
                Label errorLabel = new Label
                {
                    Text = "Network Error. Try Later.",
                    Margin = new Thickness(0, 8, 0, 8),
                    FontFamily = MainPage.CellFontMainHeadline,
                    FontSize = MainPage.fontSizeHeadline,
                    HeightRequest = 40,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold,
                    TextDecorations = TextDecorations.None,
                    TextColor = Color.Black,
                    BackgroundColor = Color.LightGray,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // Height is copied from a label that has not been laid out yet, so the cell gets
                // its pre-layout value rather than a measured height. The same holds for every
                // cell below that copies Height from its content.
                recentListTemp.Add(new MainPage.CellHeadline
                {
                    Content = errorLabel,
                    Height = errorLabel.Height
                });
            }
            else
            {
                // This spacer matches the one on the error path, so both branches start with the
                // same invisible 1-unit row.
                recentListTemp.Add(new MainPage.CellImage
                {
                    Content = new Image
                    {
                        Source = (Device.RuntimePlatform == "Android" ? "@drawable/GrayPixel.png" : "Gray-Pixel"),
                        Aspect = Aspect.AspectFit,
                        Margin = new Thickness(MainPage.CellHoriztonalMargins, 1, MainPage.CellHoriztonalMargins, 0),
                        Opacity = 0,
                        HeightRequest = 1
                    }
                });
                // A second blocking download. If it fails, GetUrgentAd returns its transparent
                // placeholder, so an ad failure never turns the panel into the error view.
                recentListTemp.Add(GetUrgentAd());
                Label urgentLabel = new Label
                {
                    Text = "Urgent Headlines",
                    Margin = new Thickness(0, 8, 0, 8),
                    FontFamily = MainPage.CellFontMainHeadline,
                    FontSize = MainPage.fontSizeHeadline,
                    HeightRequest = 40,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold,
                    TextDecorations = TextDecorations.None,
                    TextColor = Color.Black,
                    BackgroundColor = Color.LightGray,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // Section header for the headline rows that follow. It shares its styling with the
                // error label and the Settings header.
                recentListTemp.Add(new MainPage.CellHeadline
                {
                    Content = urgentLabel,
                    Height = urgentLabel.Height
                });
                // all_anchors urgent list
                int lastMinutesAgo = 0;
                // headerIndex and itemCount are counted in the loop below, but nothing after the
                // loop reads them.
                int headerIndex = 1;
                int itemCount = 0;

                foreach (var anchor in recentHeadlinesList)
                {
                    // A MinutesAgo of -100 acts as a latch. Once an anchor carries it,
                    // lastMinutesAgo stays -100 and headerIndex grows for that anchor and for
                    // every later one. For ages 5, -100, 3, lastMinutesAgo goes 5, -100, -100 and
                    // headerIndex goes 1, 2, 3.
                    if (lastMinutesAgo != -100) lastMinutesAgo = anchor.MinutesAgo;
                    if (lastMinutesAgo == -100)
                    {
                        headerIndex++;
                    }
                    itemCount++;

                    // begin build line items content
                    FormattedString extendTitleString = new FormattedString();
                    // The first span holds the cleaned title in bold and underlined. The optional
                    // age line is added as a second span of the same FormattedString, so both
                    // appear in one label.
                    extendTitleString.Spans.Add(new Span
                    {
                        Text = DRUtilities.CleanDisplayText(anchor.Label),
                        FontFamily = thisFontFamily,
                        FontSize = MainPage.fontSizeHeadline,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.Black,
                        TextDecorations = TextDecorations.Underline
                    });
                    // append minutes ago
                    if (anchor.MinutesAgo > -1)
                    {
                        // Only ages of zero or more get an age line. A negative age, including the
                        // -100 latch value, leaves just the title.
                        string MinutesAgoTime = "";
                        TimeSpan t = TimeSpan.FromMinutes(anchor.MinutesAgo);
                        // Ages over 60 minutes show as hours and minutes (135 gives "2h 15m", 1500
                        // "25h 0m"); exactly 60 still shows "60m".
                        if (anchor.MinutesAgo > 60)
                        {
                            MinutesAgoTime = string.Format("{0}h {1}m", (int)t.TotalHours, t.Minutes);
                        }
                        else
                        {
                            MinutesAgoTime = string.Format("{0}m", anchor.MinutesAgo);
                        }
                        // Flags are listed in a fixed order: Highlighted, Siren, Banner. For an
                        // age of 12 with the highlighted and siren flags set, the line reads "12m
                        // ago. Highlighted, Siren". With no flags set it ends after "ago. ".
                        List<string> highlightingMinutesDetails = new List<string>();
                        if (anchor.bHighlighted) highlightingMinutesDetails.Add("Highlighted");
                        if (anchor.bSiren) highlightingMinutesDetails.Add("Siren");
                        if (anchor.bBanner) highlightingMinutesDetails.Add("Banner");
                        // The leading newline puts the age on its own line under the title, in
                        // smaller gray text without underline.
                        Span minutesSpan = new Span
                        {
                            Text = $"{System.Environment.NewLine}{MinutesAgoTime} ago. {string.Join(", ", highlightingMinutesDetails)}",    // line break
                            FontFamily = MainPage.CellFontMainHeadline,
                            FontSize = 12,
                            FontAttributes = FontAttributes.None,
                            TextColor = Color.DimGray,
                            TextDecorations = TextDecorations.None
                        };
                        // The line height is adjusted only on platforms other than Android.
                        // Android keeps the default spacing.
                        if (Device.RuntimePlatform != "Android")
                        {
                            minutesSpan.LineHeight = 1.16;
                        }
                        extendTitleString.Spans.Add(minutesSpan);
                    }
                    // Margin, font family and horizontal alignment come from the three static
                    // readonly fields, so they keep those fields' default values.
                    var headlineLabel = new Label
                    {
                        FormattedText = extendTitleString,
                        Margin = thisMargin,
                        FontFamily = thisFontFamily,
                        FontSize = MainPage.fontSizeHeadline,
                        HorizontalTextAlignment = thisHorizontalAlignment,
                        FontAttributes = FontAttributes.Bold,
                        TextDecorations = TextDecorations.Underline,
                        TextColor = Color.Black,
                        VerticalOptions = LayoutOptions.Start
                    };

                    // Each anchor adds two cells: the headline label, then a divider.
                    recentListTemp.Add(new MainPage.CellHeadline
                    {
                        Content = headlineLabel,
                        Height = headlineLabel.Height
                    });

                    // The divider is a visible 1-unit gray rule with 8 units above and below.
                    // Unlike the spacers, it leaves Opacity at its default.
                    recentListTemp.Add(new MainPage.CellImage
                    {
                        Content = new Image
                        {
                            Source = (Device.RuntimePlatform == "Android" ? "@drawable/GrayPixel.png" : "Gray-Pixel"),
                            Aspect = Aspect.AspectFit,
                            Margin = new Thickness(MainPage.CellHoriztonalMargins, 8, MainPage.CellHoriztonalMargins, 8),
                            HeightRequest = 1
                        }
                    });
                }

                // Settings ########
                Label settingsLabel = new Label
                {
                    Text = "Settings",
                    Margin = new Thickness(0, 8, 0, 8),
                    FontFamily = MainPage.CellFontMainHeadline,
                    FontSize = MainPage.fontSizeHeadline,
                    HeightRequest = 40,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold,
                    TextDecorations = TextDecorations.None,
                    TextColor = Color.Black,
                    BackgroundColor = Color.LightGray,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // The Settings section starts here and only appears on the success path.
                recentListTemp.Add(new MainPage.CellHeadline
                {
                    Content = settingsLabel,
                    Height = settingsLabel.Height
                });
                // The endpoint value comes from DRNotificationsActions. Null or empty counts as
                // missing, and that single result drives both the hint text and whether the three
                // switches below can be used.
                bool GetEndPointArnEmpty = string.IsNullOrEmpty(DRNotificationsActions.GetEndPointArn());
                string FallbackString = "";
                // When the endpoint is missing, the hint is appended to "Notifications" in the
                // same label. Otherwise the label reads "Notifications " with a trailing space.
                if (GetEndPointArnEmpty)
                {
                    FallbackString = "If you can't get these notification toggles to stay on, try: delete app, reboot, re-install, tap Allow.";
                }
                Label labelNotificationId = new Label
                {
                    Text = $"Notifications {FallbackString}",
                    Margin = new Thickness(MainPage.CellHoriztonalMargins, 6, MainPage.CellHoriztonalMargins, 6),
                    FontFamily = MainPage.CellFontMainHeadline,
                    FontSize = 18,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                recentListTemp.Add(new MainPage.CellHeadline
                {
                    Content = labelNotificationId,
                    Height = labelNotificationId.Height
                });
                // line 1
                Grid onOffSirensRowGrid = new Grid
                {
                    BackgroundColor = Color.Transparent,
                    Margin = new Thickness(MainPage.CellHoriztonalMargins, 16, MainPage.CellHoriztonalMargins, 16),
                    Padding = new Thickness(0, 0, 0, 0),
                    RowSpacing = 0,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // Each toggle row is a one-row grid: a 60-unit column holds the switch and an
                // auto-width column holds its caption. The bannerSwitch and highlightSwitch rows
                // repeat this layout.
                onOffSirensRowGrid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = 60
                });
                onOffSirensRowGrid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = GridLength.Auto
                });
                // The initial state is read by the same key that is placed in StyleId. With no
                // endpoint the switch still shows the stored state but is disabled.
                Switch sirenSwitch = new Switch
                {
                    IsToggled = DRNotificationsActions.GetSwitchProperty("sirenSwitch"),
                    IsEnabled = (GetEndPointArnEmpty ? false : true),
                    StyleId = "sirenSwitch"
                };
                // All three switches share one handler, so StyleId is what tells them apart.
                // PropertyChanged fires for every property change, not only IsToggled.
                sirenSwitch.PropertyChanged += DRNotificationsActions.SwitchPropertyChanged;
                onOffSirensRowGrid.Children.Add(sirenSwitch, 0, 0);
                // label
                onOffSirensRowGrid.Children.Add(
                    new Label
                    {
                        Text = "Sirens",
                        FontFamily = MainPage.CellFontMainHeadline,
                        FontSize = 18,
                        TextColor = Color.Black
                    }, 1, 0
                );
                // Toggle rows use the CellSwitch cell type, unlike the headline and image cells.
                recentListTemp.Add(new MainPage.CellSwitch
                {
                    Content = onOffSirensRowGrid,
                    Height = onOffSirensRowGrid.Height
                });

                // line 2
                Grid onOffBannerRowGrid = new Grid
                {
                    BackgroundColor = Color.Transparent,
                    Margin = new Thickness(MainPage.CellHoriztonalMargins, 16, MainPage.CellHoriztonalMargins, 16),
                    Padding = new Thickness(0, 0, 0, 0),
                    RowSpacing = 0,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                onOffBannerRowGrid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = 60
                });
                onOffBannerRowGrid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = GridLength.Auto
                });
                // Same pattern as sirenSwitch, keyed by "bannerSwitch".
                Switch bannerSwitch = new Switch
                {
                    IsToggled = DRNotificationsActions.GetSwitchProperty("bannerSwitch"),
                    IsEnabled = (GetEndPointArnEmpty ? false : true),
                    StyleId = "bannerSwitch"
                };
                bannerSwitch.PropertyChanged += DRNotificationsActions.SwitchPropertyChanged;
                onOffBannerRowGrid.Children.Add(bannerSwitch, 0, 0);
                // label
                onOffBannerRowGrid.Children.Add(
                    new Label
                    {
                        Text = "Banner Headlines",
                        FontFamily = MainPage.CellFontMainHeadline,
                        FontSize = 18,
                        TextColor = Color.Black
                    }, 1, 0
                );
                recentListTemp.Add(new MainPage.CellSwitch
                {
                    Content = onOffBannerRowGrid,
                    Height = onOffBannerRowGrid.Height
                });

                // line 3
                Grid onOffHighlightRowGrid = new Grid
                {
                    BackgroundColor = Color.Transparent,
                    Margin = new Thickness(MainPage.CellHoriztonalMargins, 16, MainPage.CellHoriztonalMargins, 16),
                    Padding = new Thickness(0, 0, 0, 0),
                    RowSpacing = 0,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                onOffHighlightRowGrid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = 60
                });
                onOffHighlightRowGrid.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = GridLength.Auto
                });
                // Same pattern as sirenSwitch, keyed by "highlightSwitch".
                Switch highlightSwitch = new Switch
                {
                    IsToggled = DRNotificationsActions.GetSwitchProperty("highlightSwitch"),
                    IsEnabled = (GetEndPointArnEmpty ? false : true),
                    StyleId = "highlightSwitch"
                };
                highlightSwitch.PropertyChanged += DRNotificationsActions.SwitchPropertyChanged;
                onOffHighlightRowGrid.Children.Add(highlightSwitch, 0, 0);
                // label
                FormattedString highlightStringFStr = new FormattedString();
                // This caption is built from two spans: the name at size 18, then a smaller gray
                // example line after a newline.
                highlightStringFStr.Spans.Add(new Span
                {
                    Text = $"Highlighted Headlines{System.Environment.NewLine}",
                    FontAttributes = FontAttributes.None,
                    TextDecorations = TextDecorations.None,
                    FontFamily = MainPage.CellFontMainHeadline,
                    FontSize = 18,
                    TextColor = Color.Black
                });
                highlightStringFStr.Spans.Add(new Span
                {
                    Text = $"(e.g. colored red, etc.)",
                    FontAttributes = FontAttributes.None,
                    TextDecorations = TextDecorations.None,
                    TextColor = Color.DimGray,
                    FontFamily = MainPage.CellFontMainHeadline,
                    FontSize = 12,
                    LineHeight = 1.25
                });
                onOffHighlightRowGrid.Children.Add(
                    new Label
                    {
                        FormattedText = highlightStringFStr
                    }, 1, 0
                );
                recentListTemp.Add(new MainPage.CellSwitch
                {
                    Content = onOffHighlightRowGrid,
                    Height = onOffHighlightRowGrid.Height
                });

                // A visible 1-unit divider closes the settings block, using the same margins as
                // the headline dividers.
                recentListTemp.Add(new MainPage.CellImage
                {
                    Content = new Image
                    {
                        Source = (Device.RuntimePlatform == "Android" ? "@drawable/GrayPixel.png" : "Gray-Pixel"),
                        Aspect = Aspect.AspectFit,
                        Margin = new Thickness(MainPage.CellHoriztonalMargins, 8, MainPage.CellHoriztonalMargins, 8),
                        HeightRequest = 1
                    }
                });

                // end Settings ########

                //info lines begin
                string versionString = AppInfo.VersionString;
                // The text shows the running app's version as reported by Xamarin.Essentials,
                // prefixed with "v".
                Label appVersionLabel = new Label
                {
                    Text = $"App Build: v{versionString}",
                    Margin = new Thickness(MainPage.CellHoriztonalMargins, 6, MainPage.CellHoriztonalMargins, 6),
                    FontFamily = MainPage.CellFontMainHeadline,
                    FontSize = 18,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextDecorations = TextDecorations.None,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                recentListTemp.Add(new MainPage.CellHeadline
                {
                    Content = appVersionLabel,
                    Height = appVersionLabel.Height
                });

                // support
                FormattedString supportStringFStr = new FormattedString();
                // This row and the next two are underlined labels like the headlines. No tap
                // handlers are attached to them here.
                supportStringFStr.Spans.Add(new Span
                {
                    Text = $"App Support",
                    TextColor = Color.Black,
                    TextDecorations = TextDecorations.Underline,
                    FontFamily = MainPage.CellFontMainHeadline,
                    FontSize = 18
                });
                Label supportDisclaimerLabel = new Label
                {
                    FormattedText = supportStringFStr,
                    Margin = new Thickness(MainPage.CellHoriztonalMargins, 6, MainPage.CellHoriztonalMargins, 6),
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextDecorations = TextDecorations.Underline,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                recentListTemp.Add(new MainPage.CellHeadline
                {
                    Content = supportDisclaimerLabel,
                    Height = supportDisclaimerLabel.Height
                });

                // email label intro
                FormattedString sendTipsStringFStr = new FormattedString();
                // Single-span label, built the same way as the App Support row.
                sendTipsStringFStr.Spans.Add(new Span
                {
                    Text = $"SEND NEWS TIPS TO BRAMBLEWICK",
                    TextColor = Color.Black,
                    TextDecorations = TextDecorations.Underline,
                    FontFamily = MainPage.CellFontMainHeadline,
                    FontSize = 18
                });
                Label emailLabel = new Label
                {
                    FormattedText = sendTipsStringFStr,
                    Margin = new Thickness(MainPage.CellHoriztonalMargins, 6, MainPage.CellHoriztonalMargins, 6),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                recentListTemp.Add(new MainPage.CellHeadline
                {
                    Content = emailLabel,
                    Height = emailLabel.Height
                });
                // search archives
                FormattedString searchArchStringFStr = new FormattedString();
                // Single-span label, built the same way as the App Support row.
                searchArchStringFStr.Spans.Add(new Span
                {
                    Text = $"Search Archives",
                    TextColor = Color.Black,
                    TextDecorations = TextDecorations.Underline,
                    FontFamily = MainPage.CellFontMainHeadline,
                    FontSize = 18
                });
                Label searchArchLabel = new Label
                {
                    FormattedText = searchArchStringFStr,
                    Margin = new Thickness(MainPage.CellHoriztonalMargins, 6, MainPage.CellHoriztonalMargins, 6),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                recentListTemp.Add(new MainPage.CellHeadline
                {
                    Content = searchArchLabel,
                    Height = searchArchLabel.Height
                });

                //footer view space
                Label footerView = new Label
                {
                    Text = "",
                };
                // An empty label with a fixed Height of 150 leaves blank space at the bottom of
                // the list. It is the only cell given an explicit height.
                recentListTemp.Add(new MainPage.CellHeadline
                {
                    Content = footerView,
                    Height = 150
                });
            }
            // The staged cells go in as one range on both the success and error paths. The buffer
            // is then cleared, so the next call starts from empty.
            recentDisplayList.AddRange(recentListTemp);
            recentListTemp.Clear();

            // Hidden after the list is filled, whichever path was taken.
            DRActions.ActivityHide();

            // Started without being awaited. GetRecents returns without waiting for it, and its
            // exceptions do not reach the caller.
            Task.Run(async () => {
                await DRActions.EProofNotificationsCounter();
            });

            return Task.CompletedTask;
        }
        /// <summary>
        /// The scroll is queued to the main thread, so this method can be called from any thread.
        /// The target is the first item in recentDisplayList, which is null when the list is empty.
        /// </summary>
        public static void DRScrollToTopNotifications()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                notificationsView.ScrollTo(recentDisplayList.FirstOrDefault(), ScrollToPosition.Start, true);
            });
        }
    }
}
