/*
 * Keeps a bindable list of top-level windows from WindowUtil plus a selection whose windows hold
 * slot IDs from 1 to the rectangle count of the current bounds type. A PollingTask with a 3000 ms
 * period calls a handler that, when handles or titles differ from the last snapshot, fetches
 * windows and icons again and merges them on the dispatcher, reusing WindowInfo objects so
 * selection and IDs survive. Merges and the two public selection methods take LockWndListsObj and
 * set IsWindowsUpdating meanwhile. Renumbering clears out-of-range or duplicate IDs and gives free
 * slots to selected windows lacking one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Data;

namespace SecondScreenLibrary
{
    public class WindowListViewModel : INotifyPropertyChanged
    {
        private const int POLLING_PERIOD_MILLI_SECONDS = 3000;

        // 已保存的候选窗口清单        
        private List<WindowInfo> SelectedWndList = new List<WindowInfo>();
        /// <summary>
        /// Last merged windows by handle, used both to detect changes between polls and to find
        /// WindowInfo objects to reuse in a merge.
        /// </summary>
        private Dictionary<IntPtr, WindowInfo> LastWndDictionary = new Dictionary<IntPtr, WindowInfo>();

        /// <summary>
        /// Created with the 3000 ms period; it is started in Init and closed in Dispose.
        /// </summary>
        PollingTask WindowListUpdatePolling = new PollingTask(POLLING_PERIOD_MILLI_SECONDS);

        private System.Collections.ObjectModel.ObservableCollection<WindowInfo> windowInfoList = new System.Collections.ObjectModel.ObservableCollection<WindowInfo>();
        public System.Collections.ObjectModel.ObservableCollection<WindowInfo> WindowInfoList
        {
            get
            {
                return windowInfoList;
            }
        }

        private System.Collections.ObjectModel.ObservableCollection<string> boundsTypeList = new System.Collections.ObjectModel.ObservableCollection<string>();
        public System.Collections.ObjectModel.ObservableCollection<string> BoundsTypeList
        {
            get
            {
                return boundsTypeList;
            }
        }

        /// <summary>
        /// Name of the current bounds type, parsed by BoundsUtil.GetType wherever a rectangle count
        /// is needed; it stays empty until InitBounds sets it.
        /// </summary>
        private string CurBoundsType = string.Empty;
        /// <summary>
        /// LockSelectedWndsObj guards swapping and renumbering the selection, LockWndListsObj
        /// serializes whole updates, LockWindowObj is shared with WPF binding for windowInfoList,
        /// and LockWindowUpdating guards the updating flag.
        /// </summary>
        private object LockSelectedWndsObj = new object();
        private object LockWndListsObj = new object();
        private object LockWindowObj = new object();
        private object LockWindowUpdating = new object();

        private bool isWindowListUpdating = false;
        public bool IsWindowsUpdating
        {
            get
            {
                return isWindowListUpdating;
            }
        }

        public WindowListViewModel()
        {
            BindingOperations.EnableCollectionSynchronization(windowInfoList, LockWindowObj);
            Init();
        }

        /// <summary>
        /// Change bounds type
        /// </summary>
        /// <param name="boundsType"></param>
        public void ApplyBoundsType(string boundsType, List<WindowInfo> selectedWnds)
        {
            // serialize thread: select windows update, create window list update.
            lock (LockWndListsObj)
            {
                // Set before counting so the checks below use the rectangle count of the new type.
                CurBoundsType = boundsType;

                OnWindowListUpdatingBegin();

                int boundsCount = GetBoundsCount();
                // A null selection counts as zero and leaves the current selection and IDs
                // untouched.
                int selectedCount = selectedWnds == null ? 0 : selectedWnds.Count;
                if (selectedCount > 0)
                {
                    int maxWndId = GetMaxWindowID(selectedWnds);
                    // Example with a two-rectangle type: three windows holding IDs 1, 2 and 3 lose
                    // the ID 3 window and are renumbered; two windows holding IDs 1 and 3 are only
                    // renumbered, moving the second to slot 2. When neither case applies,
                    // SelectedWndList is not replaced.
                    if (selectedCount > boundsCount)
                    {
                        RemoveSelectedWindows(boundsCount, selectedWnds);
                        RefreshSelectedWnds(selectedWnds);
                    }
                    else if (maxWndId > boundsCount)
                    {
                        RefreshSelectedWnds(selectedWnds); 
                    }
                }
                OnWindowListUpdatingEnd();
            }
        }

        /// <summary>
        /// 更新所选窗口清单
        /// </summary>
        /// <param name="selectedWnds"></param>
        public void UpdateSelectedWindows(List<WindowInfo> selectedWnds)
        {
            // serialize thread: select windows update, create window list update.
            lock (LockWndListsObj)
            {
                OnWindowListUpdatingBegin();

                int boundsCount = GetBoundsCount();
                // With no rectangles for the current type, every selected window is unselected and
                // the list emptied.
                if (boundsCount <= 0)
                {
                    ClearSelectedWindows(selectedWnds);
                }
                else if (selectedWnds.Count > boundsCount)
                {
                    // Removes the entry at index Count - 2: with three windows selected and two
                    // rectangles, the second entry is unselected and removed, leaving two. One
                    // entry is removed per call.
                    RemoveSelectedWindow(selectedWnds, selectedWnds.Count - 2);
                }

                // The given list becomes SelectedWndList, and IDs are renumbered against it.
                RefreshSelectedWnds(selectedWnds);

                OnWindowListUpdatingEnd();
            }
        }

        public List<WindowInfo> GetSelectedWindows()
        {
            // Returns the live list, not a copy; later updates can modify or replace it.
            return SelectedWndList;
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {

            // The handler is removed before closing so no further polls reach this instance.
            WindowListUpdatePolling.OnHandleTask -= WindowListUpdatePolling_OnHandleTask;
            WindowListUpdatePolling.Close();
        }

        /// <summary>
        /// 程序初始化
        /// </summary>
        private void Init()
        {
            // Bounds come first so CurBoundsType has a rectangle count before the first merge
            // renumbers; polling starts only after the first list has been loaded.
            InitBounds();

            // 初始化窗口清单结果集
            RefreshWindowList();

            // 初始化窗口清单结果集轮循线程
            WindowListUpdatePolling.OnHandleTask += WindowListUpdatePolling_OnHandleTask;
            WindowListUpdatePolling.Start();
        }

        private void InitBounds()
        {
            List<BoundsType> typeList = new List<BoundsType>()
            {
                BoundsType.DualHorizontal,
                BoundsType.DualVertical,
                BoundsType.TripleLeft,
                BoundsType.TripleRight
            };

            foreach(BoundsType type in typeList)
            {
                if (type != BoundsType.None)
                {
                    // The first listed type, DualHorizontal, becomes the starting bounds type.
                    if (string.IsNullOrEmpty(CurBoundsType))
                    {
                        CurBoundsType = type.ToString();
                    }

                    boundsTypeList.Add(type.ToString());
                }
            }
        }

        private int GetBoundsCount()
        {
            // Recomputed from the name on every call, so it follows a bounds change made by
            // ApplyBoundsType at once.
            return BoundsUtil.GetCount(BoundsUtil.GetType(CurBoundsType));
        }

        /// <summary>
        /// 获得当前窗口信息（包含窗口图标）
        /// </summary>
        /// <returns></returns>
        private List<WindowInfo> GetWindowList()
        {
            List<WindowInfo> wndList = WindowUtil.GetWindowList();
            foreach (var item in wndList)
            {
                // The big icon is preferred and the small one is fetched only when no big icon is
                // found; either result may be null.
                System.Windows.Media.Imaging.BitmapImage bmp = WindowIcon.GetWindowBigIcon(item.Hwnd);
                if (bmp == null)
                {
                    bmp = WindowIcon.GetWindowIcon(item.Hwnd);
                }
                item.SetImg(bmp);
            }
            return wndList;
        }

        private int GetMaxWindowID(List<WindowInfo> wndList)
        {
            // Starts at 0, so an empty list or windows without IDs give 0.
            int maxId = 0;
            foreach (var item in wndList)
            {
                if (item.GetID() > maxId)
                {
                    maxId = item.GetID();
                }
            }
            return maxId;
        }

        /// <summary>
        /// 判断窗口清单或其标题是否有改变
        /// </summary>
        /// <returns></returns>
        private bool IsListChanged()
        {
            // 获得当前窗口列表
            List<WindowInfo> curWndList = WindowUtil.GetWindowList();

            // 比较窗口数与内容
            if (LastWndDictionary.Count != curWndList.Count)
            {
                return true;
            }

            WindowInfo lastWnd;
            // The list here is fetched without icons. A handle missing from the snapshot or a
            // changed title counts as a change; with equal counts, a different set of windows is
            // caught because some handle is missing.
            foreach (var curWnd in curWndList)
            {
                if (!LastWndDictionary.TryGetValue(curWnd.Hwnd, out lastWnd))
                {
                    return true;
                }

                // 比较窗口标题
                if (curWnd.WindowTitle != lastWnd.WindowTitle)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 更新最后窗口列表
        /// </summary>
        private void UpdateLastWindowDictionary()
        {
            // Rebuilt from the merged collection, keeping the first entry for each handle, so it
            // holds the objects the view shows.
            LastWndDictionary.Clear();
            foreach (var item in windowInfoList)
            {
                WindowInfo info;
                if (!LastWndDictionary.TryGetValue(item.Hwnd, out info))
                {
                    LastWndDictionary.Add(item.Hwnd, item);
                }
            }
        }

        /// <summary>
        /// 根据窗口从窗口列表中查询窗口
        /// </summary>
        /// <param name="wndDictionary"></param>
        /// <param name="hwnd"></param>
        /// <param name="wndInfo"></param>
        /// <returns></returns>
        private bool FindWindow(Dictionary<IntPtr, WindowInfo> wndDictionary, IntPtr hwnd, out WindowInfo wndInfo)
        {
            // wndInfo is null whenever false is returned.
            wndInfo = null;
            if (wndDictionary == null)
            {
                return false;
            }

            try
            {
                if (wndDictionary.TryGetValue(hwnd, out wndInfo))
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// 刷新整个窗口列表界面
        /// </summary>
        private void RefreshWindowList()
        {
            // Icons are loaded outside the Invoke call, so only the merge runs on the UI thread.
            // Exceptions are swallowed; the snapshot is then not updated, so the next poll still
            // sees a difference and tries again.
            try
            {
                List<WindowInfo> updatedWndList = GetWindowList();
                // UI_UPATE
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    UpdateWindowList(updatedWndList);
                });
            }
            catch
            {
           }
        }

        /// <summary>
        /// 更新窗口清单，不考虑选中状态
        /// </summary>
        /// <param name="updatedWndList"></param>
        private void UpdateWindowList(List<WindowInfo> updatedWndList)
        {
            // serialize thread: select windows update, create window list update.
            lock (LockWndListsObj)
            {
                OnWindowListUpdatingBegin();

                Dictionary<IntPtr, WindowInfo> currentWndDictionary = new Dictionary<IntPtr, WindowInfo>();
                List<WindowInfo> removedWndInfoList = new List<WindowInfo>();

                foreach (var updatedInfo in updatedWndList)
                {
                    WindowInfo existInfo;
                    // 已有的窗口则更新标题
                    if (FindWindow(LastWndDictionary, updatedInfo.Hwnd, out existInfo))
                    {
                        if (existInfo.WindowTitle != updatedInfo.WindowTitle)
                        {
                            existInfo.SetTitle(updatedInfo.WindowTitle);
                        }
                    }
                    // 新增的窗口则加入列表
                    else
                    {
                        // New windows get a fresh WindowInfo carrying the fetched icon, added to
                        // the bound collection.
                        existInfo = new WindowInfo(updatedInfo.Hwnd, updatedInfo.WindowTitle);
                        existInfo.SetImg(updatedInfo.bmpImg);
                        windowInfoList.Add(existInfo);
                    }

                    // A handle listed twice in the fetch is counted once.
                    if (!currentWndDictionary.ContainsKey(existInfo.Hwnd))
                    {
                        currentWndDictionary.Add(existInfo.Hwnd, existInfo);
                    }
                }

                // 获得需要删除的窗口
                for (int i = 0; i < windowInfoList.Count; i++)
                {
                    // Removals are collected first and applied after the scan so the indexed loop
                    // does not change the collection it walks.
                    if (!currentWndDictionary.ContainsKey(windowInfoList[i].Hwnd))
                    {
                        removedWndInfoList.Add(windowInfoList[i]);
                    }
                }

                // 删除窗口则移除列表中对应的窗口
                foreach (var item in removedWndInfoList)
                {
                    windowInfoList.Remove(item);
                    // Closing a selected window also drops it from the selection.
                    SelectedWndList.Remove(item);
                }

                // Renumbering runs after the removals, so a closed window's slot is free again and
                // the ID checks see only windows still shown.
                RefreshSelectedWnds(SelectedWndList);

                // The snapshot is rebuilt last so the next IsListChanged compares against the
                // merged result.
                UpdateLastWindowDictionary();

                OnWindowListUpdatingEnd();
            }
        }

        private void RefreshSelectedWnds(List<WindowInfo> selectedWnds)
        {
            Dictionary<int, WindowInfo> wndIdDictionary;
            lock (LockSelectedWndsObj)
            {
                // Keeps the caller's list object itself, so later edits to that list change the
                // selection.
                SelectedWndList = selectedWnds;
                // Three steps in order: map the valid IDs, clear every other ID, then fill free
                // slots.
                wndIdDictionary = CreateWndIdDictionary(SelectedWndList);
                ClearNotAvailableWindowIDs(wndIdDictionary);
                AssignWindowIds(SelectedWndList, wndIdDictionary);
            }
        }

        private void ClearSelectedWindows(List<WindowInfo> wndList)
        {
            try
            {
                foreach (var item in wndList)
                {
                    item.Selected = false;
                }
                // Items are unselected before the list is emptied; exceptions are swallowed.
                wndList.Clear();
            }
            catch
            {
            }
        }

        private void RemoveSelectedWindow(List<WindowInfo> selectedWndList, int index)
        {
            if (selectedWndList == null || index < 0)
                return;

            try
            {
                // An index past the end throws before anything changes, and the exception is
                // swallowed, leaving the list as it was.
                selectedWndList[index].Selected = false;
                selectedWndList.RemoveAt(index);
            }
            catch
            {
            }
        }

        private void RemoveSelectedWindows(int boundsCount, List<WindowInfo> selectedWndList)
        {
            if (selectedWndList == null)
                return;

            try
            {
                int totalNum = selectedWndList.Count;
                int rmMaxIndex = selectedWndList.Count;
                // Walks from the end, removing windows whose ID exceeds boundsCount, until the
                // count drops to boundsCount. Example: IDs 1, 2, 3, 4 with two rectangles remove
                // ID 4, then ID 3, and stop with two left. If fewer windows have IDs above
                // boundsCount, more than boundsCount remain.
                for (int i = 1; i <= totalNum; i++)
                {
                    int index = totalNum - i;
                    if (selectedWndList[index].GetID() > boundsCount)
                    {
                        selectedWndList[index].Selected = false;
                        selectedWndList.RemoveAt(index);
                        rmMaxIndex--;
                    }

                    if (rmMaxIndex == boundsCount)
                        break;
                }
            }
            catch
            {
            }
        }

        private Dictionary<int, WindowInfo> CreateWndIdDictionary(List<WindowInfo> selectedWndList)
        {
            Dictionary<int, WindowInfo> map = new Dictionary<int, WindowInfo>();

            int bounds_cnt = BoundsUtil.GetCount(BoundsUtil.GetType(CurBoundsType));
            foreach (var item in selectedWndList)
            {
                var id = item.GetID();
                // Only IDs in 1 to the rectangle count are kept, and when two windows share an ID
                // the first in the list keeps it: IDs 2, 2, 5 with three rectangles map only slot
                // 2, to the first window.
                if (id > 0 && id <= bounds_cnt && !map.ContainsKey(id))
                {
                    map.Add(id, item);
                }
            }
            return map;
        }

        /// <summary>
        /// 清除不存在的窗口序号
        /// </summary>
        /// <param name="wndIdDictionary"></param>
        private void ClearNotAvailableWindowIDs(Dictionary<int, WindowInfo> wndIdDictionary)
        {
            WindowInfo tmp;
            // Scans every shown window, not only the selected ones, and clears any ID whose slot
            // is not mapped to that same handle, so unselected windows and losing duplicates end
            // with ID 0.
            foreach (var item in windowInfoList)
            {
                var id = item.GetID();
                if (id > 0)
                {
                    if (!wndIdDictionary.ContainsKey(id) || !wndIdDictionary.TryGetValue(id, out tmp) || item.Hwnd != tmp.Hwnd)
                    {
                        item.ClearID();
                    }
                }
            }

        }

        /// <summary>
        /// 为所选窗口分配未使用的窗口序号
        /// </summary>
        /// <param name="selectedWndList"></param>
        /// <param name="wndIdDictionary"></param>
        private void AssignWindowIds(List<WindowInfo> selectedWndList, Dictionary<int, WindowInfo> wndIdDictionary)
        {
            var bounds_cnt = BoundsUtil.GetCount(BoundsUtil.GetType(CurBoundsType));
            // Each free slot goes to the first selected window with ID 0, in list order. Example:
            // three rectangles, A holding 2 and B, C without IDs; slot 1 goes to B and slot 3 to
            // C. Windows left over keep ID 0.
            for (int i = 1; i <= bounds_cnt; i++)
            {
                if (!wndIdDictionary.ContainsKey(i))
                {
                    foreach (var item in selectedWndList)
                    {
                        if (item.GetID() == 0)
                        {
                            item.SetID(i);
                            break;
                        }
                    }
                }
            }
        }

        private void OnWindowListUpdatingBegin()
        {
            // Readers use the flag only to skip input; the ordering of updates comes from
            // LockWndListsObj.
            lock (LockWindowUpdating)
            {
                isWindowListUpdating = true;
            }
        }

        private void OnWindowListUpdatingEnd()
        {
            lock (LockWindowUpdating)
            {
                isWindowListUpdating = false;
            }
        }

        /// <summary>
        /// 处理窗口列表刷新
        /// </summary>
        void WindowListUpdatePolling_OnHandleTask()
        {
            // On each poll only the cheap comparison runs; the full fetch with icons happens after
            // a change is seen.
            if (!IsListChanged())
                return;

            RefreshWindowList();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises a Property Changed event. Name is manually provided in this instance.
        /// </summary>
        /// <param name="PropertyName"></param>
        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Raise the PropertyChanged Event
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
