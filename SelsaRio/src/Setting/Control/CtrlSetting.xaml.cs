/*
 * Code-behind for a settings user control that creates a SettingViewModel, sets it as the
 * DataContext and hands most UI events to it. The IControl methods tie the view model's mouse-info
 * watching to selection, and pass window messages and close requests straight through. Slider
 * handlers mark IsSetting while the left button is held and apply the value on release. The
 * shutdown buttons switch a dialog, an overlay and enable states around the view model's start and
 * cancel calls.
 */
using SelsaRio.Component;
using SelsaRio.Interface;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SelsaRio.Setting.Control
{
    /// <summary>
    /// CtrlSetting.xaml 的互動邏輯
    /// </summary>
    public partial class CtrlSetting : UserControl, IControl
    {
        /// <summary>
        /// Built once in the constructor and shared by the bindings and every handler, so they all
        /// act on one instance.
        /// </summary>
        private SettingViewModel viewModel;
        public event EventHandler OnControlEvent;
        public CtrlSetting()
        {
            InitializeComponent();
            // Created before the DataContext is assigned so bindings resolve against it on first
            // layout.
            viewModel = new SettingViewModel();
            DataContext = viewModel;
            Init();
        }
        #region IControl interface
        public void Select()
        {
            // Watching runs only between Select and Unselect, so an unselected control does no
            // mouse polling.
            viewModel.StartWatchMouseInfo();
        }

        public void Unselect()
        {
            viewModel.StopWatchMouseInfo();
        }

        public void ReceiveMessage(int msg, IntPtr wParam, IntPtr lParam)
        {
            // The raw message and its parameters reach the view model unchanged.
            viewModel.ReceiveEvent(msg, wParam, lParam);
        }

        public void Close()
        {
            viewModel.Close();
        }
        #endregion
        private void Init()
        {

        }
        private void MouseSpeedSlider_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The value is applied once, on release, not on every change during a drag; the int
            // cast truncates, so 7.8 becomes 7.
            var obj = sender as Slider;
            // IsSetting is cleared only after the new speed is applied.
            viewModel.SetMouseMoveSpeed((int)obj.Value);
            viewModel.IsSetting = false;
        }

        private void DoubleClickSpeedSlider_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var obj = sender as Slider;
            viewModel.SetMouseDoubleClickSpeed((int)obj.Value);
            viewModel.IsSetting = false;
        }

        private void MouseScrollSlider_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var obj = sender as Slider;
            viewModel.SetMouseWheelLines((int)obj.Value);
            viewModel.IsSetting = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            viewModel.StartOnScreenKeyboard();
        }

        private void ZoomInBtn_Click(object sender, RoutedEventArgs e)
        {
            viewModel.OpenMagnifier((int)EnumScreenScaleType.ZoomIn);
        }

        private void ZoomOutBtn_Click(object sender, RoutedEventArgs e)
        {
            viewModel.OpenMagnifier((int)EnumScreenScaleType.ZoomOut);
        }

        private void MagnifierCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            viewModel.OpenMagnifier((int)EnumScreenScaleType.ZoomCenter);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            viewModel.HighContrast();
        }

        private void startshutdownBtn_Click(object sender, RoutedEventArgs e)
        {
            // The overlay and dialog are shown together, and the time text is refreshed so the
            // dialog shows the current value.
            ShutdownDisable.Visibility = Visibility.Visible;
            ShutdownDialog.Visibility = Visibility.Visible;
            viewModel.UpdateShutdownTimeText();
        }

        private void cancelshutdownBtn_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled while CancelShutdown runs, and the sender is re-enabled
            // afterward.
            this.cancelshutdownBtn.IsEnabled = false;
            var obj = sender as Button;
            viewModel.CancelShutdown();
            obj.IsEnabled = true;
            // Re-enables the start button and combobox and hides the countdown panel, undoing what
            // shutdownYesBtn_Click set.
            this.startshutdownBtn.IsEnabled = true;
            this.AutoShutDownCombobox.IsEnabled = true;
            ShutDownTimePanel.Visibility = Visibility.Collapsed;
        }

        private void shutdownYesBtn_Click(object sender, RoutedEventArgs e)
        {
            // Locks the start button and combobox so the schedule can't be changed while a
            // shutdown is pending.
            this.startshutdownBtn.IsEnabled = false;
            this.AutoShutDownCombobox.IsEnabled = false;
            ShutdownDisable.Visibility = Visibility.Collapsed;
            ShutdownDialog.Visibility = Visibility.Collapsed;
            viewModel.StartShutdown();
            // Runs after StartShutdown so the text reflects the shutdown just started.
            viewModel.UpdateShutdownTimeText();
            ShutDownTimePanel.Visibility = Visibility.Visible;
        }

        private void shutdownNoBtn_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog without touching shutdown state.
            ShutdownDisable.Visibility = Visibility.Collapsed;
            ShutdownDialog.Visibility = Visibility.Collapsed;
        }

        private void connectDisplay_Click(object sender, RoutedEventArgs e)
        {
            viewModel.ShowConnectDisplayPanel();
        }

        private void powersleepBtn_Click(object sender, RoutedEventArgs e)
        {
            viewModel.ShowPowerAndSleep();
        }

        private void MouseSpeedSlider_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Sets IsSetting while the slider is pressed; the mouse-up handlers clear it.
            viewModel.IsSetting = true;
        }

        private void InternalBtn_Click(object sender, RoutedEventArgs e)
        {
            // Each projection button passes its option as an int.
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
    }
}
