/*
 * Scales an image read from a stream into a new bitmap. In mode W the height follows the source
 * aspect ratio, and the height passed in is ignored.
 */
using System.Drawing;
using System.IO;

namespace BraraVik.Drawing
{
    /// <summary>
    /// 图片处理
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// 缩放方式
        /// </summary>
        public enum ResizeMode
        {
            /// <summary>
            /// 指定宽，高按比例
            /// </summary>
            W
        }

        /// <summary>
        /// 生成缩略图
        /// </summary>
        public static Image MakeThumbnail(Stream src, int width, int height, ResizeMode mode)
        {
            using (var original = Image.FromStream(src))
            {
                if (mode == ResizeMode.W)
                {
                    // Multiplying before dividing keeps integer precision: 800x600 scaled to width
                    // 200 gives 600*200/800 = 150.
                    height = original.Height * width / original.Width;
                }
                var thumbnail = new Bitmap(width, height);
                using (var g = Graphics.FromImage(thumbnail))
                {
                    g.DrawImage(original, 0, 0, width, height);
                }
                // The caller owns and must dispose the returned bitmap; the source image is
                // disposed here after it has been drawn.
                return thumbnail;
            }
        }
    }
}
