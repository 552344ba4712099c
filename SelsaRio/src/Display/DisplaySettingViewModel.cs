/*
 * Holds the bindable state of the display panel: the selected monitor, its current resolution,
 * refresh rate, bit depth, rotation and DPI, the mode lists available for it, and the brightness
 * level. Values are read from DisplayManager and DisplayUtil, first in Init at construction and
 * again whenever Windows raises DisplaySettingsChanged, so the view follows changes made outside
 * the panel. Change methods write through DisplayManager, and some reread the device afterwards.
 * DisplayManager.OnSet is relayed as OnDisplaySetting. Brightness support is optional: only when
 * Brightness.InitBrightness succeeds is the slider made visible and a WMI watcher started.
 */
using GamingOSDLiteLibrary.Display;
using GamingOSDLiteLibrary.Helper;
using SecondScreenLibrary;
using SelsaRio.Message;
using SelsaRio.MultiLanguage;
using SelsaRio.ScenaMax;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Windows;

namespace SelsaRio.Display
{
    class DisplaySettingViewModel : INotifyPropertyChanged
    {
        // Fields
        private string currentDeviceName;
        private string currentDeviceBitCount;
        private int brightnessValue;
        private string currentDeviceResolution;
        private int deviceRoation;
        /// <summary>
        /// Frequency and display flags, both stored as strings, kept as one pair so a refresh-rate
        /// item can be matched and passed back to SetDisplayRefreshrate together.
        /// </summary>
        private Tuple<string, string> currentDeviceRefreshrate;
        private int selectedDPI;
        private ObservableCollection<Tuple<string, string>> deviceRefreshrateCollection; 
        private ObservableCollection<string> deviceNameCollection;
        private ObservableCollection<string> deviceResolutionCollection;
        private ObservableCollection<string> deviceBitCountsCollection;
        /// <summary>
        /// Created only when brightness is supported, so it stays null otherwise. Close stops it.
        /// </summary>
        private ManagementEventWatcher watcher;

        //Property
        public string CurrentDeviceName
        {
            get { return currentDeviceName; }
            set
            {
                currentDeviceName = value;
                RaisePropertyChanged("CurrentDeviceName");
            }
        }
        public string CurrentDeviceBitCount
        {
            get { return currentDeviceBitCount; }
            set
            {
                currentDeviceBitCount = value;
                RaisePropertyChanged("CurrentDeviceBitCount");
            }
        }
        public Visibility BrightnessEnable
        {
            get { return brightnessEnable; }
            set
            {
                brightnessEnable = value;
                RaisePropertyChanged("BrightnessEnable");
            }
        }
        public int BrightnessLevel
        {
            get { return brightnessLevel; }
            set
            {
                brightnessLevel = value;
                RaisePropertyChanged("BrightnessLevel");
            }
        }
        public int BrightnessValue
        {
            get { return brightnessValue; }
            set
            {
                brightnessValue = value;
                RaisePropertyChanged("BrightnessValue");
            }
        }
        /// <summary>
        /// The name given to RaisePropertyChanged must match the property name exactly, including
        /// its spelling, or bindings will not update.
        /// </summary>
        public string CurrentDeviceResoluton 
        {
            get => currentDeviceResolution; 
            set
            {
                currentDeviceResolution = value;
                RaisePropertyChanged("CurrentDeviceResoluton");
            }
        }
        public int DeviceRoation 
        {
            get => deviceRoation;
            set
            {
                deviceRoation = value;
                RaisePropertyChanged("DeviceRoation");
            }
        }
        public Tuple<string, string> CurrentDeviceRefreshrate 
        {
            get => currentDeviceRefreshrate; 
            set
            {
                currentDeviceRefreshrate = value;
                RaisePropertyChanged("CurrentDeviceRefreshrate");
            }
        }
        /// <summary>
        /// Fixed scaling labels. The control passes the list index, not the label, to SetDPI, so
        /// their order matters: index 0 is "100%" and index 4 is "200%".
        /// </summary>
        public List<string> DPIList
        {
            get => dpiList;
        }
        public int SelectedDPI 
        {
            get => selectedDPI;
            set 
            {
                selectedDPI = value;
                RaisePropertyChanged("SelectedDPI");
            }
        }
        
