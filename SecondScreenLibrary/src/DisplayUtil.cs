using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SecondScreenLibrary
{
    /// <summary>
    /// Display device look-ups through user32: EnumDisplayDevices and the display configuration
    /// API for monitor friendly names. Not static, so other API classes can derive from it.
    /// </summary>
    public class DisplayUtil
    {
        /// <summary>
        /// StateFlags bit that EnumDisplayDevices sets on the output holding the primary desktop.
        /// IsPrimaryDevice tests only this bit.
        /// </summary>
        public const int DISPLAY_DEVICE_PRIMARY_DEVICE = 0x4;

        /// <summary>
        /// Both GetDisplayConfigBufferSizes and QueryDisplayConfig must get the same flag, or the
        /// counts will not fit the arrays.
        /// </summary>
        private const uint QDC_ONLY_ACTIVE_PATHS = 0x2;
        private const uint DISPLAYCONFIG_DEVICE_INFO_GET_SOURCE_NAME = 1;
        private const uint DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_NAME = 2;
        private const int ERROR_SUCCESS = 0;

        /// <summary>
        /// DISPLAY_DEVICE. cb must hold Marshal.SizeOf of the struct before EnumDisplayDevices.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DisplayDevice
        {
            public int cb;
            /// <summary>
            /// ByValTStr with CharSet.Unicode counts characters, not bytes. Changing any SizeConst
            /// moves every later field and changes the cb value the API checks.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceString;
            public int StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string DeviceKey;
        }

        /// <summary>
        /// 8 bytes, copied unchanged from a path into a request header to name the adapter.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct LUID
        {
            public uint LowPart;
            public int HighPart;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DISPLAYCONFIG_PATH_SOURCE_INFO
        {
            public LUID adapterId;
            public uint id;
            public uint modeInfoIdx;
            public uint statusFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DISPLAYCONFIG_PATH_TARGET_INFO
        {
            public LUID adapterId;
            public uint id;
            public uint modeInfoIdx;
            public uint outputTechnology;
            public uint rotation;
            public uint scaling;
            public uint refreshRateNumerator;
            public uint refreshRateDenominator;
            public uint scanLineOrdering;
            /// <summary>
            /// A 4-byte Win32 BOOL, kept as int so the struct layout stays fixed.
            /// </summary>
            public int targetAvailable;
            public uint statusFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DISPLAYCONFIG_PATH_INFO
        {
            public DISPLAYCONFIG_PATH_SOURCE_INFO sourceInfo;
            public DISPLAYCONFIG_PATH_TARGET_INFO targetInfo;
            public uint flags;
        }

        /// <summary>
        /// DISPLAYCONFIG_MODE_INFO; its 48-byte mode union is not read here, only sized.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 64)]
        private struct DISPLAYCONFIG_MODE_INFO
        {
            /// <summary>
            /// The explicit Size of 64 (16 header bytes plus the 48-byte union) sets the array
            /// stride QueryDisplayConfig writes with. A smaller size would corrupt every element
            /// after the first.
            /// </summary>
            public uint infoType;
            public uint id;
            public LUID adapterId;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DISPLAYCONFIG_DEVICE_INFO_HEADER
        {
            public uint type;
            /// <summary>
            /// Must be Marshal.SizeOf of the whole request packet, not of this header; Query sets
            /// it that way.
            /// </summary>
            public uint size;
            public LUID adapterId;
            public uint id;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DISPLAYCONFIG_SOURCE_DEVICE_NAME
        {
            public DISPLAYCONFIG_DEVICE_INFO_HEADER header;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string viewGdiDeviceName;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DISPLAYCONFIG_TARGET_DEVICE_NAME
        {
            public DISPLAYCONFIG_DEVICE_INFO_HEADER header;
            public uint flags;
            public uint outputTechnology;
            public ushort edidManufactureId;
            public ushort edidProductCodeId;
            public uint connectorInstance;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string monitorFriendlyDeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string monitorDevicePath;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool EnumDisplayDevices(string lpDevice, uint iDevNum, ref DisplayDevice lpDisplayDevice, uint dwFlags);

        [DllImport("user32.dll")]
        private static extern int GetDisplayConfigBufferSizes(uint flags, out uint numPathArrayElements, out uint numModeInfoArrayElements);

        /// <summary>
        /// The arrays are [Out] so the filled elements are copied back. The counts are ref because
        /// the API lowers them to the number actually written. currentTopologyId is passed as
        /// IntPtr.Zero with QDC_ONLY_ACTIVE_PATHS.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int QueryDisplayConfig(uint flags, ref uint numPathArrayElements, [Out] DISPLAYCONFIG_PATH_INFO[] pathArray, ref uint numModeInfoArrayElements, [Out] DISPLAYCONFIG_MODE_INFO[] modeInfoArray, IntPtr currentTopologyId);

        /// <summary>
        /// One overload per request packet, both calling the same entry point; header.type picks
        /// the packet.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int DisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_SOURCE_DEVICE_NAME requestPacket);

        [DllImport("user32.dll")]
        private static extern int DisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_TARGET_DEVICE_NAME requestPacket);

        /// <summary>
        /// Finds the display adapter output whose GDI name (as Screen.DeviceName) is name.
        /// device is set only when true is returned.
        /// </summary>
        public static bool FindDevice(string name, ref DisplayDevice device)
        {
            DisplayDevice d = new DisplayDevice();
            d.cb = Marshal.SizeOf(d);
            // The loop ends at the first index the call rejects. Each device is compared right
            // after its call returns.
            for (uint devNum = 0; EnumDisplayDevices(null, devNum, ref d, 0); devNum++)
            {
                // Exact, case-sensitive comparison.
                if (d.DeviceName == name)
                {
                    device = d;
                    return true;
                }
                // cb is reset before each further call so every call sees the struct size.
                d.cb = Marshal.SizeOf(d);
            }
            return false;
        }

        public static bool IsPrimaryDevice(DisplayDevice device)
        {
            return (device.StateFlags & DISPLAY_DEVICE_PRIMARY_DEVICE) != 0;
        }

        /// <summary>
        /// Maps each active display's GDI name (as Screen.DeviceName) to its monitor's friendly
        /// name. A monitor that reports none (e.g. no EDID name) gets the monitor's, or else the
        /// adapter's, EnumDisplayDevices DeviceString. In clone mode the first monitor is kept.
        /// </summary>
        public static Dictionary<string, string> Query()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            uint pathCount;
            uint modeCount;
            // On failure the dictionary comes back empty. Callers cannot tell this apart from a
            // system with no active displays.
            if (GetDisplayConfigBufferSizes(QDC_ONLY_ACTIVE_PATHS, out pathCount, out modeCount) != ERROR_SUCCESS)
            {
                return result;
            }

            DISPLAYCONFIG_PATH_INFO[] paths = new DISPLAYCONFIG_PATH_INFO[pathCount];
            DISPLAYCONFIG_MODE_INFO[] modes = new DISPLAYCONFIG_MODE_INFO[modeCount];
            // If the topology changes after the size query, this call can fail and the result
            // stays empty; there is no retry.
            if (QueryDisplayConfig(QDC_ONLY_ACTIVE_PATHS, ref pathCount, paths, ref modeCount, modes, IntPtr.Zero) != ERROR_SUCCESS)
            {
                return result;
            }

            // pathCount is the value QueryDisplayConfig wrote back, which can be smaller than
            // paths.Length.
            for (int i = 0; i < pathCount; i++)
            {
                DISPLAYCONFIG_SOURCE_DEVICE_NAME source = new DISPLAYCONFIG_SOURCE_DEVICE_NAME();
                source.header.type = DISPLAYCONFIG_DEVICE_INFO_GET_SOURCE_NAME;
                source.header.size = (uint)Marshal.SizeOf(source);
                source.header.adapterId = paths[i].sourceInfo.adapterId;
                source.header.id = paths[i].sourceInfo.id;
                // In clone mode several paths share one source. The first path's monitor is kept,
                // and this check also stops result.Add from throwing on a duplicate key.
                if (DisplayConfigGetDeviceInfo(ref source) != ERROR_SUCCESS || result.ContainsKey(source.viewGdiDeviceName))
                {
                    continue;
                }

                DISPLAYCONFIG_TARGET_DEVICE_NAME target = new DISPLAYCONFIG_TARGET_DEVICE_NAME();
                target.header.type = DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_NAME;
                target.header.size = (uint)Marshal.SizeOf(target);
                // The target request uses targetInfo, not sourceInfo; the two can differ in id.
                target.header.adapterId = paths[i].targetInfo.adapterId;
                target.header.id = paths[i].targetInfo.id;
                string friendlyName = null;
                if (DisplayConfigGetDeviceInfo(ref target) == ERROR_SUCCESS)
                {
                    friendlyName = target.monitorFriendlyDeviceName;
                }

                // Covers both a failed target request and a monitor that reports no friendly name.
                if (string.IsNullOrEmpty(friendlyName))
                {
                    // This can still be an empty string when neither EnumDisplayDevices look-up
                    // finds a name.
                    friendlyName = GetDeviceString(source.viewGdiDeviceName);
                }
                result.Add(source.viewGdiDeviceName, friendlyName);
            }
            return result;
        }

        /// <summary>
        /// DeviceString of the first monitor on the adapter output, or of the output itself.
        /// </summary>
        private static string GetDeviceString(string gdiDeviceName)
        {
            DisplayDevice d = new DisplayDevice();
            d.cb = Marshal.SizeOf(d);
            // With a GDI name and index 0, EnumDisplayDevices returns the first monitor on that
            // output. A monitor with an empty DeviceString falls through to the output's own name.
            if (EnumDisplayDevices(gdiDeviceName, 0, ref d, 0) && !string.IsNullOrEmpty(d.DeviceString))
            {
                return d.DeviceString;
            }

            d = new DisplayDevice();
            // FindDevice sets d only on success; otherwise an empty string is returned.
            return FindDevice(gdiDeviceName, ref d) ? d.DeviceString : string.Empty;
        }
    }
}
