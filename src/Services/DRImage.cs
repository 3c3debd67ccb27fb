/*
 * Provides an Image that loads its picture from the shared image cache whenever its ImageUrl
 * changes, sizing itself and any parent Border to the image's measured dimensions.
 * DRImageCacheFactory builds that cache lazily and loads it from file once, so these images and
 * the fetch service share one instance.
 */
using DalviLin.Helpers;
using DalviLin.WeakReferenceMessages;
using Microsoft.Extensions.DependencyInjection;

namespace DalviLin.Services;

public class DRImage : Microsoft.Maui.Controls.Image
{
	public static readonly BindableProperty ImageUrlProperty =
		BindableProperty.Create("ImageUrl", typeof(string), typeof(DRImage), null, BindingMode.TwoWay);

	public static readonly BindableProperty DefaultImageProperty =
		BindableProperty.Create("DefaultImage", typeof(string), typeof(DRImage), null, BindingMode.TwoWay);

	public string ImageUrl
	{
		get => (string)GetValue(ImageUrlProperty);
		set => SetValue(ImageUrlProperty, value);
	}

	public string DefaultImage
	{
		get => (string)GetValue(DefaultImageProperty);
		set => SetValue(DefaultImageProperty, value);
	}

	public DRImage()
		: base()
	{
		// Subscribing to its own change event is what turns a new ImageUrl value into a cache
		// lookup.
		base.PropertyChanged += DRImage_PropertyChanged;
	}

	~DRImage()
	{
		base.PropertyChanged -= DRImage_PropertyChanged;
	}

	public void NotifyPropertyChanged(string propertyName)
	{
		this.OnPropertyChanged(propertyName);
	}

	/// <summary>
	/// Errors are caught inside because this async void handler would otherwise let them escape the
	/// event. A null or empty URL, or null bytes from the cache, leaves Source unchanged. UI
	/// updates are marshalled to the main thread since the awaits may resume elsewhere.
	/// </summary>
	private async void DRImage_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (e.PropertyName == "ImageUrl" && !string.IsNullOrEmpty(ImageUrl))
		{
			byte[] cachedImageBytes = null;
			try
			{
				DRImageCache imageCache = await Startup.ServiceProvider.GetService<DRImageCacheFactory>().CreateAsync();

				cachedImageBytes = await imageCache.ImageGet(this.ImageUrl);

				if (cachedImageBytes != null)
				{
					var imageSize = VelnoLio.ImageTools.ImageSize(cachedImageBytes);

					await MainThread.InvokeOnMainThreadAsync(() =>
					{
						HeightRequest = imageSize.Height;
						WidthRequest = imageSize.Width;
						//
						// get parent border
						//
						var parentBorder = (sender as VisualElement).Parent as Border;
						if (parentBorder is not null)
						{
							parentBorder.HeightRequest = imageSize.Height;
							parentBorder.WidthRequest = imageSize.Width;
						}

						// The stream factory builds a new MemoryStream over the same captured
						// bytes each time the source is read.
						Source = ImageSource.FromStream(() => new MemoryStream(cachedImageBytes));
					});
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("xxxxxxxxxx DrImage Exception");
				Console.WriteLine(ex.Message);
			}
		}
	}
}

public class DRImageCacheFactory
{
	/// <summary>
	/// A one-slot semaphore acts as an async mutex around first creation.
	/// </summary>
	readonly SemaphoreSlim _lock = new(1, 1);
	private readonly IHttpClientFactory _httpClientFactory;

	private DRImageCache _cache;
	public DRImageCacheFactory(IHttpClientFactory httpClientFactory)
	{
		_httpClientFactory = httpClientFactory;
	}

	public async Task<DRImageCache> CreateAsync()
	{
		// Double-checked locking: the outer check skips the semaphore once built, the inner one
		// stops two concurrent callers both creating and loading the cache. The field is set only
		// once the file is loaded, so no caller gets a cache still loading.
		if (_cache is null)
		{
			await _lock.WaitAsync();
			try
			{
				if (_cache is null)
				{
					var cache = new DRImageCache(_httpClientFactory.CreateClient());
					await cache.LoadCacheFromFileAsync();
					_cache = cache;
				}
			}
			finally
			{
				_lock.Release();
			}
		}

		return _cache!;
	}
}
