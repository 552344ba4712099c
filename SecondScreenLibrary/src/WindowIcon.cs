/*
 * Turns a window's icon, or an image file path, into a WPF BitmapImage. The window variants try
 * three sources in order and stop at the first non-zero handle: the window's WM_GETICON reply, the
 * icon stored on the window class, and the WM_QUERYDRAGICON reply. The handle is wrapped, cloned
 * and drawn into a Bitmap, which is saved as PNG into memory and loaded as a BitmapImage.
 * Conversion failures are caught and give null, or an unloaded image from BitmapToBitmapImage,
 * instead of an exception.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace SecondScreenLibrary
{
    class WindowIcon
    {
        /// <summary>
        /// Windows message and class-index constants passed to the user32 calls below.
        /// </summary>
        private const uint WM_GETICON = 0x007F;
        private const int GCL_HICONSM = -34;
        private const int GCL_HICON = -14;
        /// <summary>
        /// wParam values for WM_GETICON: 0 asks for the small icon and 1 for the big one.
        /// </summary>
        static UIntPtr ICON_SMALL = (UIntPtr)0;
        static UIntPtr ICON_BIG = (UIntPtr)1;
        private const uint WM_QUERYDRAGICON = 0x0037;

        [Flags]
        public enum SendMessageTimeoutFlags : uint
        {
            SMTO_NORMAL = 0x0,
            SMTO_BLOCK = 0x1,
            SMTO_ABORTIFHUNG = 0x2,
            SMTO_NOTIMEOUTIFNOTHUNG = 0x8
        }

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam, SendMessageTimeoutFlags fuFlags, uint uTimeout, out IntPtr lpdwResult);

        /// <summary>
        /// GetClassLong is the 32-bit entry point; GetClassLongPtr is exported by user32 only on
        /// 64-bit Windows, hence the two imports.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetClassLong")]
        public static extern uint GetClassLongPtr32(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "GetClassLongPtr")]
        public static extern IntPtr GetClassLongPtr64(IntPtr hWnd, int nIndex);

        public static IntPtr GetClassLongPtr(IntPtr hWnd, int nIndex)
        {
            try
            {
                // IntPtr.Size is 8 in a 64-bit process, which selects the pointer-sized call; a
                // 32-bit process widens the uint result into an IntPtr.
                if (IntPtr.Size > 4)
                {
                    return GetClassLongPtr64(hWnd, nIndex);
                }
                else
                {
                    return new IntPtr(GetClassLongPtr32(hWnd, nIndex));
                }
            }
            catch (Exception ex)
            {
            }
            // An exception, such as a missing entry point, gives IntPtr.Zero, which the icon
            // methods treat as no icon from this source.
            return IntPtr.Zero;
        }

        /// <summary>
        /// 获得窗口的小图标
        /// </summary>
        /// <param name="hWnd"></param>
        /// <returns></returns>
        public static BitmapImage GetWindowIcon(IntPtr hWnd)
        {
            IntPtr ptr = IntPtr.Zero;
            // SMTO_ABORTIFHUNG with a 1000 ms timeout keeps a hung window from blocking the
            // caller; the return value is ignored and only ptr is checked.
            SendMessageTimeout(hWnd, WM_GETICON, ICON_SMALL, IntPtr.Zero, SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, 1000, out ptr);

            if (ptr == IntPtr.Zero)
            {
                ptr = GetClassLongPtr(hWnd, GCL_HICONSM);
            }
            if (ptr == IntPtr.Zero)
            {
                // WM_QUERYDRAGICON is the last source tried before giving up with null.
                SendMessageTimeout(hWnd, WM_QUERYDRAGICON, UIntPtr.Zero, IntPtr.Zero, SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, 1000, out ptr);
            }

            if (ptr == IntPtr.Zero)
                return null;

            System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(ptr);
            // The handle belongs to the window or its class, so it is not destroyed here. The
            // bitmap is built from the clone, which owns a copy, and both are freed afterwards.
            System.Drawing.Icon newIcon = (System.Drawing.Icon)icon.Clone();
            BitmapImage bmpSRC = null;

            try
            {
                // ToBitmap draws the icon into a new Bitmap, which is disposed once its PNG copy
                // has been loaded into the BitmapImage.
                using (Bitmap bitmap = newIcon.ToBitmap())
                    bmpSRC = BitmapToBitmapImage(bitmap);
            }
            catch
            {
            }
            finally
            {
                newIcon.Dispose();
                icon.Dispose();
            }
            return bmpSRC;
        }

        /// <summary>
        /// An invalid path or a load failure returns null instead of throwing.
        /// </summary>
        public static BitmapImage GetIcon(string path)
        {
            try
            {
                return getBitmapImageFromUri(new Uri(path));
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// 获得窗口的大图标
        /// </summary>
        /// <param name="hWnd"></param>
        /// <returns></returns>
        public static BitmapImage GetWindowBigIcon(IntPtr hWnd)
        {
            IntPtr ptr = IntPtr.Zero;
            // Same three-step lookup as GetWindowIcon, but asking for the big icon and reading
            // class index GCL_HICON.
            SendMessageTimeout(hWnd, WM_GETICON, ICON_BIG, IntPtr.Zero, SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, 1000, out ptr);

            if (ptr == IntPtr.Zero)
            {
                ptr = GetClassLongPtr(hWnd, GCL_HICON);
            }
            if (ptr == IntPtr.Zero)
            {
                SendMessageTimeout(hWnd, WM_QUERYDRAGICON, UIntPtr.Zero, IntPtr.Zero, SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, 1000, out ptr);
            }

            if (ptr == IntPtr.Zero)
                return null;

            System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(ptr);
            // As in GetWindowIcon, only the clone is drawn from and both wrappers are disposed in
            // finally.
            System.Drawing.Icon newIcon = (System.Drawing.Icon)icon.Clone();
            BitmapImage bmpSRC = null;

            try
            {
                using (Bitmap bitmap = newIcon.ToBitmap())
                    bmpSRC = BitmapToBitmapImage(bitmap);
            }
            catch
            {
            }
            finally
            {
                newIcon.Dispose();
                icon.Dispose();
            }
            return bmpSRC;
        }


        public static BitmapImage BitmapToBitmapImage(Bitmap bitmap)
        {
            BitmapImage bitmapImage = new BitmapImage();
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // Save leaves the stream positioned at its end, so the position is reset
                    // before WPF reads it.
                    bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    ms.Position = 0;
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = ms;
                    // OnLoad makes EndInit read all data while the stream is still open, so the
                    // image stays usable after the using block disposes the stream.
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.EndInit();
                }
            }
            catch(Exception ex)
            {
            }
            // When saving or decoding throws, the BitmapImage created at the start is still
            // returned, not null.
            return bitmapImage;
        }

        private static BitmapImage getBitmapImageFromUri(Uri uri)
        {
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.UriSource = uri;
            // OnLoad reads the file during EndInit so no file handle stays open; exceptions here
            // propagate to GetIcon.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.EndInit();

            return bitmapImage;
        }
    }
}
