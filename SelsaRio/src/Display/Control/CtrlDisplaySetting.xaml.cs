/*
 * A display settings panel that passes the user's choices from combo boxes, buttons and a
 * brightness slider to a DisplaySettingViewModel, which it creates once and uses as its
 * DataContext. The monitor combo handlers take the target device from the combo's Tag and the
 * chosen value from its selection. Most of them wrap the call in a catch-all, so a failed change
 * or a missing selection is silently ignored. Host messages sent through ReceiveMessage restore or
 * save the display setting. When the view model reports a change made through DisplayManager, the
 * control raises OnControlEvent for its host.
 */
using GamingOSDLiteLibrary.Helper;
using GamingOSDLiteLibrary.PowerMode;
using SelsaRio.Component;
using SelsaRio.Interface;
using SelsaRio.ScenaMax;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SelsaRio.Display.Control
{
    public partial class CtrlDisplaySetting : UserControl , IControl
    {

        #region Override
        /// <summary>
        /// Raised with CtrlFactory.CtrlType.Display as the sender and null arguments whenever the
        /// view model relays a DisplayManager set, so the host can tell which panel changed
        /// something.
        /// </summary>
        public event EventHandler OnControlEvent;
        public void Select()
        {
        }
        public void Unselect()
        {
        }
        /// <summary>
        /// Stops the brightness watcher and removes the view model's handlers from the static
        /// system and DisplayManager events. Until this runs, those static events keep the view
        /// model alive.
        /// </summary>
        public void Close() 
        {
            viewModel.Close();
        }
        /// <summary>
        /// Only msg is read: 0 restores the previous display setting, 1 saves the current one, and
        /// any other value does nothing. wParam and lParam are ignored.
        /// </summary>
        public void ReceiveMessage(int msg, IntPtr wParam, IntPtr lParam)
        {
            switch (msg)
            {
                case 0: viewModel.RestorePreviousSetting(); break;
                case 1: viewModel.SaveCurrentSetting(); break;
            }
        }
        #endregion

        /// <summary>
        /// Created once in Init and also set as the DataContext, so bindings and handlers share the
        /// same instance.
        /// </summary>
        private DisplaySettingViewModel viewModel;

        /// <summary>
        /// InitializeComponent runs first so the XAML elements exist before the view model is
        /// attached as their DataContext.
        /// </summary>
        public CtrlDisplaySetting()
        {
            InitializeComponent();
            Init();
        }

        private void Init()
        {
            viewModel = new DisplaySettingViewModel();
            this.DataContext = this.viewModel;
            viewModel.OnDisplaySetting += viewModel_OnDisplaySetting;

            CheckOSVersion();
        }

        /// <summary>
        /// Turns the view model's untyped notification into this control's IControl event.
        /// </summary>
        private void viewModel_OnDisplaySetting(object sender, EventArgs e)
        {
            if (OnControlEvent != null)
            {
                OnControlEvent(CtrlFactory.CtrlType.Display, null);
            }
        }

        /// <summary>
        /// Selects another monitor and reloads its mode lists and current values. When the item
        /// list is replaced, SelectedItem can be null; the resulting exception is swallowed.
        /// </summary>
        private void MonitorDeviceList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                var cmb = sender as ComboBox;
                viewModel.ChangeDisplayDevice(cmb.SelectedItem.ToString());
            }
            catch { }
        }

        /// <summary>
        /// The combo's Tag supplies the device name, and the selected text is a "width x height"
        /// resolution string.
        /// </summary>
        private void MonitorResolution_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                var cmb = sender as ComboBox;
                viewModel.ChangeDisplayResolution(cmb.Tag.ToString(), cmb.SelectedItem.ToString());          
            }
            catch { }
        }

        /// <summary>
        /// SelectedIndex is passed as the rotation value, so it relies on DeviceRoationList having
        /// the same order as the rotation modes. Calling ChangeDisplayDevice afterwards rereads
        /// that device's lists and current settings so the bound values reflect the rotation.
        /// </summary>
        private void MonitorOrientation_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                var cmb = sender as ComboBox;
                viewModel.ChangeDisplayRoation(cmb.Tag.ToString(), cmb.SelectedIndex);
                viewModel.ChangeDisplayDevice(cmb.Tag.ToString());
            }
            catch { }
        }

        /// <summary>
        /// The index into DPIList, for example 2 for "150%", is what SetDPI receives. Unlike the
        /// monitor combos, this call is not wrapped in a catch.
        /// </summary>
        private void DPIList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var cmb = sender as ComboBox;
            viewModel.SetDPI(cmb.SelectedIndex);
        }

        /// <summary>
        /// Each of the four projection buttons sends its EnumDisplayViewOption value as an int
        /// through the view model.
        /// </summary>
        private void InternalBtn_Click(object sender, RoutedEventArgs e)
        {
            viewModel.DisplayProject((int)EnumDisplayViewOption.Internal);
        }
        private void CloneBtn_Click(object sender, RoutedEventArgs e)
        {
            viewModel.DisplayProject((int)EnumDisplayViewOption.Clone);
        }
        private void ExtendBtn_Click(object sender, RoutedEventArgs e)
        {
            viewModel.DisplayProject((int)EnumDisplayViewOption.Extend);
        }
        private void ExternalBtn_Click(object sender, RoutedEventArgs e)
        {
            viewModel.DisplayProject((int)EnumDisplayViewOption.OnlyExternal);
        }

        private void ZoomInBtn_Click(object sender, RoutedEventArgs e)
        {
            viewModel.OpenMagnifier((int)EnumScreenScaleType.ZoomIn);
        }
        private void ZoomOutBtn_Click(object sender, RoutedEventArgs e)
        {
            viewModel.OpenMagnifier((int)EnumScreenScaleType.ZoomOut);
        }

        /// <summary>
        /// Closing the magnifier is done by sending the ZoomCenter scale type.
        /// </summary>
        private void MagnifierCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            viewModel.OpenMagnifier((int)EnumScreenScaleType.ZoomCenter);
        }

        private void CheckOSVersion()
        {
            var osversion = OSVersionHelper.IsWindows10OrGreater;
        }

        private void DPIControlPanel_Click(object sender, RoutedEventArgs e)
        {
            viewModel.OpenDisplayControlPanel();
        }

        /// <summary>
        /// The slider value is truncated to an int and used as an index into
        /// Brightness.BrightnessLevel. The view model sets BrightnessLevel to the highest valid
        /// index: with 11 levels it is 10, and slider value 7.6 selects entry 7.
        /// </summary>
        private void BrightSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var slider = sender as Slider;
            Brightness.SetBrightness(Brightness.BrightnessLevel[(int)slider.Value]);
        }

        /// <summary>
        /// Each item is a (frequency, flags) string tuple, the same shape the view model builds
        /// from dmDisplayFrequency and dmDisplayFlags. A non-tuple or null selection throws, and
        /// the exception is swallowed.
        /// </summary>
        private void MonitorRefreshrate_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                var cmb = sender as ComboBox;
                var refreshrate = (Tuple<string, string>)cmb.SelectedItem;
                viewModel.ChangeDisplayRefreshrate(cmb.Tag.ToString(), refreshrate.Item1, refreshrate.Item2);
            }
            catch { }
        }

        /// <summary>
        /// Applies the same level again when the mouse button is released over the slider, using
        /// the same index rule as ValueChanged.
        /// </summary>
        private void BrightSlider_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var slider = sender as Slider;
            Brightness.SetBrightness(Brightness.BrightnessLevel[(int)slider.Value]);
        }

        /// <summary>
        /// The view model converts the bit count text with Convert.ToUInt32. Non-numeric text
        /// throws there, and the exception is caught here.
        /// </summary>
        private void MonitorBitCounts_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                var cmb = sender as ComboBox;
                viewModel.ChangeDisplayBitCount(cmb.Tag.ToString(), cmb.SelectedItem.ToString());
            }
            catch { }
        }
    }
}
