using Microsoft.Win32;
using SecondScreenLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GamingOSDLiteLibrary.Display
{
    /// <summary>
    /// Reads and changes the display modes of the monitors, each named by its friendly name from
    /// DisplayUtil.Query(). Every setter changes a display only when the asked mode differs from
    /// the current one, and raises OnSet only after a successful change.
    /// </summary>
    public static class DisplayManager
    {
        /// <summary>
        /// The values of dmDisplayOrientation, in the order of the orientation list.
        /// </summary>
        public enum RotateMode
        {
            DMDO_DEFAULT = 0,
            DMDO_90 = 1,
            DMDO_180 = 2,
            DMDO_270 = 3
        }

        /// <summary>
        /// DEVMODEW with the display members in the printer/display union.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public ushort dmSpecVersion;
            public ushort dmDriverVersion;
            public ushort dmSize;
            public ushort dmDriverExtra;
            public uint dmFields;
            public int dmPositionX;
            public int dmPositionY;
            public uint dmDisplayOrientation;
            public uint dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public ushort dmLogPixels;
            public uint dmBitsPerPel;
            public uint dmPelsWidth;
            public uint dmPelsHeight;
            public uint dmDisplayFlags;
            public uint dmDisplayFrequency;
            public uint dmICMMethod;
            public uint dmICMIntent;
            public uint dmMediaType;
            public uint dmDitherType;
            public uint dmReserved1;
            public uint dmReserved2;
            public uint dmPanningWidth;
            public uint dmPanningHeight;
        }

        /// <summary>
        /// The primary screen's current mode.
        /// </summary>
        public class CurrentSettings
        {
            public uint Width { get; set; }
            public uint Height { get; set; }
            public uint BitCount { get; set; }
            public RotateMode Orientation { get; set; }
            public uint Frequency { get; set; }
            public uint Flag { get; set; }
        }

        private const int ENUM_CURRENT_SETTINGS = -1;
        private const uint CDS_UPDATEREGISTRY = 0x00000001;
        private const int DISP_CHANGE_SUCCESSFUL = 0;
        private const uint DM_DISPLAYORIENTATION = 0x00000080;
        private const uint DM_BITSPERPEL = 0x00040000;
        private const uint DM_PELSWIDTH = 0x00080000;
        private const uint DM_PELSHEIGHT = 0x00100000;
        private const uint DM_DISPLAYFLAGS = 0x00200000;
        private const uint DM_DISPLAYFREQUENCY = 0x00400000;
        private const uint DM_MODE = DM_BITSPERPEL | DM_PELSWIDTH | DM_PELSHEIGHT | DM_DISPLAYFLAGS | DM_DISPLAYFREQUENCY;

        private const string DesktopKey = @"Control Panel\Desktop";
        /// <summary>
        /// LogPixels for 100%, 125%, 150%, 175% and 200%, the order of the DPI list.
        /// </summary>
        private static readonly int[] dpiValues = { 96, 120, 144, 168, 192 };

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool EnumDisplaySettings(string lpszDeviceName, int iModeNum, ref DEVMODE lpDevMode);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int ChangeDisplaySettingsEx(string lpszDeviceName, ref DEVMODE lpDevMode, IntPtr hwnd, uint dwflags, IntPtr lParam);

        /// <summary>
        /// Raised after a setter has changed a display.
        /// </summary>
        public static event EventHandler OnSet;

        /// <summary>
        /// GDI device name to the mode it had when last saved.
        /// </summary>
        private static Dictionary<string, DEVMODE> savedSettings;

        static DisplayManager()
        {
            SaveDisplaySetting();
        }

        public static CurrentSettings GetCurrentSettings()
        {
            var mode = GetCurrentMode(Screen.PrimaryScreen.DeviceName);
            return new CurrentSettings
            {
                Width = mode.dmPelsWidth,
                Height = mode.dmPelsHeight,
                BitCount = mode.dmBitsPerPel,
                Orientation = (RotateMode)mode.dmDisplayOrientation,
                Frequency = mode.dmDisplayFrequency,
                Flag = mode.dmDisplayFlags
            };
        }

        public static List<string> GetDisplayFriendNameList()
        {
            return DisplayUtil.Query().Values.ToList();
        }

        /// <summary>
        /// "W x H" for every mode of the monitor in its current orientation, largest first.
        /// </summary>
        public static List<string> GetDisplayResolution(string friendName)
        {
            return GetModes(ToDeviceName(friendName))
                .OrderByDescending(m => m.dmPelsWidth).ThenByDescending(m => m.dmPelsHeight)
                .Select(m => m.dmPelsWidth + " x " + m.dmPelsHeight)
                .Distinct().ToList();
        }

        /// <summary>
        /// (frequency, display flags) of the modes at the current resolution and bit depth.
        /// </summary>
        public static List<Tuple<string, string>> GetDisplayRefreshRate(string friendName)
        {
            string device = ToDeviceName(friendName);
            var current = GetCurrentMode(device);
            return GetModes(device)
                .Where(m => m.dmPelsWidth == current.dmPelsWidth && m.dmPelsHeight == current.dmPelsHeight && m.dmBitsPerPel == current.dmBitsPerPel)
                .OrderByDescending(m => m.dmDisplayFrequency)
                .Select(m => new Tuple<string, string>(m.dmDisplayFrequency.ToString(), m.dmDisplayFlags.ToString()))
                .Distinct().ToList();
        }

        /// <summary>
        /// The bit depths offered at the current resolution.
        /// </summary>
        public static List<string> GetDisplayBitCounts(string friendName)
        {
            string device = ToDeviceName(friendName);
            var current = GetCurrentMode(device);
            return GetModes(device)
                .Where(m => m.dmPelsWidth == current.dmPelsWidth && m.dmPelsHeight == current.dmPelsHeight)
                .Select(m => m.dmBitsPerPel).Distinct().OrderByDescending(b => b)
                .Select(b => b.ToString()).ToList();
        }

        public static DEVMODE GetDisplaySettings(string friendName)
        {
            return GetCurrentMode(ToDeviceName(friendName));
        }

        /// <summary>
        /// Keeps the current refresh rate when the new resolution offers it, otherwise takes the
        /// highest one offered.
        /// </summary>
        public static void SetDisplayResolution(string friendName, string resolution)
        {
            string device = ToDeviceName(friendName);
            var current = GetCurrentMode(device);
            var size = resolution.Split('x');
            uint width = uint.Parse(size[0].Trim());
            uint height = uint.Parse(size[1].Trim());
            if (width == current.dmPelsWidth && height == current.dmPelsHeight)
            {
                return;
            }
            var modes = GetModes(device)
                .Where(m => m.dmPelsWidth == width && m.dmPelsHeight == height && m.dmBitsPerPel == current.dmBitsPerPel)
                .OrderByDescending(m => m.dmDisplayFrequency == current.dmDisplayFrequency)
                .ThenByDescending(m => m.dmDisplayFrequency).ToList();
            if (modes.Count == 0)
            {
                return;
            }
            current.dmPelsWidth = width;
            current.dmPelsHeight = height;
            current.dmDisplayFrequency = modes[0].dmDisplayFrequency;
            current.dmDisplayFlags = modes[0].dmDisplayFlags;
            Apply(device, current, DM_MODE, true);
        }

        public static void SetDisplayRefreshrate(string friendName, string frequency, string flags)
        {
            string device = ToDeviceName(friendName);
            var current = GetCurrentMode(device);
            uint newFrequency = uint.Parse(frequency);
            uint newFlags = uint.Parse(flags);
            if (newFrequency == current.dmDisplayFrequency && newFlags == current.dmDisplayFlags)
            {
                return;
            }
            current.dmDisplayFrequency = newFrequency;
            current.dmDisplayFlags = newFlags;
            Apply(device, current, DM_DISPLAYFREQUENCY | DM_DISPLAYFLAGS, true);
        }

        public static void SetBitCount(string friendName, uint bitCount)
        {
            string device = ToDeviceName(friendName);
            var current = GetCurrentMode(device);
            if (bitCount == current.dmBitsPerPel)
            {
                return;
            }
            current.dmBitsPerPel = bitCount;
            Apply(device, current, DM_BITSPERPEL, true);
        }

        /// <summary>
        /// Width and height swap when turning between landscape (0, 180) and portrait (90, 270).
        /// </summary>
        public static void RotateDisplay(string friendName, RotateMode mode)
        {
            string device = ToDeviceName(friendName);
            var current = GetCurrentMode(device);
            if ((uint)mode == current.dmDisplayOrientation)
            {
                return;
            }
            if ((current.dmDisplayOrientation + (uint)mode) % 2 == 1)
            {
                uint width = current.dmPelsWidth;
                current.dmPelsWidth = current.dmPelsHeight;
                current.dmPelsHeight = width;
            }
            current.dmDisplayOrientation = (uint)mode;
            Apply(device, current, DM_DISPLAYORIENTATION | DM_PELSWIDTH | DM_PELSHEIGHT, true);
        }

        /// <summary>
        /// Takes a new snapshot of every display's mode for RestoreDisplaySetting.
        /// </summary>
        public static void SaveDisplaySetting()
        {
            savedSettings = DisplayUtil.Query().Keys.ToDictionary(device => device, device => GetCurrentMode(device));
        }

        /// <summary>
        /// Puts back the snapshot on every display that is still there and has changed since.
        /// Raises no OnSet, since the host asks to keep or restore on that event.
        /// </summary>
        public static void RestoreDisplaySetting()
        {
            foreach (var saved in savedSettings)
            {
                var current = NewDevMode();
                if (EnumDisplaySettings(saved.Key, ENUM_CURRENT_SETTINGS, ref current) && !SameMode(current, saved.Value))
                {
                    Apply(saved.Key, saved.Value, DM_MODE | DM_DISPLAYORIENTATION, false);
                }
            }
        }

        /// <summary>
        /// Index of the user's LogPixels in the DPI list; 0 (100%) when unset or not one of them.
        /// </summary>
        public static int CheckDPI()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(DesktopKey))
            {
                var value = key?.GetValue("LogPixels");
                return value is int ? Math.Max(0, Array.IndexOf(dpiValues, (int)value)) : 0;
            }
        }

        /// <summary>
        /// Writes the scaling for the DPI list's index; Windows applies it at the next sign-in.
        /// </summary>
        public static void SetDPI(int index)
        {
            if (index == CheckDPI())
            {
                return;
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(DesktopKey))
            {
                key.SetValue("LogPixels", dpiValues[index], RegistryValueKind.DWord);
                key.SetValue("Win8DpiScaling", index == 0 ? 0 : 1, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Throws when no monitor has that friendly name. With two of the same name, the first
        /// is taken.
        /// </summary>
        private static string ToDeviceName(string friendName)
        {
            return DisplayUtil.Query().First(pair => pair.Value == friendName).Key;
        }

        private static DEVMODE NewDevMode()
        {
            var mode = new DEVMODE();
            mode.dmSize = (ushort)Marshal.SizeOf(typeof(DEVMODE));
            return mode;
        }

        private static DEVMODE GetCurrentMode(string device)
        {
            var mode = NewDevMode();
            EnumDisplaySettings(device, ENUM_CURRENT_SETTINGS, ref mode);
            return mode;
        }

        /// <summary>
        /// The modes the driver offers in the current orientation.
        /// </summary>
        private static IEnumerable<DEVMODE> GetModes(string device)
        {
            var mode = NewDevMode();
            for (int i = 0; EnumDisplaySettings(device, i, ref mode); i++)
            {
                yield return mode;
            }
        }

        private static bool SameMode(DEVMODE a, DEVMODE b)
        {
            return a.dmPelsWidth == b.dmPelsWidth && a.dmPelsHeight == b.dmPelsHeight
                && a.dmBitsPerPel == b.dmBitsPerPel && a.dmDisplayFrequency == b.dmDisplayFrequency
                && a.dmDisplayFlags == b.dmDisplayFlags && a.dmDisplayOrientation == b.dmDisplayOrientation;
        }

        private static void Apply(string device, DEVMODE mode, uint fields, bool raiseOnSet)
        {
            mode.dmSize = (ushort)Marshal.SizeOf(typeof(DEVMODE));
            mode.dmDriverExtra = 0;
            mode.dmFields = fields;
            if (ChangeDisplaySettingsEx(device, ref mode, IntPtr.Zero, CDS_UPDATEREGISTRY, IntPtr.Zero) == DISP_CHANGE_SUCCESSFUL && raiseOnSet)
            {
                OnSet?.Invoke(null, EventArgs.Empty);
            }
        }
    }
}
