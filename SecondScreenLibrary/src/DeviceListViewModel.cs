/*
 * Keeps a bindable list of display devices, one entry per screen that SecondScreenUtil can match
 * to a display device, with a friendly name added from DisplayUtil.Query. The constructor fills it
 * once and RefreshListCommand rebuilds it. Each rebuild runs on the application dispatcher, clears
 * the list and adds fresh DeviceInfo objects, so entries from an earlier rebuild are not reused.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Input;

namespace SecondScreenLibrary
{
    public class DeviceListViewModel
    {
        private System.Collections.ObjectModel.ObservableCollection<DeviceInfo> displayDevList = new System.Collections.ObjectModel.ObservableCollection<DeviceInfo>();
        public System.Collections.ObjectModel.ObservableCollection<DeviceInfo> DisplayDevList
        {
            get
            {
                return displayDevList;
            }
        }
        private object LockDisplayObj = new object();

        public DeviceListViewModel()
        {
            // Registers the lock with WPF binding so the bound view coordinates its access to the
            // collection with that lock object.
            BindingOperations.EnableCollectionSynchronization(displayDevList, LockDisplayObj);
            Init();
        }


        public ICommand RefreshListCommand
        {
            get
            {
                // A new RelayCommand is created on every read of the property; executing any of
                // them rebuilds the device list.
                return new RelayCommand(parameter =>
                {
                    RefreshDisplayDevices();
                });
            }
        }

        /// <summary>
        /// Linear search by exact device name that returns the first match; a null or empty name,
        /// or no match, gives null.
        /// </summary>
        public DeviceInfo GetDevice(string deviceName)
        {
            if (String.IsNullOrEmpty(deviceName))
            {
                return null;
            }

            foreach (var item in displayDevList)
            {
                if (item.DeviceName == deviceName)
                {
                    return item;
                }
            }

            return null;
        }

        private void Init()
        {
            RefreshDisplayDevices();
        }

        /// <summary>
        /// 更新所有操作界面
        /// </summary>
        private void RefreshDisplayDevices()
        {
            // UI_UPATE
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // Dispatcher.Invoke runs the rebuild on the UI thread and waits for it, so a
                // caller on another thread blocks until the list has been replaced.
                UpdateDeviceList(SecondScreenUtil.GetDevicesFromAllScreens());
            });
        }

        private void UpdateDeviceList(List<DisplayUtil.DisplayDevice> displayDevs)
        {
            if (displayDevList != null && displayDevList.Count > 0)
            {
                // Clearing comes before the null check, so a null device list leaves the
                // collection empty rather than stale.
                displayDevList.Clear();
            }

            if (displayDevs == null)
            {
                return;
            }

            var friendlyNameDict = DisplayUtil.Query();

            foreach (var dev in displayDevs)
            {
                var friendlyName = string.Empty;
                // With no dictionary the name stays empty; when the dictionary lacks the key,
                // TryGetValue sets it to null.
                friendlyNameDict?.TryGetValue(dev.DeviceName, out friendlyName);
                DeviceInfo devInfo = new DeviceInfo(dev.DeviceName, dev.DeviceString, dev.DeviceID, dev.DeviceKey, dev.StateFlags, friendlyName);
                displayDevList.Add(devInfo);
            }
        }
    }
}
