/*
 * Keeps a static in-memory table of image sizes and derives display sizes from it. Init seeds two
 * known entries. Preload asks FFImageLoading for any image not yet in the table and, once that
 * load succeeds, appends its original width and height. NewSize looks the image up through
 * ImageInfo and scales it to a share of the screen width while keeping its aspect ratio.
 */
using FFImageLoading;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DalviLin
{
    public static class DRImageSizes
    {
        public static List<ImageSize> images = new List<ImageSize>();
        public static ImageSize imageSizeDefault = new ImageSize
        {
            src = "",
            origW = 300,
            origH = 300
        };

        /// <summary>
        /// Only an src with no recorded entry starts a load, because the fallback entry's src is
        /// empty. The size is recorded in the Success callback after the load finishes, so calls
        /// made before then still get the default. The catch only sees exceptions thrown while the
        /// load is being set up.
        /// </summary>
        public static void Preload(string src)
        {
            if (string.IsNullOrEmpty(ImageInfo(src).src))
            {
                try
                {
                    ImageService.Instance
                        .LoadUrl(src)
                        .Success((info, loadingResult) =>
                        {
                            images.Add(new ImageSize()
                            {
                                src = src,
                                origW = info.OriginalWidth,
                                origH = info.OriginalHeight
                            });
                        })
                        .Preload()
                        .TryLoadFromMemoryCacheAsync();
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("Preload error: " + ex.Message + Environment.NewLine + ex.InnerException);
                }
            }
        }

        /// <summary>
        /// Returns the first entry whose src equals the argument exactly, and imageSizeDefault
        /// (300x300) when none matches or the loop throws.
        /// </summary>
        public static ImageSize ImageInfo(string src)
        {
            ImageSize imgInfo = imageSizeDefault;
            try
            {
                foreach (var img in DRImageSizes.images)
                {
                    if (img.src.Equals(src))
                    {
                        imgInfo = img;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("ImageInfo error: " + ex.Message + Environment.NewLine + ex.InnerException);
            }
            return imgInfo;
        }

        /// <summary>
        /// Width is three quarters of the screen in device-independent units, nine tenths for
        /// section "main", or a flat 150 for any src containing siren.gif. Height keeps the
        /// recorded ratio. For example, 1080 px at scale 2.625 is about 411.4, so "main" gets a
        /// width of 370, and a 610x85 image gets floor(370*85/610) = 51. An unrecorded image falls
        /// back to 300x300 and comes out square. Only newW and newH are set on the result.
        /// </summary>
        public static ImageSize NewSize(string src, string currentSection)
        {
            double newW, newH, origW, origH;
            var screenPixelSize = Device.Info.PixelScreenSize;
            double screenWidth = screenPixelSize.Width / Device.Info.ScalingFactor;
            newW = Math.Floor(screenWidth * 0.75);
            double newW2 = Math.Floor(screenWidth * 0.9);

            ImageSize imgInfo = ImageInfo(src);
            origW = imgInfo.origW;
            origH = imgInfo.origH;
            if (src.Contains("siren.gif"))
            {
                newW = 150;
            }
            else
            {
                newW = currentSection.Equals("main") ? newW2 : newW;
            }
            // A recorded width of zero makes this decimal division throw DivideByZeroException.
            decimal ratio = Convert.ToDecimal(origH) / Convert.ToDecimal(origW);
            newH = Convert.ToDouble(Math.Floor(Convert.ToDecimal(newW) * ratio));

            var sizeInfo = new ImageSize()
            {
                newW = newW,
                newH = newH
            };
            return sizeInfo;
        }

        /// <summary>
        /// Seeds these two sizes so they resolve without a load. Matching is exact, so the siren
        /// entry only serves that full URL.
        /// </summary>
        public static void Init()
        {
            images.Add(new ImageSize()
            {
                src = "/i/logo9.gif",
                origW = 610,
                origH = 85
            });
            images.Add(new ImageSize()
            {
                src = "https://www.news-site.example/siren.gif",
                origW = 150,
                origH = 150
            });
        }
    }
}
