// Stand-in for Plugin.MauiMTAdmob (not served by any registry here). There is no ad network on this
// build: an MTAdView shows no ad, and once it has its ad unit id it raises AdsFailedToLoad.
using Plugin.MauiMTAdmob.Extra;

namespace Plugin.MauiMTAdmob
{
	public static class MTAdmobBuilderExtensions
	{
		public static MauiAppBuilder UseMauiMTAdmob(this MauiAppBuilder builder) => builder;
	}
}

namespace Plugin.MauiMTAdmob.Extra
{
	public class MTEventArgs : EventArgs
	{
		public int ErrorCode { get; set; }
		public string? ErrorMessage { get; set; }
	}
}

namespace Plugin.MauiMTAdmob.Controls
{
	public class MTAdView : View
	{
		// No ad network answers here, which the real plugin reports as "no fill".
		public const int NoFillErrorCode = 3;

		public static readonly BindableProperty AdsIdProperty =
			BindableProperty.Create(nameof(AdsId), typeof(string), typeof(MTAdView), null, propertyChanged: OnAdsIdChanged);

		public string? AdsId
		{
			get => (string?)GetValue(AdsIdProperty);
			set => SetValue(AdsIdProperty, value);
		}

		public event EventHandler<MTEventArgs>? AdsFailedToLoad;

		static void OnAdsIdChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (newValue is string adsId && adsId.Length > 0)
				((MTAdView)bindable).AdsFailedToLoad?.Invoke(bindable, new MTEventArgs
				{
					ErrorCode = NoFillErrorCode,
					ErrorMessage = $"No ad could be loaded for {adsId}: there is no ad network on this device."
				});
		}
	}
}
