/*
 * Tests DRImageCache, which DRImageCacheFactory creates, and the static ImageTools helpers.
 * Picture encodes a blank SkiaSharp bitmap of a chosen size and format, giving real image bytes
 * whose size ImageTools can read back. Each cache test first writes or deletes the cache file in
 * FileSystem.CacheDirectory, so it starts from a known state, and it serves downloads from a
 * FakeServer.
 */
using System.Net;
using System.Text;
using DalviLin.Helpers;
using DalviLin.Services;
using Newtonsoft.Json;
using SkiaSharp;
using VelnoLio;

namespace DalviLin.Tests;

/// <summary>
/// DRImageCache and ImageTools.
/// </summary>
public class ImageTests : IClassFixture<PhoneFixture>
{
    static byte[] Picture(int width, int height, SKEncodedImageFormat format = SKEncodedImageFormat.Png)
    {
        using var bitmap = new SKBitmap(width, height);
        using var image = SKImage.FromBitmap(bitmap);
        return image.Encode(format, 90).ToArray();
    }

    [Fact]
    public async Task Cache_KeepsAtMost32EntriesWhenItLoadsItsFile()
    {
        // Forty entries, each one byte holding its own index, so every kept entry can be checked
        // against what was saved.
        var saved = Enumerable.Range(0, 40).ToDictionary(i => $"https://img.example/{i}.png", i => new byte[] { (byte)i });
        File.WriteAllText(Path.Combine(FileSystem.CacheDirectory, DRVariables.fileName_image_cache), JsonConvert.SerializeObject(saved));

        // Every path answers 404, so nothing in this test comes from downloads.
        var factory = new DRImageCacheFactory(new FakeServer(_ => new HttpResponseMessage(HttpStatusCode.NotFound)));
        // Not awaited, so the second CreateAsync starts while the first is still loading the file.
        var loading = factory.CreateAsync();
        // A second image asking while the file still loads gets the loaded cache too.
        var cache = await factory.CreateAsync();

        // The file held 40 entries and the loaded cache keeps 32. Both calls return the same
        // instance, and each kept entry still has its saved bytes.
        Assert.Equal(32, cache.drImageCache.Count);
        Assert.Same(await loading, cache);
        Assert.All(cache.drImageCache, entry => Assert.Equal(saved[entry.Key], entry.Value));
    }

    [Fact]
    public async Task Cache_SkipsFailedResponsesAndNonImagesAndShrinksOversizedImages()
    {
        // 600x400 gets shrunk and 100x50 stays as it is. The expected 280x186 is 600x400 scaled to
        // width 280: 400*280/600 = 186.67, kept as 186.
        byte[] small = Picture(100, 50), large = Picture(600, 400);
        var server = new FakeServer(path => path switch
        {
            "/small.png" => FakeServer.Ok(small),
            "/large.png" => FakeServer.Ok(large),
            "/text.png" => FakeServer.Ok(Encoding.UTF8.GetBytes("not a picture")),
            _ => new HttpResponseMessage(HttpStatusCode.NotFound)
        });
        // With no cache file, the cache starts empty.
        File.Delete(Path.Combine(FileSystem.CacheDirectory, DRVariables.fileName_image_cache));
        var cache = await new DRImageCacheFactory(server).CreateAsync();

        // A miss returns null at once. The download it starts is what puts small in the cache
        // before the later ImageGet.
        Assert.Null(await cache.ImageGet("https://img.example/small.png"));
        foreach (var name in new[] { "large", "text", "missing" })
            await cache.ImageSet($"https://img.example/{name}.png");

        Assert.Equal(small, await cache.ImageGet("https://img.example/small.png"));
        Assert.Equal(new System.Drawing.Size(280, 186), ImageTools.ImageSize(cache.drImageCache["https://img.example/large.png"]));
        // Only the two real pictures are kept. The text body fails the image check, and the 404
        // response is skipped.
        Assert.Equal(["https://img.example/large.png", "https://img.example/small.png"], cache.drImageCache.Keys.Order());
        await cache.ImageSet("https://img.example/small.png");
        // Four requests: small from the first ImageGet, then large, text and missing. Setting
        // small again, when it is already cached, fetches nothing.
        Assert.Equal(4, server.Requests);
    }

    [Fact]
    public void ImageTools_MeasureResizeToJpegAndKnowTheFormatSignatures()
    {
        Assert.Equal(new System.Drawing.Size(600, 400), ImageTools.ImageSize(Picture(600, 400)));
        // Bytes that are not an image measure as -1 by -1.
        Assert.Equal(new System.Drawing.Size(-1, -1), ImageTools.ImageSize([1, 2, 3, 4]));

        // 2000x1000 fitted into an 800x800 box keeps its aspect ratio and comes out as 800x400.
        byte[] resized = ImageTools.ImageResize(Picture(2000, 1000), 800, 800);
        Assert.Equal(new System.Drawing.Size(800, 400), ImageTools.ImageSize(resized));
        // FF D8 FF is the start of every JPEG file, so the resized picture is re-encoded as JPEG.
        Assert.Equal([0xFF, 0xD8, 0xFF], resized.Take(3));
        // Bytes that don't decode give null instead of throwing.
        Assert.Null(ImageTools.ImageResize([1, 2, 3], 10, 10));

        Assert.True(ImageTools.IsValidImage(Picture(2, 2, SKEncodedImageFormat.Jpeg)));
        Assert.True(ImageTools.IsValidImage(Picture(2, 2)));
        // A GIF or BMP header with nothing after it passes, so IsValidImage goes by the leading
        // bytes rather than by decoding.
        Assert.True(ImageTools.IsValidImage(Encoding.ASCII.GetBytes("GIF89a")));
        Assert.True(ImageTools.IsValidImage(Encoding.ASCII.GetBytes("BM....")));
        Assert.False(ImageTools.IsValidImage(Encoding.ASCII.GetBytes("<html>")));
        // Two bytes are too short to match the three-byte JPEG start.
        Assert.False(ImageTools.IsValidImage([0xFF, 0xD8]));
        // Null gives false rather than an exception.
        Assert.False(ImageTools.IsValidImage(null));
    }
}
