/*
 * Builds the main page: on tablets a full-size web view, and on other devices a ListView of
 * headlines, images, separators and ad cells built from DRParsing.masterList. Either view sits in
 * one static RelativeLayout beneath an activity overlay and a floating menu. The constructor runs
 * one-time setup guarded by HasInitBeenInit, may subscribe to notifications, picks the layout,
 * places the children and, off tablets, hands DRActions.DRGetAndDisplay to
 * StartNewTaskContinuously with a three-minute interval. DRPopulateCellList turns parsed items
 * into cell models in cellListTemp, appends them to CellList in one AddRange, then hides the
 * activity indicator on the main thread. DynamicItemTemplate picks a view class per model type,
 * and that class binds its content and height from the model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Diagnostics;
using Xamarin.Essentials;
using static Xamarin.Forms.BindableObject;
using static DalviLin.Extensions;
using HtmlAgilityPack;

namespace DalviLin
{
    [DesignTimeVisible(false)]
    public partial class MainPage : ContentPage
	{
        #region Props
        /// <summary>
        /// Static, so it outlives any one MainPage instance; the constructor sets it at its end so
        /// the DRImageSizes, DRMenus and DRActions Init calls run only for the first page built.
        /// </summary>
        public static bool HasInitBeenInit = false;
        public static readonly string drHomeSource = "https://" + DRParsing.DRURL;
        /// <summary>
        /// Per-platform font sizes in Xamarin.Forms units: Android gets 16/24/13 and every other
        /// platform 17/26/15, for headline, main headline and small text in the cells below.
        /// </summary>
        public static readonly double fontSizeHeadline = DeviceInfo.Platform == DevicePlatform.Android ? 16 : 17;
        public static readonly double fontSizeMain = DeviceInfo.Platform == DevicePlatform.Android ? 24 : 26;
        public static readonly double fontSizeSmall = DeviceInfo.Platform == DevicePlatform.Android ? 13 : 15;
        /// <summary>
        /// Last width and height the layout was computed for; OnSizeAllocated compares the new
        /// allocation against these and relays out tablet children only when one of them changed.
        /// </summary>
        private static double _width;
        private static double _height;

        /// <summary>
        /// Collection the ListView shows; DRPopulateCellList fills it in one AddRange from
        /// cellListTemp.
        /// </summary>
        public static RangeObservableCollection<System.Object> CellList { get; set; }
        /// <summary>
        /// Staging list that DRPopulateCellList fills item by item and clears after copying into
        /// CellList, so CellList gets the whole batch in one call.
        /// </summary>
        public static List<System.Object> cellListTemp = new List<System.Object>();

        /// <summary>
        /// Full-screen web view that is made visible and laid out only when the device idiom is
        /// tablet.
        /// </summary>
        public static MyWebView webViewIPad = new MyWebView();
        private void webViewIPad_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // Logs the navigation result and the kind of navigation to the console.
            Console.WriteLine("WebNavigationResult: " + e.Result + " : " + e.NavigationEvent);
        }

        /// <summary>
        /// Left and right margin applied to nearly every cell view: 16 on Android, 20 elsewhere.
        /// </summary>
        public static readonly int CellHoriztonalMargins = DeviceInfo.Platform == DevicePlatform.Android ? 16 : 20;
        public static readonly string CellFontHeadline = DeviceInfo.Platform == DevicePlatform.Android ? "Roboto-Medium" : "Helvetica";
        public static readonly string CellFontMainHeadline = DeviceInfo.Platform == DevicePlatform.Android ? "Roboto-Bold" : "Helvetica-Bold";

        /// <summary>
        /// Half-transparent black overlay sized to the screen; it starts hidden and is stacked
        /// above the content views so it dims them when shown.
        /// </summary>
        public static Frame activityFrame = new Frame
        {
            HasShadow = false,
            BackgroundColor = Color.Black,
            Opacity = 0.5,
            HorizontalOptions = LayoutOptions.StartAndExpand,
            VerticalOptions = LayoutOptions.StartAndExpand,
            IsVisible = false
        };
        /// <summary>
        /// Spinner stacked just above activityFrame; InputTransparent lets touches pass through it
        /// to the overlay beneath.
        /// </summary>
        public static ActivityIndicator activity = new ActivityIndicator
        {
            Color = Color.White,
            InputTransparent = true,
            IsRunning = false,
            IsVisible = false
        };

        /// <summary>
        /// Root layout of the page; because RelativeLayout draws later children on top, the order
        /// of Children.Add calls in the constructor sets the stacking order.
        /// </summary>
        public static RelativeLayout masterLayout = new RelativeLayout
        {
            Padding = 0
        };

        /// <summary>
        /// RecyclerElement reuses cells while scrolling; DynamicItemTemplate rebuilds the cell view
        /// whenever the binding context changes, so a recycled cell can take a model of a different
        /// type.
        /// </summary>
        public static ListView headlineView = new ListView(ListViewCachingStrategy.RecyclerElement)
        {
            UpdateKeyPropertiesCache = false
        };

        /// <summary>
        /// Absolute position of the floating menu, computed in the constructor and again in
        /// OnSizeAllocated; the Y offset is a fraction of the screen height chosen per device type.
        /// </summary>
        public static double floatingMenuPositionX;
        public static double floatingMenuPositionY;
        public static double floatingMenuPositionYOffset;
        #endregion



        #region Public Methods
        /// <summary>
        /// Model for a list row that carries a ready-made Image; the row shows that view as is and
        /// sizes itself from it.
        /// </summary>
        public class CellImage
        {
            public Image Content { get; set; }
        }

        /// <summary>
        /// Model for a disk-cached remote image row; Height is not read by CellCachedImageFormat,
        /// which binds only Content.
        /// </summary>
        public class CellCachedImage
        {
            public FFImageLoading.Forms.CachedImage Content { get; set; }
            public double Height { get; set; }
        }

        /// <summary>
        /// Model for a text row; CellHeadlineFormat binds Height to the row's HeightRequest and
        /// Content to the row content.
        /// </summary>
        public class CellHeadline
        {
            public Label Content { get; set; }
            public double Height { get; set; }
        }

        public class CellSwitch
        {
            public Grid Content { get; set; }
            public double Height { get; set; }
        }

        /// <summary>
        /// Model for a spacer row, used for the 16-unit gap under the top ad.
        /// </summary>
        public class CellBox
        {
            public BoxView Content { get; set; }
        }

        /// <summary>
        /// Model for an ad row; every property is bound onto CellAdFormat, so adID, both heights,
        /// margin and padding reach the ad view through its bindable properties.
        /// </summary>
        public class CellAd
        {
            public AdMobView Content { get; set; }
            public string adID { get; set; }
            public double Height { get; set; }
            public double MyHeight { get; set; }
            public Thickness Margin { get; set; } = new Thickness(0, 0, 0, 0);
            public Thickness Padding { get; set; } = new Thickness(0, 0, 0, 0);
        }

        /// <summary>
        /// Row view for CellHeadline; the bindings take effect once DynamicItemTemplate sets its
        /// BindingContext to the model.
        /// </summary>
        public class CellHeadlineFormat : ContentView
        {
            public CellHeadlineFormat()
            {
                this.SetBinding(HeightRequestProperty, "Height");
                this.SetBinding(ContentProperty, "Content");
            }
        }

        public class CellSwitchFormat : ContentView
        {
            public CellSwitchFormat()
            {
                this.SetBinding(HeightRequestProperty, "Height");
                this.SetBinding(ContentProperty, "Content");
            }
        }

        public class CellImageFormat : ContentView
        {
            public CellImageFormat()
            {
                this.SetBinding(ContentProperty, "Content");
            }
        }

        public class CellCachedImageFormat : ContentView
        {
            public CellCachedImageFormat()
            {
                this.SetBinding(ContentProperty, "Content");
            }
        }

        public class CellBoxFormat : ContentView
        {
            public CellBoxFormat()
            {
                this.SetBinding(ContentProperty, "Content");
            }
        }

        /// <summary>
        /// Row view for CellAd; binds the model's height twice, once to the ad view's own MyHeight
        /// property and once to the layout HeightRequest, along with the unit id, spacing and
        /// content.
        /// </summary>
        public class CellAdFormat : AdMobView
        {
            public CellAdFormat()
            {
                this.SetBinding(MyHeightProperty, "MyHeight");
                this.SetBinding(MyAdIDProperty, "adID");
                this.SetBinding(HeightRequestProperty, "Height");
                this.SetBinding(MarginProperty, "Margin");
                this.SetBinding(PaddingProperty, "Padding");
                this.SetBinding(ContentProperty, "Content");
            }
        }

        /// <summary>
        /// Row template that chooses a view class by the runtime type of the bound model; the
        /// is-checks run in order and an unknown type gets a label with the error text so the row
        /// still renders.
        /// </summary>
        public class DynamicItemTemplate : ViewCell
        {
            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();

                if (this.BindingContext is CellHeadline)
                {
                    View = new CellHeadlineFormat();
                }
                else if (this.BindingContext is CellImage)
                {
                    View = new CellImageFormat();
                }
                else if (this.BindingContext is CellCachedImage)
                {
                    View = new CellCachedImageFormat();
                }
                else if (this.BindingContext is CellBox)
                {
                    View = new CellBoxFormat();
                }
                else if (this.BindingContext is CellAd)
                {
                    View = new CellAdFormat();
                }
                else
                {
                    View = new Label { Text = $"Error: View model does not have a view: {BindingContext}" };
                }

                // The view is assigned first, its HeightRequest is copied to the cell height, and
                // only then is the model set as the view's binding context.
                Height = View.HeightRequest;
                View.BindingContext = BindingContext;
            }
        }

        public MainPage()
		{
            InitializeComponent();

            // Notification registration is checked on every page creation, before the first-launch
            // subscription check below.
            DRNotificationsRegister.CheckEndPointARN();
            // Runs only while the "virginSwitch" key is absent from the app properties.
            if (Application.Current.Properties.ContainsKey("virginSwitch").Equals(false))
            {
                bool bSiren = DRNotificationsActions.GetSwitchProperty("sirenSwitch");
                bool bBanner = DRNotificationsActions.GetSwitchProperty("bannerSwitch");
                bool bHighlight = DRNotificationsActions.GetSwitchProperty("highlightSwitch");

                // Only when all three switches read false is the device subscribed to the "all"
                // topic; the call runs on a thread-pool task and the constructor does not wait for
                // it.
                if ((bSiren.Equals(false)) && (bBanner.Equals(false)) && (bHighlight.Equals(false)))
                {
                    Task.Run(async () => { await DRNotificationsRegister.Subscribe("all", ""); });
                }
            }

            // False only for the first MainPage created in the process, since the flag is static
            // and set true at the end of this constructor.
            if (HasInitBeenInit.Equals(false))
            {
                DRImageSizes.Init();
                DRMenus.Init();
                DRActions.Init();
            }

            // Tablets show the web view and a centred 400-wide notifications panel; every other
            // idiom gets the headline list instead.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                webViewIPad.IsVisible = true;
                DRUtilities.TabletOpen();

                // The bounds are a lambda, so they follow DRMenus.screenWidth and screenHeight
                // whenever the layout runs; the panel is centred, e.g. width 1024 gives x = 512 −
                // 200 = 312.
                masterLayout.Children.Add(DRNotificationsPanel.notificationsView,
                                  () => new Rectangle((DRMenus.screenWidth / 2) - 200, 0,
                                                      400, DRMenus.screenHeight)
                                 );

                DRMenus.floatingMenuContainer.WidthRequest = DRMenus.fmWidthTablets;

                // Added after the notifications panel, so the web view is drawn above it.
                masterLayout.Children.Add(webViewIPad,
                                  () => new Rectangle(0, 0, DRMenus.screenWidth, DRMenus.screenHeight)
                                 );

                // Places the floating menu at 92% of the height on tablets.
                floatingMenuPositionYOffset = 0.92;
            }
            else
            {
                // Non-tablet devices periodically refetch and redisplay the headlines; the call
                // gets a default (never-cancelled) token, a three-minute interval and an empty
                // string.
                Task.Factory.StartNewTaskContinuously(() => DRActions.DRGetAndDisplay(), default(CancellationToken), TimeSpan.FromMinutes(3), "");

                headlineView.BackgroundColor = Color.White;
                headlineView.Margin = new Thickness(0, 0, 0, 0);

                // Every row uses DynamicItemTemplate, which picks the concrete view from the model
                // type.
                headlineView.ItemTemplate = new DataTemplate(typeof(DynamicItemTemplate));
                // The list is bound to the CellList instance itself, so rows appended later by
                // DRPopulateCellList belong to the same source.
                headlineView.ItemsSource = (IEnumerable)CellList;
                headlineView.HasUnevenRows = true;
                headlineView.IsVisible = true;
                headlineView.Opacity = 1.0;
                headlineView.SeparatorVisibility = SeparatorVisibility.None;
                // RowHeight −1 together with HasUnevenRows lets each row take its own height
                // instead of a fixed one.
                headlineView.RowHeight = -1;
                headlineView.IsGroupingEnabled = false;
                headlineView.GroupDisplayBinding = null;
                headlineView.HeightRequest = DRMenus.screenHeight - 20;

                // Same stacking as on tablets: the full-screen notifications panel is added first,
                // so the headline list added next is drawn over it.
                masterLayout.Children.Add(DRNotificationsPanel.notificationsView,
                                          () => new Rectangle(0, 0, DRMenus.screenWidth, DRMenus.screenHeight)
                                         );

                DRMenus.floatingMenuContainer.WidthRequest = DRMenus.fmWidthDefault;

                masterLayout.Children.Add(headlineView,
                                          () => new Rectangle(0, 0, DRMenus.screenWidth, DRMenus.screenHeight)
                                         );

                // Vertical menu position as a fraction of the screen height: 0.89 on iOS, 0.80 on
                // other non-tablet platforms.
                floatingMenuPositionYOffset = (Device.RuntimePlatform == "iOS") ? 0.89 : 0.80;
            }

            // The overlay and spinner are added after the content views so they cover them when
            // made visible.
            masterLayout.Children.Add(activityFrame,
                                  () => new Rectangle(0, 0, DRMenus.screenWidth, DRMenus.screenHeight)
                                 );
            masterLayout.Children.Add(activity,
                                  () => new Rectangle(0, 0, DRMenus.screenWidth, DRMenus.screenHeight)
                                 );

            // Seeds the stored size so OnSizeAllocated treats an allocation equal to the screen
            // size as unchanged.
            _width = DRMenus.screenWidth;
            _height = DRMenus.screenHeight;
            // Centres the menu and shifts it 8 units left; e.g. screen width 375 and menu width
            // 300 give 187.5 − 150 − 8 = 29.5.
            floatingMenuPositionX = (DRMenus.screenWidth / 2) - (DRMenus.floatingMenuContainer.WidthRequest / 2) - 8;
            floatingMenuPositionY = DRMenus.screenHeight * floatingMenuPositionYOffset;

            // Added last, so the menu sits above every other child; its position uses constant
            // constraints and does not follow later size changes by itself.
            masterLayout.Children.Add(DRMenus.floatingMenuContainer,
                                      Constraint.Constant(floatingMenuPositionX),
                                      Constraint.Constant(floatingMenuPositionY),
                                      default,
                                      default
                                     );

            this.Content = masterLayout;

            // Set only after all setup, so a second MainPage skips the Init calls but still
            // rebuilds the layout children.
            HasInitBeenInit = true;
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Tablets only. When the allocated size differs from the stored one, the page lays out each
        /// child directly at that size.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            // Base layout runs first; the tablet block then overrides child bounds directly with
            // Layout calls.
            base.OnSizeAllocated(width, height);

            if (Device.Idiom == TargetIdiom.Tablet)
            {
                // Skips the relayout when the allocated size matches the stored one, which
                // includes the first allocation equal to the screen size.
                if ((width != _width) || (height != _height))
                {
                    // The page's own size, which in split view is less than the display's.
                    var sceenWidth = width;
                    var screenHeight = height;

                    _width = sceenWidth;
                    _height = screenHeight;

                    // Resize layouts
                    masterLayout.Layout(new Rectangle(0, 0, sceenWidth, screenHeight));
                    webViewIPad.Layout(new Rectangle(0, 0, sceenWidth, screenHeight));
                    activityFrame.Layout(new Rectangle(0, 0, sceenWidth, screenHeight));
                    activity.Layout(new Rectangle(0, 0, sceenWidth, screenHeight));
                    // Keeps the 400-wide panel centred on the new width, e.g. 768 gives x = 384 −
                    // 200 = 184.
                    DRNotificationsPanel.notificationsView.Layout(new Rectangle((sceenWidth / 2)-200, 0, 400, screenHeight));

                    // Same centring formula as the constructor but on the allocated width; the
                    // menu keeps its current measured width and height.
                    floatingMenuPositionX = (sceenWidth / 2) - (DRMenus.floatingMenuContainer.WidthRequest / 2) - 8;
                    floatingMenuPositionY = screenHeight * floatingMenuPositionYOffset;
                    DRMenus.floatingMenuContainer.Layout(new Rectangle(floatingMenuPositionX, floatingMenuPositionY,
                                                                       DRMenus.floatingMenuContainer.Width, DRMenus.floatingMenuContainer.Height));

                }
            }
        }
        #endregion

        #region private Methods
        /// <summary>
        /// Rebuilds the list content from DRParsing.masterList; all work happens synchronously and
        /// the returned Task is already completed.
        /// </summary>
        public static Task DRPopulateCellList()
        {
            // With no parsed items nothing is added and the activity indicator is not hidden by
            // this method.
            if (DRParsing.masterList.Count <= 0)
            {
                Console.WriteLine("############################################ masterList.count < 0");
            }
            else
            {
                // Turns color attribute strings from headline HTML into Color values below.
                Xamarin.Forms.TypeConverter typeConverter = new ColorTypeConverter();

                // A 1-unit transparent separator is always the first row, ahead of the top ad.
                cellListTemp.Add(new CellImage
                {
                    Content = new Image
                    {
                        Source = (Device.RuntimePlatform == "Android") ? "@drawable/GrayPixel.png" : "Gray-Pixel",
                        Aspect = Aspect.AspectFill,
                        Margin = new Thickness(CellHoriztonalMargins, 1, CellHoriztonalMargins, 0),
                        Opacity = 0.0,
                        HeightRequest = 1,
                    }
                });

                // prevSec holds the section of the last item that finished processing; the
                // section-change checks below compare it with the current item's section.
                string prevSec = "";
                int cur = 0;

                foreach (var a in DRParsing.masterList)
                {
                    cur++;

                    // The first item also brings the top banner ad (50 high), a 16-unit spacer and
                    // the "Web Version" label, styled with the first item's font attributes; the
                    // item itself is still processed by the code after this block.
                    if (cur == 1) // top
                    {
                        cellListTemp.Add(new CellAd
                        {
                            Content = new AdMobView(),
                            adID = (Device.RuntimePlatform == "Android") ? 
                                   "ADMOB_ANDROID_TOP_BANNER_UNIT_ID" : 
                                   "ADMOB_IOS_TOP_BANNER_UNIT_ID",
                            Height = 50,
                            MyHeight = 50
                        });

                        cellListTemp.Add(new CellBox { Content = new BoxView { HeightRequest = 16 } });

                        FormattedString fs = new FormattedString();
                        fs.Spans.Add(new Span { Text = "Web Version",
                                                TextColor = Color.Black,
                                                TextDecorations = TextDecorations.Underline,
                                                FontFamily = CellFontHeadline,
                                                FontSize = fontSizeSmall,
                                                FontAttributes = a.fontAttributes });

                        Label lb = new Label
                        {
                            FormattedText = fs,
                            Margin = DRNotificationsPanel.thisMargin,
                            HorizontalTextAlignment = DRNotificationsPanel.thisHorizontalAlignment,
                            VerticalOptions = LayoutOptions.StartAndExpand
                        };

                        // The label is added before it has been laid out, so its Height is
                        // whatever the label reports at construction.
                        cellListTemp.Add(new CellHeadline { Content = lb, Height = lb.Height });
                    }
                    else
                    {
                        // get index for Left margin web version button
                        if ((prevSec == "main") && (a.section == "C1R1"))
                        {
                            // Counts are positions in cellListTemp, so they match positions in
                            // CellList only when CellList is empty before the AddRange below.
                            DRMenus.colLeftIdx = cellListTemp.Count;
                        }
                        // get index for Center margin web version button
                        else if ((prevSec == "C1R1") && (a.section == "C2R1"))
                        {
                            DRMenus.colCenterIdx = cellListTemp.Count;

                            cellListTemp.Add(new CellAd
                            {
                                Content = new AdMobView(),
                                adID = (Device.RuntimePlatform == "Android") ? 
                                       "ADMOB_ANDROID_CENTER_SQUARE_UNIT_ID" : 
                                       "ADMOB_IOS_CENTER_SQUARE_UNIT_ID",
                                Height = 250,
                                MyHeight = 250
                            });


                            cellListTemp.Add(new CellImage
                            {
                                Content = new Image
                                {
                                    Source = (Device.RuntimePlatform == "Android") ? "@drawable/GrayPixel.png" : "Gray-Pixel",
                                    Aspect = Aspect.AspectFill,
                                    Margin = new Thickness(CellHoriztonalMargins, 16, CellHoriztonalMargins, 16),
                                    HeightRequest = 1,
                                }
                            });
                        }
                        // get index for Right margin web version button
                        else if ((prevSec == "C2R1") && (a.section == "C3R1"))
                        {
                            DRMenus.colRightIdx = cellListTemp.Count;

                            cellListTemp.Add(new CellAd
                            {
                                Content = new AdMobView(),
                                adID = (Device.RuntimePlatform == "Android") ? 
                                       "ADMOB_ANDROID_RIGHT_SQUARE_UNIT_ID" : 
                                       "ADMOB_IOS_RIGHT_SQUARE_UNIT_ID",
                                Height = 250,
                                MyHeight = 250
                            });


                            cellListTemp.Add(new CellImage
                            {
                                Content = new Image
                                {
                                    Source = (Device.RuntimePlatform == "Android") ? "@drawable/GrayPixel.png" : "Gray-Pixel",
                                    Aspect = Aspect.AspectFill,
                                    Margin = new Thickness(CellHoriztonalMargins, 16, CellHoriztonalMargins, 16),
                                    HeightRequest = 1,
                                }
                            });
                        }
                        else if ((prevSec == "C3R1") && (a.section == "C3R2"))
                        {
                            cellListTemp.Add(new CellAd
                            {
                                Content = new AdMobView(),
                                adID = (Device.RuntimePlatform == "Android") ? 
                                       "ADMOB_ANDROID_BOTTOM_BANNER_UNIT_ID" : 
                                       "ADMOB_IOS_BOTTOM_BANNER_UNIT_ID",
                                Height = 250,
                                MyHeight = 250
                            });


                            cellListTemp.Add(new CellImage
                            {
                                Content = new Image
                                {
                                    Source = (Device.RuntimePlatform == "Android") ? "@drawable/GrayPixel.png" : "Gray-Pixel",
                                    Aspect = Aspect.AspectFill,
                                    Margin = new Thickness(CellHoriztonalMargins, 16, CellHoriztonalMargins, 16),
                                    HeightRequest = 1,
                                }
                            });
                        }
                    }

                    // Errors in any one item are logged and the item is dropped; both the catch
                    // and the continue statements skip the prevSec update at the end.
                    try
                    {
                        if (a.bImage)
                        {
                            // Image items with no section are skipped, and prevSec keeps the
                            // previous item's section.
                            if (a.section == null)
                                continue;

                            // Called before a.newW and a.newH are used as the size of the cached
                            // image below.
                            DRImageSizes.ImageInfo(a.href);

                            // The match is case-insensitive on the image URL; a match shows the
                            // bundled logo at 610 × 85 instead of fetching the remote file.
                            if (a.href.ToLower().Contains("logo9"))
                            {
                                cellListTemp.Add(new CellImage
                                {
                                    Content = new Image
                                    {
                                        Source = (Device.RuntimePlatform == "Android") ? "@drawable/logo9.png" : "DRLogo",
                                        WidthRequest = 610, HeightRequest = 85,
                                        Margin = new Thickness(CellHoriztonalMargins, 0, CellHoriztonalMargins, 0)
                                    }
                                });
                            }
                            else
                            {
                                // Remote images use FFImageLoading with a one-day disk cache, up
                                // to 3 retries 2500 ms apart, and downsampling to the view size;
                                // they are centred in the "main" section and start-aligned
                                // elsewhere.
                                var img = new FFImageLoading.Forms.CachedImage
                                {

                                    HorizontalOptions = a.section.Equals("main") ? LayoutOptions.Center : LayoutOptions.Start,
                                    VerticalOptions = LayoutOptions.Center,
                                    Margin = new Thickness(CellHoriztonalMargins, 16, CellHoriztonalMargins, 8),
                                    CacheDuration = TimeSpan.FromDays(1),
                                    DownsampleToViewSize = true,
                                    RetryCount = 3,
                                    RetryDelay = 2500,
                                    BitmapOptimizations = false,
                                    CacheType = FFImageLoading.Cache.CacheType.Disk,
                                    WidthRequest = a.newW,
                                    HeightRequest = a.newH,
                                    Aspect = Aspect.AspectFill,
                                    Source = a.href
                                };

                                cellListTemp.Add(new CellCachedImage { Content = img });
                            }
                        }
                        else if (a.bPlainText)
                        {
                            // Plain-text items become a bold, trimmed, undecorated label with
                            // 4-unit vertical margins.
                            FormattedString fs = new FormattedString();
                            fs.Spans.Add(new Span
                            {
                                Text = a.innerText.Trim(),
                                TextColor = Color.Black,
                                FontAttributes = FontAttributes.Bold,
                                TextDecorations = TextDecorations.None,
                                FontFamily = CellFontHeadline,
                                FontSize = fontSizeHeadline
                            });

                            Label lb = new Label
                            {
                                FormattedText = fs,
                                Margin = new Thickness(CellHoriztonalMargins, 4, CellHoriztonalMargins, 4),
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalOptions = LayoutOptions.StartAndExpand
                            };

                            cellListTemp.Add(new CellHeadline { Content = lb, Height = lb.Height });
                        }
                        else if (a.bHeadline)
                        {
                            // Headline defaults, with 8-unit vertical margins; "top" narrows them
                            // to 6, and "main" widens them to 10 and switches to the larger bold
                            // font, centred.
                            var margins = new Thickness(CellHoriztonalMargins, 8, CellHoriztonalMargins, 8);
                            var fontFamily = CellFontHeadline;
                            var fontSize = fontSizeHeadline;
                            var alignment = TextAlignment.Start;

                            // A null section throws here, so the item is logged by the catch and
                            // dropped.
                            if (a.section.Equals("top"))
                            {
                                margins = new Thickness(CellHoriztonalMargins, 6, CellHoriztonalMargins, 6);
                            }
                            else if ((a.section.Equals("main")))
                            {
                                margins = new Thickness(CellHoriztonalMargins, 10, CellHoriztonalMargins, 10);
                                fontFamily = CellFontMainHeadline;
                                fontSize = fontSizeMain;
                                alignment = TextAlignment.Center;
                            }

                            // Headlines without inner HTML are skipped after the styling above is
                            // computed.
                            if (a.innerHTML == null)
                                continue;

                            // Any '<' takes the HTML path; text without one becomes a single span
                            // from the item's own text and font attributes.
                            if (a.innerHTML.Contains("<"))
                            {
                                var fontAttribute = FontAttributes.Bold;
                                var textColorSpan = Color.Black;

                                var doc = new HtmlDocument();
                                doc.LoadHtml(a.innerHTML ?? "");
                                List<HtmlNode> list = null;

                                // Collects all elements, comments and selected text nodes only to
                                // look for i, font-with-color and strike tags; if nothing matches,
                                // HtmlAgilityPack returns null and the Cast throws into the catch.
                                list = (from node in doc.DocumentNode.SelectNodes("//*|//comment()|//body/text()|//b/text()|//i/text()|//td/text()|//span/text()|//font/text()").Cast<HtmlNode>()
                                        select node).ToList();


                                FormattedString fs = new FormattedString();
                                bool bStrike = false;

                                foreach (var subnode in list)
                                {
                                    // An <i> anywhere in the headline makes all its spans bold
                                    // italic.
                                    if (subnode.NodeType == HtmlNodeType.Element && subnode.Name.ToLower() == "i")
                                    {
                                        fontAttribute = FontAttributes.Italic | FontAttributes.Bold;
                                    }
                                    if (subnode.NodeType == HtmlNodeType.Element && subnode.Name.ToLower() == "font" && subnode.Attributes["color"] != null)
                                    {
                                        // The color of the last <font color> seen is used for all
                                        // non-struck text; a value the converter rejects throws
                                        // and the headline is dropped.
                                        textColorSpan = (Color)typeConverter.ConvertFromInvariantString(subnode.Attributes["color"].Value.Trim());
                                    }
                                    if (subnode.NodeType == HtmlNodeType.Element && subnode.Name.ToLower().Equals("strike"))
                                    {
                                        bStrike = true;
                                    }
                                }

                                // Without a <strike> the whole trimmed text is one underlined span
                                // in the found color and style.
                                if (bStrike == false)
                                {
                                    fs.Spans.Add(new Span
                                    {
                                        Text = a.innerText.Trim(),
                                        TextColor = textColorSpan,
                                        TextDecorations = TextDecorations.Underline,
                                        FontFamily = fontFamily,
                                        FontSize = fontSize,
                                        FontAttributes = fontAttribute
                                    });
                                }
                                else
                                {
                                    // Every text node becomes its own span, in document order;
                                    // text inside a strike element is shown in light gray.
                                    foreach (var subnode in doc.DocumentNode.Descendants().Where(n => n.NodeType == HtmlNodeType.Text))
                                    {
                                        if (subnode.Ancestors("strike").Any())
                                        {
                                            fs.Spans.Add(new Span
                                            {
                                                Text = subnode.InnerText,
                                                TextColor = Color.LightGray,
                                                TextDecorations = TextDecorations.Underline,
                                                FontFamily = fontFamily,
                                                FontSize = fontSize,
                                                FontAttributes = fontAttribute
                                            });
                                        }
                                        else
                                        {
                                            fs.Spans.Add(new Span
                                            {
                                                Text = subnode.InnerText,
                                                TextColor = textColorSpan,
                                                TextDecorations = TextDecorations.Underline,
                                                FontFamily = fontFamily,
                                                FontSize = fontSize,
                                                FontAttributes = fontAttribute
                                            });

                                        }
                                    }

                                }

                                Label lb = new Label
                                {
                                    FormattedText = fs,
                                    Margin = margins,
                                    HorizontalTextAlignment = alignment,
                                    VerticalOptions = LayoutOptions.StartAndExpand
                                };
                                cellListTemp.Add(new CellHeadline { Content = lb, Height = lb.Height });
                            }
                            else
                            {
                                // Unlike the HTML path, this text is not trimmed and takes its
                                // font attributes from the item.
                                FormattedString fs = new FormattedString();
                                fs.Spans.Add(new Span
                                {
                                    Text = a.innerText,
                                    TextColor = Color.Black,
                                    FontAttributes = a.fontAttributes,
                                    TextDecorations = TextDecorations.Underline,
                                    FontFamily = fontFamily,
                                    FontSize = fontSize,
                                });

                                Label lb = new Label
                                {
                                    FormattedText = fs,
                                    Margin = margins,
                                    HorizontalTextAlignment = alignment,
                                    VerticalOptions = LayoutOptions.StartAndExpand
                                };
                                cellListTemp.Add(new CellHeadline { Content = lb, Height = lb.Height });
                            }
                        }
                        else if (a.bHR)
                        {
                            // Horizontal-rule items become a 1-unit gray line with 8-unit vertical
                            // margins.
                            cellListTemp.Add(new CellImage
                            {
                                Content = new Image
                                {
                                    Source = (Device.RuntimePlatform == "Android") ? "@drawable/GrayPixel.png" : "Gray-Pixel",
                                    Aspect = Aspect.AspectFill,
                                    Margin = new Thickness(CellHoriztonalMargins, 8, CellHoriztonalMargins, 8),
                                    HeightRequest = 1,
                                }
                            });
                        }

                        // Reached only when the item finished without a continue or an exception,
                        // so skipped items never count as the previous section.
                        prevSec = a.section;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("ex: " + ex.Message + " " + Environment.NewLine + " " + ex.StackTrace);
                    }
                }

                // Gives 150 units of blank space after the last item.
                cellListTemp.Add(new CellHeadline { Content = new Label { Text = "" }, Height = 150 });

                // The whole batch enters CellList in one call, after which the staging list is
                // emptied for the next run.
                CellList.AddRange(cellListTemp);
                cellListTemp.Clear();

                // About 250 ms later, on the main thread, the activity indicator is hidden and
                // either the notifications state or the home bar is shown.
                Task.Delay(250).ContinueWith(t =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DRActions.ActivityHide();

                        // After opening through a notification, Android only switches the menu's
                        // notifications button image, while other platforms show the notifications
                        // bar.
                        if (DRNotificationsRegister.bOpeningViaNotification.Equals(true))
                        {
                            if (Device.RuntimePlatform == "Android")
                            {
                                DRMenus.imgNotificationsOff.Source = (Device.RuntimePlatform == "Android") ? "@drawable/button_notifications_on.png" : "MenuBar-Notifications-On";
                            }
                            else
                            {
                                DRActions.ShowNotificationsBar();
                            }
                        }
                        else
                        {
                            DRActions.ShowHomeBar();
                        }
                    });
                });

                // Runs right away, before the delayed continuation above.
                masterLayout.ForceLayout();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Scrolls to the first row, the leading transparent separator, and resets the columns menu
        /// image; both steps are queued to the main thread, so the method returns before they run.
        /// </summary>
        public static void DRScrollToTop()
        {
            Device.BeginInvokeOnMainThread(() => {

                // MakeVisible scrolls only as far as needed to bring that first row into view,
                // with animation.
                headlineView.ScrollTo(CellList.FirstOrDefault(), ScrollToPosition.MakeVisible, true);
                DRMenus.imgColAll.Source = (Device.RuntimePlatform == "Android") ? "@drawable/button_columns_all.png" : "MenuBar-Col-All";
            });
        }
        #endregion
    }
}
