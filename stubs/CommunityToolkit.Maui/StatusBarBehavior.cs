// Stand-in for CommunityToolkit.Maui's StatusBarBehavior (not served by any registry here). The status
// bar belongs to the device: the behavior only keeps the colour and style the page sets, where the
// device stand-in reads them, and takes its bindings again when the app's theme changes, so a
// theme-bound colour is the current theme's.
using CommunityToolkit.Maui.Core;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]

namespace CommunityToolkit.Maui.Core
{
	public enum StatusBarStyle
	{
		Default,
		LightContent,
		DarkContent
	}
}

namespace CommunityToolkit.Maui.Behaviors
{
	public class StatusBarBehavior : Behavior<Page>
	{
		public static readonly BindableProperty StatusBarColorProperty =
			BindableProperty.Create(nameof(StatusBarColor), typeof(Color), typeof(StatusBarBehavior), Colors.Transparent);

		public static readonly BindableProperty StatusBarStyleProperty =
			BindableProperty.Create(nameof(StatusBarStyle), typeof(StatusBarStyle), typeof(StatusBarBehavior), StatusBarStyle.Default);

		public Color StatusBarColor
		{
			get => (Color)GetValue(StatusBarColorProperty);
			set => SetValue(StatusBarColorProperty, value);
		}

		public StatusBarStyle StatusBarStyle
		{
			get => (StatusBarStyle)GetValue(StatusBarStyleProperty);
			set => SetValue(StatusBarStyleProperty, value);
		}

		protected override void OnAttachedTo(Page bindable)
		{
			base.OnAttachedTo(bindable);
			Application.Current!.RequestedThemeChanged += OnRequestedThemeChanged;
		}

		protected override void OnDetachingFrom(Page bindable)
		{
			Application.Current!.RequestedThemeChanged -= OnRequestedThemeChanged;
			base.OnDetachingFrom(bindable);
		}

		void OnRequestedThemeChanged(object? sender, AppThemeChangedEventArgs e) => ApplyBindings();
	}
}
