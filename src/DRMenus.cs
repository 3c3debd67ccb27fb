/*
 * Builds the app's floating menu bars out of static ImageButtons and lays them out by device type.
 * Buttons creates each button with a platform-specific image source and hooks its Clicked event to
 * one of two shared DRActions handlers: one for buttons used on the home bars and one for those
 * used on the notifications bar. Init calls Buttons, fills either the tablet or the phone bar plus
 * the notifications bar, and then calls DRActions.ShowHomeBar. All state is static and shared
 * across the app, and the screen size is read once, when the class is first used.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DalviLin
{
    public class DRMenus
    {
        /// <summary>
        /// Each of these is assigned only by Buttons and stays null until Buttons runs. Every call
        /// to Buttons replaces each one with a new instance.
        /// </summary>
        public static ImageButton imgHomeNotifications, imgHomeTablet, imgColAll, imgNotificationsOff, imgNotificationsOn, imgReloadHome,
            imgReloadNotifications, imgBack, imgColLeft, imgColCenter, imgColRight, imgMoreAll, imgMoreLeft, imgMoreCenter, imgMoreRight, imgSettings;

        public static int colLeftIdx, colCenterIdx, colRightIdx;
        /// <summary>
        /// Static fields initialise in declaration order, so these spacing values must stay above
        /// the stack layouts that read them. If they were moved below, those layouts would see 0.
        /// Only the two spacing values are read in this class.
        /// </summary>
        public static double fmWidthDefault = 160, fmWidthTablets = 216, fmSpacingDefault = 16, fmSpacingTablets = 48;
        public static DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
        /// <summary>
        /// Converts pixels to device-independent units; for example, 1080 px at density 2.625 is
        /// about 411.4. Both values are computed once at type initialisation, so a later rotation
        /// does not change them.
        /// </summary>
        public static double screenWidth = mainDisplayInfo.Width / mainDisplayInfo.Density;
        public static double screenHeight = mainDisplayInfo.Height / mainDisplayInfo.Density;

        /// <summary>
        /// Rounded white container at 92 percent opacity, a fixed 44 high and centred both ways. No
        /// content is assigned to it here.
        /// </summary>
        public static Frame floatingMenuContainer = new Frame()
        {
            BackgroundColor = Color.White,
            Opacity = .92,
            Margin = new Thickness(0, 0, 0, 0),
            Padding = new Thickness(8, 0, 8, 0),
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            HeightRequest = 44,
            CornerRadius = 4f,
            HasShadow = false,
            BorderColor = Color.WhiteSmoke,
            IsVisible = true,
        };

        /// <summary>
        /// The phone and tablet bars are configured identically, both with the default spacing.
        /// Init decides from Device.Idiom which one receives buttons.
        /// </summary>
        public static StackLayout floatingMenuPhone = new StackLayout()
        {
            Spacing = fmSpacingDefault,
            Padding = 2,
            FlowDirection = FlowDirection.LeftToRight,
            BackgroundColor = Color.Transparent,
            Orientation = StackOrientation.Horizontal,
        };

        public static StackLayout floatingMenuTablets = new StackLayout()
        {
            Spacing = fmSpacingDefault,
            Padding = 2,
            FlowDirection = FlowDirection.LeftToRight,
            BackgroundColor = Color.Transparent,
            Orientation = StackOrientation.Horizontal,
        };

        /// <summary>
        /// Unlike the other two bars, this spacing depends on the idiom: 48 on tablets and 16
        /// elsewhere. It is evaluated once, when the class initialises.
        /// </summary>
        public static StackLayout floatingMenuNotifications = new StackLayout()
        {
            Spacing = Device.Idiom == TargetIdiom.Tablet ? fmSpacingTablets : fmSpacingDefault,
            Padding = 2,
            FlowDirection = FlowDirection.LeftToRight,
            BackgroundColor = Color.Transparent,
            Orientation = StackOrientation.Horizontal,
        };

        /// <summary>
        /// Buttons has to run first, because the buttons exist only after it. Calling Init again
        /// creates new buttons and appends them to the same static bars, so each bar would then
        /// hold both the old set and the new set. Children appear left to right in the order they
        /// are added.
        /// </summary>
        public static void Init()
        {
            Buttons();
            // Tablets get home, back, reload and the notifications-off toggle; phones get reload,
            // the all-columns button and the same toggle. A single call fills only one of these
            // two bars.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                floatingMenuTablets.Children.Add(imgHomeTablet);
                floatingMenuTablets.Children.Add(imgBack);
                floatingMenuTablets.Children.Add(imgReloadHome);
                floatingMenuTablets.Children.Add(imgNotificationsOff);
            }
            else
            {
                floatingMenuPhone.Children.Add(imgReloadHome);
                floatingMenuPhone.Children.Add(imgColAll);
                floatingMenuPhone.Children.Add(imgNotificationsOff);
            }
            // The notifications bar gets its own home and reload instances rather than the home
            // bar's, since a view can belong to only one parent layout.
            floatingMenuNotifications.Children.Add(imgHomeNotifications);
            floatingMenuNotifications.Children.Add(imgReloadNotifications);
            floatingMenuNotifications.Children.Add(imgSettings);
            // Called last, once the bars hold their buttons.
            DRActions.ShowHomeBar();
        }

        /// <summary>
        /// Every button follows the same pattern. It has a StyleId unique to that button and a
        /// Source chosen by Device.RuntimePlatform, either an Android drawable path or a named
        /// image for other platforms. It also has a transparent background, zero margin and
        /// padding, and one Clicked subscription. The StyleId is the value that differs between
        /// buttons sharing a handler.
        /// </summary>
        public static void Buttons()
        {
            // Thickness is a struct, so each button receives its own copy of this value.
            var zeroPadding = new Thickness(0, 0, 0, 0);

            var scale = 1;
            // AspectFit scales each image to fit its button without cropping or stretching.
            var imageAspect = Aspect.AspectFit;
            // The first six buttons use CenterAndExpand, so in a horizontal stack they also share
            // any spare width; the later buttons only centre.
            imgSettings = new ImageButton
            {
                StyleId = "settings",
                Source = (Device.RuntimePlatform == "Android") ? "@drawable/button_settings.png" : "MenuBar-Settings",
                BackgroundColor = Color.Transparent,
                Aspect = imageAspect,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Scale = scale,
                Margin = zeroPadding,
                Padding = zeroPadding
            };
            // Settings goes to the notifications handler, like the other buttons that Init places
            // in the notifications bar.
            imgSettings.Clicked += DRActions.OnImageButtonClickedNotifications;

            imgBack = new ImageButton
            {
                StyleId = "back",
                Source = (Device.RuntimePlatform == "Android") ? "@drawable/button_back.png" : "MenuBar-Back",
                BackgroundColor = Color.Transparent,
                Aspect = imageAspect,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Scale = scale,
                Margin = zeroPadding,
                Padding = zeroPadding
            };
            // Back, both home-bar reload and column buttons, the two notification toggles and the
            // tablet home button all share the home handler.
            imgBack.Clicked += DRActions.OnImageButtonClickedHome;

            imgReloadHome = new ImageButton
            {
                StyleId = "reloadHome",
                Source = (Device.RuntimePlatform == "Android") ? "@drawable/button_reload.png" : "MenuBar-Reload",
                BackgroundColor = Color.Transparent,
                Aspect = imageAspect,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Scale = scale,
                Margin = zeroPadding,
                Padding = zeroPadding
            };
            imgReloadHome.Clicked += DRActions.OnImageButtonClickedHome;

            imgColAll = new ImageButton
            {
                StyleId = "colAll",
                Source = (Device.RuntimePlatform == "Android") ? "@drawable/button_columns_all.png" : "MenuBar-Col-All",
                BackgroundColor = Color.Transparent,
                Aspect = imageAspect,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Scale = scale,
                Margin = zeroPadding,
                Padding = zeroPadding
            };
            imgColAll.Clicked += DRActions.OnImageButtonClickedHome;

            // The left, center and right column buttons are created and wired, but Init places
            // none of them in a bar.
            imgColLeft = new ImageButton
            {
                StyleId = "colLeft",
                Source = (Device.RuntimePlatform == "Android") ? "@drawable/button_columns_left.png" : "MenuBar-Col-Left",
                BackgroundColor = Color.Transparent,
                Aspect = imageAspect,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Scale = scale,
                Margin = zeroPadding,
                Padding = zeroPadding
            };
            imgColLeft.Clicked += DRActions.OnImageButtonClickedHome;

            imgColCenter = new ImageButton
            {
                StyleId = "colCenter",
                Source = (Device.RuntimePlatform == "Android") ? "@drawable/button_columns_center.png" : "MenuBar-Col-Center",
                BackgroundColor = Color.Transparent,
                Aspect = imageAspect,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Scale = scale,
                Margin = zeroPadding,
                Padding = zeroPadding
            };
            imgColCenter.Clicked += DRActions.OnImageButtonClickedHome;

            imgColRight = new ImageButton
            {
                StyleId = "colRight",
                Source = (Device.RuntimePlatform == "Android") ? "@drawable/button_columns_right.png" : "MenuBar-Col-Right",
                BackgroundColor = Color.Transparent,
                Aspect = imageAspect,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Scale = scale,
                Margin = zeroPadding,
                Padding = zeroPadding
            };
            imgColRight.Clicked += DRActions.OnImageButtonClickedHome;

            // Both notification toggles and the four "more" buttons are drawn at 60 percent
            // opacity, and use plain Center rather than CenterAndExpand.
            imgNotificationsOff = new ImageButton
            {
                StyleId = "notifications",
                Source = (Device.RuntimePlatform == "Android") ? "@drawable/button_notifications_off.png" : "MenuBar-Notifications-Off",
                BackgroundColor = Color.Transparent,
                Aspect = imageAspect,
                Opacity = 0.6,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Scale = scale,
                Margin = zeroPadding,
                Padding = zeroPadding
            };
            imgNotificationsOff.Clicked += DRActions.OnImageButtonClickedHome;

            // imgNotificationsOn is created and wired, but Init puts only the off toggle into a
            // bar.
            imgNotificationsOn = new ImageButton
            {
                StyleId = "notificationsOn",
                Source = (Device.RuntimePlatform == "Android") ? "@drawable/button_notifications_on.png" : "MenuBar-Notifications-On",
                BackgroundColor = Color.Transparent,
                Aspect = imageAspect,
                Opacity = 0.6,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Scale = scale,
                Margin = zeroPadding,
                Padding = zeroPadding
            };
            imgNotificationsOn.Clicked += DRActions.OnImageButtonClickedHome;

            // imgHomeTablet and imgHomeNotifications show the same image but are separate
            // instances with different StyleIds and handlers, one for each bar that holds a home
            // button.
            imgHomeTablet = new ImageButton
            {
                StyleId = "homeTablet",
                Source = (Device.RuntimePlatform == "Android") ? "@drawable/button_home.png" : "MenuBar-Home",
                BackgroundColor = Color.Transparent,
                Aspect = imageAspect,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Scale = scale,
                Margin = zeroPadding,
                Padding = zeroPadding
            };
            imgHomeTablet.Clicked += DRActions.OnImageButtonClickedHome;

            imgHomeNotifications = new ImageButton
            {
                StyleId = "homeNotifications",
                Source = (Device.RuntimePlatform == "Android") ? "@drawable/button_home.png" : "MenuBar-Home",
                BackgroundColor = Color.Transparent,
                Aspect = imageAspect,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Scale = scale,
                Margin = zeroPadding,
                Padding = zeroPadding
            };
            imgHomeNotifications.Clicked += DRActions.OnImageButtonClickedNotifications;

            // Second reload button for the notifications bar. It mirrors imgReloadHome but routes
            // to the notifications handler.
            imgReloadNotifications = new ImageButton
            {
                StyleId = "reloadNotifications",
                Source = (Device.RuntimePlatform == "Android") ? "@drawable/button_reload.png" : "MenuBar-Reload",
                BackgroundColor = Color.Transparent,
                Aspect = imageAspect,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Scale = scale,
                Margin = zeroPadding,
                Padding = zeroPadding
            };
            imgReloadNotifications.Clicked += DRActions.OnImageButtonClickedNotifications;

            // The four "more" buttons all use the notifications handler; Init adds none of them to
            // a bar.
            imgMoreAll = new ImageButton
            {
                StyleId = "moreAll",
                Source = (Device.RuntimePlatform == "Android") ? "@drawable/button_more_all.png" : "MenuBar-More-All",
                BackgroundColor = Color.Transparent,
                Aspect = imageAspect,
                Opacity = 0.6,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Scale = scale,
                Margin = zeroPadding,
                Padding = zeroPadding
            };
            imgMoreAll.Clicked += DRActions.OnImageButtonClickedNotifications;

            imgMoreLeft = new ImageButton
            {
                StyleId = "moreLeft",
                Source = (Device.RuntimePlatform == "Android") ? "@drawable/button_more_left.png" : "MenuBar-More-Left",
                BackgroundColor = Color.Transparent,
                Aspect = imageAspect,
                Opacity = 0.6,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Scale = scale,
                Margin = zeroPadding,
                Padding = zeroPadding
            };
            imgMoreLeft.Clicked += DRActions.OnImageButtonClickedNotifications;

            imgMoreCenter = new ImageButton
            {
                StyleId = "moreCenter",
                Source = (Device.RuntimePlatform == "Android") ? "@drawable/button_more_center.png" : "MenuBar-More-Center",
                BackgroundColor = Color.Transparent,
                Aspect = imageAspect,
                Opacity = 0.6,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Scale = scale,
                Margin = zeroPadding,
                Padding = zeroPadding
            };
            imgMoreCenter.Clicked += DRActions.OnImageButtonClickedNotifications;

            imgMoreRight = new ImageButton
            {
                StyleId = "moreRight",
                Source = (Device.RuntimePlatform == "Android") ? "@drawable/button_more_right.png" : "MenuBar-More-Right",
                BackgroundColor = Color.Transparent,
                Aspect = imageAspect,
                Opacity = 0.6,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Scale = scale,
                Margin = zeroPadding,
                Padding = zeroPadding
            };
            imgMoreRight.Clicked += DRActions.OnImageButtonClickedNotifications;
        }
    }
}