        public ObservableCollection<Tuple<string,string>> DeviceRefreshrateCollection
        {
            get => deviceRefreshrateCollection;
            set
            {
                deviceRefreshrateCollection = value;
                RaisePropertyChanged("DeviceRefreshrateCollection");
            }
        }
        /// <summary>
        /// The index in this list is used as the rotation value in both directions: it is cast to
        /// DisplayManager.RotateMode when setting, and DeviceRoation is the int value of
        /// dmDisplayOrientation when reading. The order must therefore follow those values.
        /// </summary>
        public List<string> DeviceRoationList 
        { 
            get => deviceRoationList; 
        }
        public ObservableCollection<string> DeviceNameCollection
        {
            get => deviceNameCollection;
            set
            {
                deviceNameCollection = value;
                RaisePropertyChanged("DeviceNameCollection");
            }
        }
        public ObservableCollection<string> DeviceResolutionCollection 
        {
            get => deviceResolutionCollection; 
            set
            {
                deviceResolutionCollection = value;
                RaisePropertyChanged("DeviceResolutionCollection");
            }
        }
        public ObservableCollection<string>DeviceBitCountsCollection
        {
            get => deviceBitCountsCollection;
            set
            {
                deviceBitCountsCollection = value;
                RaisePropertyChanged("DeviceBitCountsCollection");
            }
        }
        public event EventHandler OnDisplaySetting;

        Visibility brightnessEnable = Visibility.Collapsed;
        /// <summary>
        /// Placeholder slider maximum. It is replaced with the real highest level index when
        /// brightness initialises.
        /// </summary>
        int brightnessLevel = 10;
        List<string> dpiList = new List<string>()
        {
            "100%",
            "125%",
            "150%",
            "175%",
            "200%"
        };
        /// <summary>
        /// Labels are looked up through LanguageProvider once, when the view model is constructed.
        /// </summary>
        List<string> deviceRoationList = new List<string>()
        {
            LanguageProvider.FindString(LanguageProvider.ResourceType.Landscape),
            LanguageProvider.FindString(LanguageProvider.ResourceType.Portrait),
            LanguageProvider.FindString(LanguageProvider.ResourceType.LandscapeFlipped),
            LanguageProvider.FindString(LanguageProvider.ResourceType.PortraitFlipped)
        };


        /// <summary>
        /// Init fills every bound value before the DisplaySettingsChanged subscription, so the
        /// first refresh always starts from populated state. GetBrightness is called before the
        /// current index is read so that the index reflects the present level.
        /// </summary>
        public DisplaySettingViewModel()
        {
            Init();
            // Display Setting Monitoring
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

            if (Brightness.InitBrightness())
            {
                Brightness.GetBrightness();
                BrightnessEnable = Visibility.Visible;
                BrightnessLevel = Brightness.BrightnessLevel.Count() - 1;
                BrightnessValue = Brightness.GetCurrentBrightnessLevelIndex();
                SetBrightnessEvent();
            }
        }

