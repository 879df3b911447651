/*
 * Resizes images while keeping their aspect ratio. NewImage fits an image inside a fixed canvas,
 * centred on white, and returns the new image. AdjustPhoto reads a file, picks a target size from
 * the given width and height (either may be zero to let the other decide), draws the scaled
 * picture onto a white canvas and saves it as JPEG at quality 100. All sizes use integer
 * arithmetic, so scaled dimensions are truncated downward.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace EvnoLin.Common
{
    /// <summary>
    /// 图片按比例缩放居中
    /// </summary>
    public static class ImageDeal
    {
        //计算图片比例居中
        public static System.Drawing.Image NewImage(System.Drawing.Image image, int width, int height)
        {
            int widths;
            int heights;
            int x = 0;
            int y = 0;
            double ratio;

            // The smaller of the two scale factors is used so both sides fit: 400 by 200 into 100
            // by 100 gives factors 0.25 and 0.5, so 0.25 is chosen.
            if ((double)width / image.Width < (double)height / image.Height)
            {
                ratio = (double)width / image.Width;
            }
            else
            {
                ratio = (double)height / image.Height;
            }

            widths = (int)(image.Width * ratio);
            heights = (int)(image.Height * ratio);
            // Leftover space is split evenly: the example above draws 100 by 50 at x 0, y 25,
            // leaving white bands above and below.
            x = (width - widths) / 2;
            y = (height - heights) / 2;

            // The canvas is always exactly width by height; the source image is not disposed here
            // and the caller owns the returned image.
            Image newImage = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(newImage))
            {
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.Clear(Color.White);
                g.DrawImage(image, new Rectangle(x, y, widths, heights));
            }

            return newImage;
        }  

        /// <summary>
        /// 图片按比例缩放
        /// </summary>
        /// <param name="originalPath">原图片路径</param>
        /// <param name="toFilePath">保存图片路径</param>
        /// <param name="toWidth">指定缩略的大小。当为0时将按长和高来计算大小。</param>
        /// <param name="toHeight">指定缩略的大小。当大于0时先按长来计算。</param>
        public static void AdjustPhoto(string originalPath, string toFilePath, int toWidth, int toHeight)
        {
            int targetWidth = toWidth;
            int targetHeight = toHeight;
            Image originalImage = Image.FromFile(originalPath);

            //比较，确定下面用的是图片的宽高还是预设的宽高。
            if (originalImage.Width < toWidth && originalImage.Height < toHeight)
            {
                using (originalImage)
                {
                    originalImage.Save(toFilePath);
                }
                return;
            }

            int x;
            int y;
            int ow;
            int oh;

            if (toHeight > 0)
            {
                if (toWidth > 0)
                {
                    //当宽和高都大于0是，判断是原图是长大还是宽大，判断是不是宽高比例大于toWidth和toHeight的比例
                    if (originalImage.Width > toWidth && originalImage.Height > toHeight)
                    {
                        ow = toWidth;
                        oh = (toWidth * originalImage.Height) / originalImage.Width;

                        // If the width-fitted height is still too tall, height is fitted instead
                        // and the picture is centred horizontally.
                        if (oh > toHeight)
                        {
                            oh = toHeight;
                            ow = (toHeight * originalImage.Width) / originalImage.Height;
                            x = (toWidth - ow) / 2;
                            y = 0;
                        }
                        else
                        {
                            x = 0;
                            y = (toHeight - oh) / 2;
                        }
                    }
                    else if (originalImage.Width > toWidth)
                    {
                        ow = toWidth;
                        oh = (toWidth * originalImage.Height) / originalImage.Width;
                        x = 0;
                        y = (toHeight - oh) / 2;
                    }
                    else if (originalImage.Height > toHeight)
                    {
                        oh = toHeight;
                        ow = (toHeight * originalImage.Width) / originalImage.Height;
                        x = (toWidth - ow) / 2;
                        y = 0;
                    }
                    else
                    {
                        // Reached when neither side exceeds its target but not both are smaller,
                        // such as an equal side; the picture keeps its size and is centred.
                        ow = originalImage.Width;
                        oh = originalImage.Height;
                        x = (toWidth - ow) / 2;
                        y = (toHeight - oh) / 2;
                    }
                }
                else
                {
                    //宽为0，高不为0；判断原图是宽大还是高大，如果高大的话使用高来进行判断
                    if (originalImage.Height > targetHeight)
                    {
                        //用目标高 除以 原始高 乘以原始宽
                        toWidth = (toHeight * originalImage.Width) / originalImage.Height;
                        x = 0;
                        y = 0;
                        ow = toWidth;
                        oh = toHeight;
                    }
                    else
                    {
                        x = 0;
                        y = 0;
                        ow = originalImage.Width;
                        oh = originalImage.Height;
                        // An original no taller than the target keeps its own size, and the canvas
                        // shrinks to match.
                        toWidth = originalImage.Width;
                        toHeight = originalImage.Height;
                    }
                }
            }
            else
            {
                if (originalImage.Width > targetWidth)
                {
                    // With no height target the canvas height follows the aspect ratio: width 100
                    // and a 400 by 200 original give 100 by 50.
                    toHeight = (toWidth * originalImage.Height) / originalImage.Width;
                    x = 0;
                    y = 0;
                    ow = toWidth;
                    oh = toHeight;
                }
                else
                {
                    x = 0;
                    y = 0;
                    ow = originalImage.Width;
                    oh = originalImage.Height;
                    toWidth = originalImage.Width;
                    toHeight = originalImage.Height;
                }
            }

            using (originalImage)
            using (Bitmap toBmp = new Bitmap(toWidth, toHeight))
            using (Graphics g = Graphics.FromImage(toBmp))
            {
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.Clear(Color.White);
                // The whole source rectangle is scaled into the ow by oh area at x, y; any
                // uncovered canvas stays white.
                g.DrawImage(originalImage, new Rectangle(x, y, ow, oh), 0, 0, originalImage.Width, originalImage.Height, GraphicsUnit.Pixel);

                //以下代码为保存图片时，设置压缩质量
                long[] aqualitys = new long[1];
                aqualitys[0] = 100L;
                EncoderParameters encoderParams = new EncoderParameters();
                EncoderParameter quality = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, aqualitys);
                encoderParams.Param[0] = quality;
                ImageCodecInfo[] arrayIci = ImageCodecInfo.GetImageEncoders();
                ImageCodecInfo jpegCodecInfo = null;
                for (int i = 0; i < arrayIci.Length; i++)
                {
                    // The encoder is chosen by its format description, and the file is written as
                    // JPEG whatever extension toFilePath has.
                    if (arrayIci[i].FormatDescription.Equals("JPEG"))
                    {
                        jpegCodecInfo = arrayIci[i];
                        break;
                    }
                }
                // Without a JPEG encoder nothing is saved and no error is raised.
                if (jpegCodecInfo != null)
                {
                    toBmp.Save(toFilePath, jpegCodecInfo, encoderParams);
                }
            }
        }
    }
}
