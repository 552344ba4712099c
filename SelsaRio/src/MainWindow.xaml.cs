using SelsaRio.Interface;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace SelsaRio
{
    /// <summary>
    /// Shows the panels from CtrlUnit, one tab each. The selected panel is told when it is selected
    /// and unselected, and every panel is closed with the window.
    /// </summary>
    public partial class MainWindow : Window
    {
        private IControl selectedCtrl;

        public MainWindow()
        {
            InitializeComponent();
            foreach (TabItem tab in PanelTabs.Items)
            {
                tab.Content = CtrlUnit.GetCtrl((CtrlFactory.CtrlType)Enum.Parse(typeof(CtrlFactory.CtrlType), tab.Tag.ToString()));
            }
            CtrlUnit.GetCtrl(CtrlFactory.CtrlType.Display).OnControlEvent += Display_OnControlEvent;
        }

        /// <summary>
        /// The window's messages, such as WM_SETTINGCHANGE, go to the Setting panel.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            CtrlUnit.GetCtrl(CtrlFactory.CtrlType.Setting).ReceiveMessage(msg, wParam, lParam);
            return IntPtr.Zero;
        }

        private void PanelTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo boxes inside the panels raise SelectionChanged too, and it bubbles here.
            if (e.Source != PanelTabs)
            {
                return;
            }
            selectedCtrl?.Unselect();
            selectedCtrl = (PanelTabs.SelectedItem as TabItem)?.Content as IControl;
            selectedCtrl?.Select();
        }

        /// <summary>
        /// The Display panel changed a display setting: message 1 keeps it, 0 restores the
        /// previous one.
        /// </summary>
        private void Display_OnControlEvent(object sender, EventArgs e)
        {
            var keep = MessageBox.Show(this, "Keep these display settings?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
            CtrlUnit.GetCtrl(CtrlFactory.CtrlType.Display).ReceiveMessage(keep ? 1 : 0, IntPtr.Zero, IntPtr.Zero);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            foreach (TabItem tab in PanelTabs.Items)
            {
                (tab.Content as IControl).Close();
            }
        }
    }
}
