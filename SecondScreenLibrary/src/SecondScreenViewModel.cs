/*
 * Top-level view model that owns a window-list view model and a device-list view model and exposes
 * commands for a view. Moving windows takes the current selection from the window list and passes
 * it, with a device name and a bounds type, to SecondScreenUtil.MoveWindows, raising
 * OnMoveWindowsCompleted on success. Display setting changes rebuild the device list and raise
 * OnDevListRefreshed. Dispose, also run when the dispatcher shuts down, removes the display
 * handler and disposes the window list, which stops its polling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace SecondScreenLibrary
{
    public class SecondScreenViewModel : ISecondScreen, IDisposable
    {
        // Delegate
        public delegate void dlg_MoveWindowsCompleted();
        // Event
        public event dlg_MoveWindowsCompleted OnMoveWindowsCompleted;
        /// <summary>
        /// Raised with a null sender and null arguments after each display settings change.
        /// </summary>
        public event EventHandler OnDevListRefreshed;

        // WindowList ViewModel
        private WindowListViewModel wndListViewModel = new WindowListViewModel();
        public WindowListViewModel WndListViewModel
        {
            get
            {
                return wndListViewModel;
            }
        }

        // DeviceList ViewModel
        private DeviceListViewModel devListViewModel = new DeviceListViewModel();
        public DeviceListViewModel DevListViewModel
        {
            get
            {
                return devListViewModel;
            }
        }

        /// <summary>
        /// Field initializers run before this body, so both child view models have already filled
        /// their lists and the window polling has started when Init runs.
        /// </summary>
        public SecondScreenViewModel()
        {
            Init();
        }

        public ICommand MoveWindowCommand
        {
            get
            {
                // The parameter must be a Tuple of device name and bounds type name; any other
                // value makes the cast throw.
                return new RelayCommand(parameter =>
                  {
                      var item = (Tuple<string, string>)parameter;
                      string devName = item.Item1;
                      string boundsType = item.Item2;
                      onMoveWindowCmdInvoked(devName, BoundsUtil.GetType(boundsType));
                  });
            }
        }

        public ICommand UpdateSelectedWindows
        {
            get
            {
                return new RelayCommand(parameter =>
                {
                    // While a window-list update is in progress the selection change is dropped,
                    // not queued.
                    if (WndListViewModel.IsWindowsUpdating)
                    {
                        return;
                    }

                    List<WindowInfo> selectedWnds = new List<WindowInfo>();
                    try
                    {
                        // A parameter that is not an IList of WindowInfo leaves the list empty,
                        // and passing that on clears the selection and every window ID.
                        selectedWnds = ((System.Collections.IList)parameter).Cast<WindowInfo>().ToList();
                    }
                    catch 
                    {
                    }

                    WndListViewModel.UpdateSelectedWindows(selectedWnds);
                });
            }
        }

        /// <summary>
        /// Change bounds type
        /// </summary>
        public ICommand ApplyBoundsType
        {
            get
            {
                return new RelayCommand(parameter =>
                {
                    if (WndListViewModel.IsWindowsUpdating)
                    {
                        return;
                    }

                    // Expects a Tuple of the bounds type name and the windows currently selected;
                    // any other value makes the cast throw.
                    var item = (Tuple<string, List<WindowInfo>>)parameter;
                    string boundsType = item.Item1;
                    List<WindowInfo> toApplySelectedWndList = item.Item2;
                    WndListViewModel.ApplyBoundsType(boundsType, toApplySelectedWndList);
                });
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Removing a handler that is not attached has no effect, so this line is harmless when
            // Dispose runs both from shutdown and from a caller.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
            WndListViewModel.Dispose();
        }

        public WindowListViewModel GetWndViewModel()
        {
            return WndListViewModel;
        }


        public DeviceListViewModel GetDevViewModel()
        {
            return DevListViewModel;
        }

        /// <summary>
        /// 程序初始化
        /// </summary>
        private void Init()
        {
            // 设置过滤
            WindowUtil.SetFilter(new List<string>()
            {
                "PELRAVELWindowExplorer",
                "Gaming OSD",
                "PELRAVEL Display Kit"
            });
            // DisplaySettingsChanged is a static event, so it keeps this instance reachable until
            // Dispose removes the handler.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            // Hooking dispatcher shutdown makes Dispose run when the application exits even if no
            // caller disposes this object.
            System.Windows.Application.Current.Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
        }

        private void onMoveWindowCmdInvoked(string deviceName, BoundsType type)
        {
            // GetSelectedWindows returns the live list that window updates can change or replace,
            // so a copy without null entries is taken before moving.
            List<WindowInfo> selectedWndList = WndListViewModel.GetSelectedWindows();
            // Nothing is moved for a bounds type with zero rectangles or when no window is
            // selected.
            if (BoundsUtil.GetCount(type) == 0 || selectedWndList.Count == 0)
            {
                return;
            }

            List<WindowInfo> cloneWndList = new List<WindowInfo>();
            foreach (var item in selectedWndList)
            {
                if (item != null)
                {
                    cloneWndList.Add(item);
                }
            }

            // The completed event fires only when MoveWindows reports success.
            if (SecondScreenUtil.MoveWindows(cloneWndList, type, deviceName))
            {
                if (OnMoveWindowsCompleted != null)
                {
                    OnMoveWindowsCompleted();
                }
            }

        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // RefreshDisplayDevices marshals to the dispatcher itself, so the rebuild reaches the
            // UI thread whichever thread raises this event.
            DevListViewModel.RefreshListCommand.Execute(null);
            if (OnDevListRefreshed != null)
            {
                OnDevListRefreshed(null, null);
            }
        }

        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            Dispose();
        }
    }
}