        /// <summary>
        /// SystemEvents and DisplayManager.OnSet are static events, so removing the handlers is
        /// what lets this instance be collected. The null-conditional stop covers the case where
        /// brightness is unsupported.
        /// </summary>
        public void Close()
        {
            watcher?.Stop();
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
            DisplayManager.OnSet -= DisplayManager_OnSet;
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            UpdateDisplaySetting();
        }
        public void OpenDisplayControlPanel()
        {
            Win32Api.ShowWindowsDisplayPanel();
        }
        public void OpenMagnifier(int mode)
        {
            Win32Api.OpenMagnifier((Win32Api.MagnifierMode)mode);
        }
        /// <summary>
        /// mode is an EnumDisplayViewOption value passed through as an int. Any exception from
        /// sending the message is discarded.
        /// </summary>
        public void DisplayProject(int mode)
        {
            try
            {
                MsgSender.SendToolMsg(1, mode);
            }
            catch
            { 
            }
        }
        public void SetDPI(int dpi)
        {
            DisplayManager.SetDPI(dpi);
        }
        /// <summary>
        /// Convert.ToUInt32 throws on text that is not a number; the calling handler catches it.
        /// </summary>
        public void ChangeDisplayBitCount(string friendName, string bitcount)
        {
            DisplayManager.SetBitCount(friendName, Convert.ToUInt32(bitcount));
        }
        /// <summary>
        /// The mode lists are replaced before the current values are set, so the current values are
        /// always assigned against the new device's items. Every value here comes from that
        /// device's own mode, not from the primary screen.
        /// </summary>
        public void ChangeDisplayDevice(string displayName)
        {
            CurrentDeviceName = displayName;
            DeviceResolutionCollection = new ObservableCollection<string>(DisplayManager.GetDisplayResolution(displayName));
            DeviceRefreshrateCollection = new ObservableCollection<Tuple<string, string>>( DisplayManager.GetDisplayRefreshRate(displayName));
            DeviceBitCountsCollection = new ObservableCollection<string>(DisplayManager.GetDisplayBitCounts(displayName));

            var tmp = DisplayManager.GetDisplaySettings(displayName);

            // Builds the same "width x height" format Init uses; for example, 1920 and 1080 become
            // "1920 x 1080".
            CurrentDeviceResoluton = tmp.dmPelsWidth.ToString() + " x " + tmp.dmPelsHeight.ToString();
            CurrentDeviceRefreshrate = new Tuple<string, string>(tmp.dmDisplayFrequency.ToString(), tmp.dmDisplayFlags.ToString());
            CurrentDeviceBitCount = tmp.dmBitsPerPel.ToString();

            DeviceRoation = (int)tmp.dmDisplayOrientation;
        }

        /// <summary>
        /// A new resolution can change which refresh rates exist, so after setting it the current
        /// rate and the rate list are reread for the same device. Bit counts and resolutions are
        /// not reloaded.
        /// </summary>
        public void ChangeDisplayResolution(string friendName, string resolution)
        {
            DisplayManager.SetDisplayResolution(friendName, resolution);
            var tmp = DisplayManager.GetDisplaySettings(friendName);
            CurrentDeviceRefreshrate = new Tuple<string, string>(tmp.dmDisplayFrequency.ToString(), tmp.dmDisplayFlags.ToString());
            DeviceRefreshrateCollection = new ObservableCollection<Tuple<string, string>>(DisplayManager.GetDisplayRefreshRate(friendName));
        }
        public void ChangeDisplayRoation(string friendName ,int roation)
        {
            DisplayManager.RotateDisplay(friendName, (DisplayManager.RotateMode)roation);
        }
        public void ChangeDisplayRefreshrate(string friendName, string refreshrate, string flag)
        {
            DisplayManager.SetDisplayRefreshrate(friendName, refreshrate, flag);
        }

        /// <summary>
        /// Called for host message 0. It and SaveCurrentSetting (message 1) delegate entirely to
        /// DisplayManager's stored setting.
        /// </summary>
        public void RestorePreviousSetting()
        {
            DisplayManager.RestoreDisplaySetting();
        }
        public void SaveCurrentSetting()
        {
            DisplayManager.SaveDisplaySetting();
        }
        /// <summary>
        /// Current values come from GetCurrentSettings, while the device name is the primary
        /// screen's entry in DisplayUtil.Query. That dictionary is keyed by the Screen device name,
        /// and its values are the names used everywhere else. If the primary screen is not a key,
        /// the indexer throws KeyNotFoundException.
        /// </summary>
        private void Init()
        {

            var displaySettings = DisplayManager.GetCurrentSettings();

            var query = DisplayUtil.Query();
            CurrentDeviceName = query[System.Windows.Forms.Screen.PrimaryScreen.DeviceName];

            CurrentDeviceResoluton = displaySettings.Width.ToString() + " x " + displaySettings.Height.ToString();
            CurrentDeviceBitCount = displaySettings.BitCount.ToString();
            DeviceRoation = (int)displaySettings.Orientation;
            CurrentDeviceRefreshrate = new Tuple<string, string>(displaySettings.Frequency.ToString(), displaySettings.Flag.ToString());
            DeviceNameCollection = new ObservableCollection<string>(DisplayManager.GetDisplayFriendNameList());
            DeviceResolutionCollection = new ObservableCollection<string>(DisplayManager.GetDisplayResolution(CurrentDeviceName));
            DeviceRefreshrateCollection = new ObservableCollection<Tuple<string, string>>(DisplayManager.GetDisplayRefreshRate(CurrentDeviceName));
            DeviceBitCountsCollection = new ObservableCollection<string>(DisplayManager.GetDisplayBitCounts(CurrentDeviceName));

            SelectedDPI = DisplayManager.CheckDPI();
            // Subscribed after all state is loaded. Close removes it.
            DisplayManager.OnSet += DisplayManager_OnSet;
        }

