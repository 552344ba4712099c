/*
 * Static helpers that match WinForms screens to display devices and lay windows out on one screen.
 * MoveWindows finds the named screen's working area, asks BoundsUtil to split it into rectangles
 * for a bounds type, then moves each window into the rectangle picked by its window ID and brings
 * it to the foreground. Every method walks Screen.AllScreens afresh, so results follow the current
 * monitor set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SecondScreenLibrary
{
    class SecondScreenUtil
    {
        /// <summary>
        /// The private constructor blocks instances; the class is used through its static members.
        /// </summary>
        private SecondScreenUtil()
        {
        }

        public static bool IsPrimary(DisplayUtil.DisplayDevice device)
        {
            return DisplayUtil.IsPrimaryDevice(device);
        }

        /// <summary>
        /// Get primary monitor from screen list
        /// </summary>
        /// <param name="primaryDev"></param>
        /// <returns></returns>
        public static bool GetPrimaryDevice(ref DisplayUtil.DisplayDevice primaryDev)
        {
            DisplayUtil.DisplayDevice tmpDev;

            // Returns the first screen whose matched device is primary. Screens that FindDevice
            // cannot match are skipped, and on false primaryDev keeps the value the caller passed
            // in.
            foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
            {
                tmpDev = new DisplayUtil.DisplayDevice();
                if (DisplayUtil.FindDevice(screen.DeviceName, ref tmpDev))
                {
                    if (IsPrimary(tmpDev))
                    {
                        primaryDev = tmpDev;
                        return true;
                    }
                }
            }
            return false;
        }

        public static List<DisplayUtil.DisplayDevice> GetDevicesFromAllScreens()
        {
            List<DisplayUtil.DisplayDevice> devList = new List<DisplayUtil.DisplayDevice>();
            DisplayUtil.DisplayDevice tmpDev;
            foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
            {
                tmpDev = new DisplayUtil.DisplayDevice();
                // Screens without a matching device are left out, so the list can be shorter than
                // Screen.AllScreens.
                if (DisplayUtil.FindDevice(screen.DeviceName, ref tmpDev))
                {
                    devList.Add(tmpDev);
                }
            }
            return devList;
        }

        /// <summary>
        /// Get Screen information
        /// </summary>
        /// <param name="top"></param>
        /// <param name="left"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static bool GetScreenInfo(string devname, ref int top, ref int left, ref int height, ref int width)
        {
            System.Windows.Forms.Screen screen = null;
            // The first screen whose DeviceName equals devname exactly is used; with no match the
            // method returns false and leaves the ref values unchanged.
            foreach (System.Windows.Forms.Screen s in System.Windows.Forms.Screen.AllScreens)
            {
                if (s.DeviceName == devname)
                {
                    screen = s;
                    break;
                }
            }

            if (screen == null)
            {
                return false;
            }

            // WorkingArea excludes taskbars and docked toolbars, so windows are laid out inside
            // the usable desktop of that screen.
            top = screen.WorkingArea.Top;
            left = screen.WorkingArea.Left;            
            height = screen.WorkingArea.Height;
            width = screen.WorkingArea.Width;
            return true;
        }

        public static bool MoveWindows(List<WindowInfo> wndList, BoundsType type, string devName)
        {
            try
            {
                int top = 0;
                int left = 0;
                int height = 0;
                int width = 0;
                if (!GetScreenInfo(devName, ref top, ref left, ref height, ref width))
                {
                    return false;
                }

                // Rect takes left, top, width, height in that order, while GetScreenInfo fills
                // top, left, height, width.
                List<System.Windows.Rect> boundList = BoundsUtil.Calculate(type, new System.Windows.Rect(left, top, width, height));
                if (boundList == null)
                {
                    return false;
                }

                for (int index = 0; index < wndList.Count; index++)
                {
                    // Window IDs start at 1 and map to rectangles by position, so ID 2 uses
                    // boundList[1]. A window with ID 0 gives -1 and is skipped, which leaves
                    // unnumbered windows where they are.
                    int bounds_index = wndList[index].GetID() - 1;
                    if (bounds_index < 0)
                    {
                        continue;
                    }

                    MoveWindowWithParent(wndList[index].Hwnd, boundList[bounds_index]);
                } 
            }
            catch(Exception ex)
            {
                // An exception from lookup, layout or moving, including an ID beyond the rectangle
                // count, ends the whole call with false; windows already moved stay moved.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Move window to target area and focus
        /// </summary>
        /// <param name="wndInfo"></param>
        /// <param name="targetArea"></param>
        /// <returns></returns>
        private static bool MoveWindowWithParent(IntPtr hWnd, System.Windows.Rect targetArea)
        {
            // A zero handle is rejected without touching any window.
            if (hWnd == IntPtr.Zero)
            {
                return false;
            }

            // Move window to second screen
            WindowUtil.MoveWindowWithParent(hWnd, targetArea);
            // Activation follows the move so the moved window ends up in front.
            WindowUtil.SetForegroundWindowInternal(hWnd);
            return true;
        }
    }
}
