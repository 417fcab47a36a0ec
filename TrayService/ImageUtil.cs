/*
 * Reads the screen DPI and turns a DPI into a scale factor against the 96 DPI baseline.
 */
using System;
using System.Drawing;
using TrustStampLib;

namespace TrustReader
{
    public static class ImageUtil
    {
        //获取屏幕DPI
        public static void SystemDpi(ref int dpix, ref int dpiy)
        {
            try
            {
                using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                {
                    dpix = (int)graphics.DpiX;
                    dpiy = (int)graphics.DpiY;
                }
            }
            catch (Exception ex)
            {
                // On failure dpix and dpiy keep the caller's values.
                SystemLogger.Log("SystemDpi", ex);
            }
        }

        //获取相对96DPI的缩放比例
        public static float Scaling(int dpi)
        {
            // For example, 144 gives 1.5.
            return dpi / 96f;
        }
    }
}
