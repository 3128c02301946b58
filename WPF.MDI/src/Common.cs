using System;
using System.Drawing;

namespace WPF.MDI
{
    /// <summary>Screen scale of the primary display, for converting between device pixels and WPF units.</summary>
    public static class Common
    {
        /// <summary>Device pixels per WPF unit (1.25 at 120 dpi).</summary>
        public static double GetScreenScale1()
        {
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                return graphics.DpiX / 96.0;
            }
        }

        /// <summary>WPF units per device pixel (0.8 at 120 dpi).</summary>
        public static double GetScreenScale2()
        {
            return 1.0 / GetScreenScale1();
        }
    }
}
