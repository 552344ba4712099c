/*
 * Declares the gdi32 functions used for screen capture and gamma control, and the RAMP struct they
 * pass. When marshaled, RAMP lays out three 256-entry ushort arrays inline, red then green then
 * blue, which is the shape the gamma ramp functions read and write, one output value per input
 * level.
 */
using System;
using System.Runtime.InteropServices;


namespace SelsaRio.ScenaMax
{
    public static class GdiAPIs
    {
        ///<summary>
        /// RAMP for the desktop
        ///</summary>
        public struct RAMP
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public ushort[] Red;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public ushort[] Green;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public ushort[] Blue;

            /// <summary>
            /// The int argument is unused; this constructor allocates all three arrays at the size
            /// the marshaler expects.
            /// </summary>
            public RAMP(int init = 0)
            {
                Red = new ushort[256];
                Green = new ushort[256];
                Blue = new ushort[256];
            }

            /// <summary>
            /// A copy with arrays of its own: a plain struct copy shares them with the original.
            /// </summary>
            public RAMP Copy()
            {
                return new RAMP { Red = (ushort[])Red.Clone(), Green = (ushort[])Green.Clone(), Blue = (ushort[])Blue.Clone() };
            }
        }

        ///<summary>
        /// DLL import for GDI
        ///</summary>
        [DllImport("gdi32.dll", EntryPoint = "SetDeviceGammaRamp")]
        public static extern bool SetDeviceGammaRamp(IntPtr hDC, ref RAMP lpRamp);

        [DllImport("gdi32.dll", EntryPoint = "GetDeviceGammaRamp")]
        public static extern bool GetDeviceGammaRamp(IntPtr hDC, ref RAMP lpRamp);

        [DllImport("gdi32.dll", EntryPoint = "CreateBitmap")]
        public static extern IntPtr CreateBitmap(int width, int height, uint planes, uint bitCount, byte[] lpvBits);

        [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleDC")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hSrcDC);

        [DllImport("gdi32.dll", EntryPoint = "DeleteDC")]
        public static extern bool DeleteDC(IntPtr hDC);

        [DllImport("gdi32.dll", EntryPoint = "SelectObject")]
        public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObj);

        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        public static extern bool DeleteObject(IntPtr hObj);

        [DllImport("gdi32.dll", EntryPoint = "BitBlt")]
        public static extern bool BitBlt(IntPtr hDestDC, int destX, int destY, int width, int height, IntPtr hSrcDC, int srcX, int srcY, uint dwRop);

        /// <summary>
        /// Copies up to cbBuffer bytes of the bitmap into lpvBits, which [Out] marks for copying
        /// back to the caller.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "GetBitmapBits")]
        public static extern bool GetBitmapBits(IntPtr hBmp, uint cbBuffer, [Out] byte[] lpvBits);

        [DllImport("gdi32.dll", EntryPoint = "SetBitmapBits")]
        public static extern bool SetBitmapBits(IntPtr hBmp, uint cbBuffer, byte[] lpvBits);

        /// <summary>
        /// AdjustHdr passes only a device name here, with driver and output null.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "CreateDC")]
        public static extern IntPtr CreateDC(string lpszDriver, string lpszDevice, string lpszOutput, IntPtr lpInitData);
        /// <summary>
        /// BitBlt raster operation for a straight source copy.
        /// </summary>
        public const uint SRCCOPY = 0x00CC0020;
    }
}
