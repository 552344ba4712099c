/*
 * Backs the setting panel. It reads and writes the mouse speed, double-click time and wheel lines
 * through SystemParametersInfo, and starts the accessibility, display-projection and power tools.
 * Each Set method first applies its value to Windows and then updates the bound property, and
 * ReadMouseInfo pulls all three values back. The host window forwards its messages to
 * ReceiveEvent, so a settings broadcast refreshes the sliders while watching is on. Shutdown
 * delays are picked in minutes from a fixed list and turned into seconds for PowerManager.
 */
using GamingOSDLiteLibrary.Helper;
using GamingOSDLiteLibrary.PowerMode;
using SelsaRio.Message;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace SelsaRio.Setting
{
    /// <summary>
    /// View model for the setting panel. The mouse values follow system changes only between
    /// StartWatchMouseInfo and StopWatchMouseInfo, and not while a slider is being dragged.
    /// </summary>
    class SettingViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Windows broadcasts this after a system parameter changes, including the ones this class
        /// writes with the send-change flag, so each Set call can come back here through
        /// ReceiveEvent.
        /// </summary>
        private const int WM_SETTINGCHANGE = 0x001A;
        private const uint SPI_SETDOUBLECLICKTIME = 0x0020;
        private const uint SPI_GETWHEELSCROLLLINES = 0x0068;
        private const uint SPI_SETWHEELSCROLLLINES = 0x0069;
        private const uint SPI_GETMOUSESPEED = 0x0070;
        private const uint SPI_SETMOUSESPEED = 0x0071;
        /// <summary>
        /// Bit 1 writes the value to the user profile and bit 2 broadcasts WM_SETTINGCHANGE; the
        /// Get calls pass 0 and change nothing.
        /// </summary>
        private const uint SPIF_UPDATEINIFILE_SENDCHANGE = 0x01 | 0x02;

        /// <summary>
        /// Used by the Get actions, which write the current value into pvParam.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref int pvParam, uint fWinIni);

        /// <summary>
        /// Used by the Set actions, which take their value either in uiParam or, for the mouse
        /// speed, in the pointer argument itself.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, IntPtr pvParam, uint fWinIni);

        [DllImport("user32.dll")]
        private static extern uint GetDoubleClickTime();

        // Fields
        private bool isWatching;
        private int mouseSpeed;
        private int doubleClickTime;
        private int wheelLines;
        /// <summary>
        /// 30 is one of the entries in shutdownMinutesList, so the combo box starts with a match.
        /// </summary>
        private int selectedShutdownMinutes = 30;
        private string shutdownTimeText;
        private List<int> shutdownMinutesList = new List<int>() { 5, 15, 30, 60, 90, 120, 180 };

        // Property
        /// <summary>
        /// True while a slider is dragged, so a system change does not move it under the mouse.
        /// </summary>
        public bool IsSetting { get; set; }

        /// <summary>
        /// The bounds of Windows's own mouse speed setting.
        /// </summary>
        public int MouseSpeedMinimum => 1;
        public int MouseSpeedMaximum => 20;
        public int MouseSpeed
        {
            get => mouseSpeed;
            // Assigning this only updates the binding; SetMouseMoveSpeed is what changes Windows.
            set
            {
                mouseSpeed = value;
                RaisePropertyChanged("MouseSpeed");
            }
        }
        /// <summary>
        /// The range, in milliseconds, of the Windows mouse control panel's slider.
        /// </summary>
        public int DoubleClickTimeMinimum => 200;
        public int DoubleClickTimeMaximum => 900;
        public int DoubleClickTime
        {
            get => doubleClickTime;
            set
            {
                doubleClickTime = value;
                RaisePropertyChanged("DoubleClickTime");
            }
        }
        public int WheelLinesMinimum => 1;
        public int WheelLinesMaximum => 100;
        public int WheelLines
        {
            get => wheelLines;
            set
            {
                wheelLines = value;
                RaisePropertyChanged("WheelLines");
            }
        }
        /// <summary>
        /// Shutdown delays in minutes, for the combo box.
        /// </summary>
        public List<int> ShutdownMinutesList
        {
            get => shutdownMinutesList;
        }
        public int SelectedShutdownMinutes
        {
            get => selectedShutdownMinutes;
            set
            {
                selectedShutdownMinutes = value;
                RaisePropertyChanged("SelectedShutdownMinutes");
            }
        }
        /// <summary>
        /// The clock time the chosen delay ends at, as set by UpdateShutdownTimeText.
        /// </summary>
        public string ShutdownTimeText
        {
            get => shutdownTimeText;
            set
            {
                shutdownTimeText = value;
                RaisePropertyChanged("ShutdownTimeText");
            }
        }

        public SettingViewModel()
        {
            // Loads the current values so the bindings have them before watching starts.
            ReadMouseInfo();
        }

        public void StartWatchMouseInfo()
        {
            // Changes made while not watching were ignored, so the values are read again before
            // watching resumes.
            ReadMouseInfo();
            isWatching = true;
        }

        public void StopWatchMouseInfo()
        {
            isWatching = false;
        }

        /// <summary>
        /// Gets the host window's messages; a WM_SETTINGCHANGE reloads the mouse values.
        /// </summary>
        public void ReceiveEvent(int msg, IntPtr wParam, IntPtr lParam)
        {
            // A change skipped here is only picked up by a later reread, either on the next
            // WM_SETTINGCHANGE or in StartWatchMouseInfo.
            if (msg == WM_SETTINGCHANGE && isWatching && !IsSetting)
            {
                ReadMouseInfo();
            }
        }

        public void SetMouseMoveSpeed(int speed)
        {
            // The speed travels as the pointer value itself, not as an address: speed 10 passes
            // IntPtr 10. The result is not checked, so MouseSpeed is set even if Windows refused
            // the change.
            SystemParametersInfo(SPI_SETMOUSESPEED, 0, new IntPtr(speed), SPIF_UPDATEINIFILE_SENDCHANGE);
            MouseSpeed = speed;
        }

        public void SetMouseDoubleClickSpeed(int milliseconds)
        {
            // The double-click time goes in uiParam, for example 500 for half a second.
            SystemParametersInfo(SPI_SETDOUBLECLICKTIME, (uint)milliseconds, IntPtr.Zero, SPIF_UPDATEINIFILE_SENDCHANGE);
            DoubleClickTime = milliseconds;
        }

        public void SetMouseWheelLines(int lines)
        {
            SystemParametersInfo(SPI_SETWHEELSCROLLLINES, (uint)lines, IntPtr.Zero, SPIF_UPDATEINIFILE_SENDCHANGE);
            WheelLines = lines;
        }

        /// <summary>
        /// The program is not built 32-bit (Prefer32Bit is off), so System32's osk.exe is found
        /// on the path, as DisplaySwitch.exe is.
        /// </summary>
        public void StartOnScreenKeyboard()
        {
            Process.Start("osk.exe");
        }

        public void OpenMagnifier(int mode)
        {
            // Any number is cast as it stands. Values other than 1 and 2 fall to Win32Api's
            // default case and send Win+Esc, which closes the magnifier.
            Win32Api.OpenMagnifier((Win32Api.MagnifierMode)mode);
        }

        public void HighContrast()
        {
            Process.Start("ms-settings:easeofaccess-highcontrast");
        }

        public void UpdateShutdownTimeText()
        {
            // "t" is the current culture's short time pattern: at 14:10 with 30 minutes chosen,
            // this shows 14:40 in that pattern. The text is not refreshed on its own when the
            // selection changes or the clock moves on.
            ShutdownTimeText = DateTime.Now.AddMinutes(SelectedShutdownMinutes).ToString("t");
        }

        public void StartShutdown()
        {
            // Minutes become seconds, so the default of 30 minutes passes 1800.
            PowerManager.Shutdown(SelectedShutdownMinutes * 60);
        }

        public void CancelShutdown()
        {
            PowerManager.CancelShutdown();
        }

        public void ShowConnectDisplayPanel()
        {
            Process.Start("ms-settings-connectabledevices:devicediscovery");
        }

        public void ShowPowerAndSleep()
        {
            Process.Start("ms-settings:powersleep");
        }

        /// <summary>
        /// Modes 0 to 3 are internal, clone, extend and external. A send failure is swallowed.
        /// </summary>
        public void DisplayProject(int mode)
        {
            try
            {
                // A mode outside 0 to 3 indexes past MsgSender's argument array, and that
                // exception is swallowed here too.
                MsgSender.SendToolMsg(1, mode);
            }
            catch
            {
            }
        }

        public void Close()
        {
            // Only stops watching; a shutdown that has already been started is left running.
            StopWatchMouseInfo();
        }

        private void ReadMouseInfo()
        {
            int value = 0;
            // The return value is not checked, so a failed read leaves 0 in the property.
            SystemParametersInfo(SPI_GETMOUSESPEED, 0, ref value, 0);
            MouseSpeed = value;
            DoubleClickTime = (int)GetDoubleClickTime();
            // Reset so that a failed wheel read gives 0 rather than the mouse speed read just
            // before.
            value = 0;
            SystemParametersInfo(SPI_GETWHEELSCROLLLINES, 0, ref value, 0);
            WheelLines = value;
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised on every assignment, even when the value has not changed.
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
