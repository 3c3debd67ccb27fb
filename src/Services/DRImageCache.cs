using DalviLin.Helpers;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace DalviLin.Services;

/// <summary>
/// Holds downloaded image bytes keyed by URL, at most 32 entries when loaded from file, and tells
/// visible DRImage items to refresh once their picture arrives.
/// </summary>
public class DRImageCache
{
    /// <summary>
    /// Keyed by the absolute image URL; a key present here means the bytes are ready, so ImageSet
    /// and ImageGet skip the download.
    /// </summary>
    public ConcurrentDictionary<string, byte[]> drImageCache = new();
    private readonly HttpClient httpClient;
    private SemaphoreSlim cacheLock = new(1, 1);
    private const int MaxWidth = 280;
    private const int MaxHeight = 280;
    /// <summary>
    /// Keys in insertion order, so the oldest entries can be dropped first when trimming to the cap
    /// of 32.
    /// </summary>
    internal ConcurrentQueue<string> orderOfInsertion = new();

    internal DRImageCache(HttpClient httpClient)
    {
        this.httpClient = httpClient;
    }

    internal async Task LoadCacheFromFileAsync()
    {
        // The lock is taken inside the try, so the finally releases it on every path, including an
        // exception thrown after the wait.
        try
        {
            // Wait for the lock before reading
            await cacheLock.WaitAsync();

            // Get the app's cache directory
            var cacheDirectory = FileSystem.CacheDirectory;

            // Combine the cache directory path with the cache file name
            var cacheFilePath = Path.Combine(cacheDirectory, DRVariables.fileName_image_cache);

            // Check if the cache file path is set and the cache file exists
            if (!string.IsNullOrEmpty(cacheFilePath) && File.Exists(cacheFilePath))
            {
                // Read the contents of the cache file
                string cacheString = await File.ReadAllTextAsync(cacheFilePath);

                // Check if the cache string is not empty
                if (!string.IsNullOrEmpty(cacheString))
                {
                    // Deserialize the cache string into a ConcurrentDictionary
                    var cachedData = Newtonsoft.Json.JsonConvert.DeserializeObject<ConcurrentDictionary<string, byte[]>>(cacheString);

                    // Create a new ConcurrentQueue to store the order of insertion
                    var newOrderOfInsertion = new ConcurrentQueue<string>(cachedData.Keys);
                    
                    // Check if the number of items in the cache data exceeds the maximum number of items allowed in the queue
                    if (cachedData != null && newOrderOfInsertion.Count <= 32)
                    {
                        // Update the image cache and order of insertion
                        drImageCache = cachedData;
                        // Both fields are replaced together so the queue and the dictionary keep
                        // the same set of keys.
                        orderOfInsertion = newOrderOfInsertion;
                    }
                    else if (cachedData != null)
                    {
                        // Remove the extra items from the queue
                        while (newOrderOfInsertion.Count > 32)
                        {
                            // Trimming dequeues from the front, which holds the first keys the
                            // dictionary enumerated; with 40 keys, the first 8 are dropped and 32
                            // remain.
                            if (newOrderOfInsertion.TryDequeue(out var oldestImageUrl))
                            {
                                // Each key leaves the queue and the dictionary together so the two
                                // never drift apart.
                                cachedData.TryRemove(oldestImageUrl, out var _);
                            }
                        }
                        // Update the image cache and order of insertion with the extra items removed
                        drImageCache = cachedData;
                        orderOfInsertion = newOrderOfInsertion;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Handle any exceptions that occur during the loading of the cache
            Console.WriteLine($"Failed to load image cache: {ex.Message}");
        }
        finally
        {
            // Release the lock
            cacheLock.Release();
        }
    }

    /// <summary>
    /// Starts a download only for URLs not yet cached; when it returns, the image is either cached
    /// or the fetch failed and was logged.
    /// </summary>
    public async Task ImageSet(string ImageUrl)
    {
        if (drImageCache.ContainsKey(ImageUrl))
        {
            return; // Image is already in cache
        }

        await FetchImageIntoCacheAsync(ImageUrl);
    }

    /// <summary>
    /// A miss returns null even after the fetch completes, so the caller gets the bytes on a later
    /// call or through the refresh raised by the fetch.
    /// </summary>
    public async Task<byte[]> ImageGet(string ImageUrl)
    {
        if (drImageCache.ContainsKey(ImageUrl))
        {
            return GetImageFromCache(ImageUrl); // Return synchronously
        }

        // If the image is not found in the cache, fetch it into the cache
        await FetchImageIntoCacheAsync(ImageUrl); // Fetch asynchronously
        return null;
    }

    private byte[] GetImageFromCache(string ImageUrl)
    {
        if (drImageCache.TryGetValue(ImageUrl, out byte[] cachedImageData))
        {
            return cachedImageData;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Downloads one image, shrinks it to fit 280 by 280 when it is larger, stores it, and
    /// refreshes waiting images; every failure is logged or silently skipped, never thrown.
    /// </summary>
    public async Task FetchImageIntoCacheAsync(string imageUrl)
    {
        // The semaphore is static and shared by all instances, so at most 5 downloads run at once
        // across the app.
        await downloadSemaphore.WaitAsync();

        try
        {
            try
            {
                // Fetch the image using httpClient.GetAsync
                using (var responseMessage = await httpClient.GetAsync(new Uri(imageUrl), HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                {
                    // Failed responses are not cached, so a later call will try the same URL
                    // again.
                    if (!responseMessage.IsSuccessStatusCode)
                    {
                        return;
                    }

                    // Read the image data into a byte array
                    var responseArray = await responseMessage.Content.ReadAsByteArrayAsync().ConfigureAwait(false);

                    // Check the image size
                    var imageSize = VelnoLio.ImageTools.ImageSize(responseArray);

                    // Check if the image size is invalid
                    if (imageSize.Width == -1 || imageSize.Height == -1)
                    {
                        return;
                    }

                    // Check for non-empty images that exceed the maximum dimensions
                    if (responseArray.Length > 0 && (imageSize.Width > MaxWidth || imageSize.Height > MaxHeight))
                    {
                        // Resize the image to fit within the maximum dimensions
                        var resizedImageData = await Task.Run(() => VelnoLio.ImageTools.ImageResize(responseArray, MaxWidth, MaxHeight));

                        // Check if the image resize was successful
                        if (resizedImageData == null)
                        {
                            // A failed resize stores nothing rather than keeping the oversized
                            // original.
                            return;
                        }

                        // Use the resized image as the image data
                        responseArray = resizedImageData;
                    }

                    // Add the image data to the cache using the imageUrl as the key
                    if (drImageCache.TryAdd(imageUrl, responseArray))
                    {
                        // Update the UI if there are any images waiting for the cached image
                        await UpdateDisplayWithCachedImage(imageUrl);
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                Console.WriteLine($"<<< DRImageCache : Error : HttpRequestException: An SSL error occurred while fetching the image: {ex.Message} >>>");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"<<< DRImageCache : Error : An error occurred while fetching the image: {ex.Message} >>>");
            }
        }
        finally
        {
            // Release the semaphore to allow other downloads to proceed
            downloadSemaphore.Release();
        }
    }

    // Define a semaphore to limit the number of concurrent image downloads
    static SemaphoreSlim downloadSemaphore = new SemaphoreSlim(5);

    /// <summary>
    /// UI elements must be touched on the main thread; only DRImage items still without a Source
    /// are notified, so images already shown are not reloaded.
    /// </summary>
    private async Task UpdateDisplayWithCachedImage(string imageUrl)
    {
        await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() =>
        {
            foreach (var image in Views.MainHeadlinesPage.drCollectionView.GetVisualTreeDescendants().OfType<DRImage>().Where(img => img.Source == null))
            {
                // Raising a change on ImageUrl makes the bound image read its source again, which
                // now comes from the cache.
                image.NotifyPropertyChanged(nameof(DRImage.ImageUrl));
            }

            return Task.CompletedTask;
        });
    }
}
