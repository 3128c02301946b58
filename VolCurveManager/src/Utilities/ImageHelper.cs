/*
 * Loads a bitmap packed into the VolCurveManager assembly from a path relative to that assembly's
 * root.
 */
using System;
using System.Windows.Media.Imaging;

namespace VolCurveManager.Utilities
{
    /// <summary>
    /// 圖片的輔助類別
    /// </summary>
    internal static class ImageHelper
    {
        /// <summary>
        /// 取得圖片
        /// </summary>
        /// <param name="strImagePath">來源路徑</param>
        public static BitmapImage GetImageSouce(string strImagePath)
        {
            BitmapImage ImageSouce = new BitmapImage();
            try
            {
                ImageSouce.BeginInit();
                // strImagePath is relative to the assembly root, for example "Images/icon.png". An
                // invalid path ends in the catch, and the object is still returned, so callers
                // always get a non-null value.
                ImageSouce.UriSource = new Uri("pack://application:,,,/VolCurveManager;Component/" + strImagePath, UriKind.Absolute);
                ImageSouce.EndInit();
            }
            catch (System.Exception) { }

            return ImageSouce;
        }
    }
}