        /// <summary>
        /// Relays the set notification with null sender and arguments. The control ignores both and
        /// raises its own event.
        /// </summary>
        private void DisplayManager_OnSet(object sender, EventArgs e)
        {
            if (OnDisplaySetting != null)
            {
                OnDisplaySetting(null, null);
            }
        }
        /// <summary>
        /// If the selected monitor is no longer among Query's values, for example after it is
        /// disconnected, the selection falls back to the primary screen. Unlike Init, the current
        /// values are then read for the selected device through GetDisplaySettings, and every list
        /// and the DPI index are rebuilt.
        /// </summary>
        private void UpdateDisplaySetting()
        {

            var query = DisplayUtil.Query();
            if (!query.ContainsValue(CurrentDeviceName))
            {
                CurrentDeviceName = query[System.Windows.Forms.Screen.PrimaryScreen.DeviceName];
            }
            var displaySettings = DisplayManager.GetDisplaySettings(CurrentDeviceName);


            CurrentDeviceResoluton = displaySettings.dmPelsWidth.ToString() + " x " + displaySettings.dmPelsHeight.ToString();
            CurrentDeviceBitCount = displaySettings.dmBitsPerPel.ToString();
            DeviceRoation = (int)displaySettings.dmDisplayOrientation;
            CurrentDeviceRefreshrate = new Tuple<string, string>(displaySettings.dmDisplayFrequency.ToString(), displaySettings.dmDisplayFlags.ToString());
            DeviceNameCollection = new ObservableCollection<string>(DisplayManager.GetDisplayFriendNameList());
            DeviceResolutionCollection = new ObservableCollection<string>(DisplayManager.GetDisplayResolution(CurrentDeviceName));
            DeviceRefreshrateCollection = new ObservableCollection<Tuple<string, string>>(DisplayManager.GetDisplayRefreshRate(CurrentDeviceName));
            DeviceBitCountsCollection = new ObservableCollection<string>(DisplayManager.GetDisplayBitCounts(CurrentDeviceName));

            SelectedDPI = DisplayManager.CheckDPI();
        }
        /// <summary>
        /// Listens in the root\wmi namespace for monitor brightness events. The options give no
        /// context, a one-second timeout and a block size of 1, so each event arrives separately.
        /// </summary>
        private void SetBrightnessEvent()
        {
            string scope = @"root\wmi";
            String query = "SELECT * FROM WmiMonitorBrightnessEvent";
            EventWatcherOptions options = new EventWatcherOptions(null, new TimeSpan(0, 0, 1), 1);

            watcher = new ManagementEventWatcher(scope, query, options);
            watcher.EventArrived += watcher_EventArrived;
            watcher.Start();
        }
        /// <summary>
        /// Rereads the brightness and updates BrightnessValue, so brightness changes made outside
        /// the panel move the slider. The new index is also written to the console.
        /// </summary>
        void watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            Brightness.GetBrightness();
            BrightnessValue = Brightness.GetCurrentBrightnessLevelIndex();
            Console.WriteLine(BrightnessValue);
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no listener is attached.
        /// </summary>
        void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
