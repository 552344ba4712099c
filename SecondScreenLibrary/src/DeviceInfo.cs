namespace SecondScreenLibrary
{
    /// <summary>
    /// One display device as the device list shows it: the DISPLAY_DEVICE fields and the
    /// monitor's friendly name.
    /// </summary>
    public class DeviceInfo
    {
        public DeviceInfo(string deviceName, string deviceString, string deviceID, string deviceKey, int stateFlags, string friendlyName)
        {
            DeviceName = deviceName;
            DeviceString = deviceString;
            DeviceID = deviceID;
            DeviceKey = deviceKey;
            StateFlags = stateFlags;
            FriendlyName = friendlyName;
        }

        /// <summary>
        /// GDI device name, the same as Screen.DeviceName (e.g. \\.\DISPLAY1).
        /// </summary>
        public string DeviceName { get; }

        public string DeviceString { get; }

        public string DeviceID { get; }

        public string DeviceKey { get; }

        public int StateFlags { get; }

        public string FriendlyName { get; }
    }
}
