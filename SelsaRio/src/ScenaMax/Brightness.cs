/*
 * Reads and sets display brightness through the WMI classes WmiMonitorBrightness and
 * WmiMonitorBrightnessMethods in root\WMI. InitBrightness fills CurrentBrightness and
 * BrightnessLevel and sets IsEnabled; GetBrightness refreshes only CurrentBrightness, and
 * SetBrightness sends a new level. GetCurrentBrightnessLevelIndex needs the BrightnessLevel left
 * by a successful InitBrightness. A CurrentBrightness of 255 stands for "no reading", and the WMI
 * methods catch their exceptions and return false.
 */
using System;
using System.Management;
using System.Windows;


namespace SelsaRio.ScenaMax
{
    public static class Brightness
     {
        /// <summary>
        /// 255 is both the starting value and the no-reading value, so a reading of 255 counts as
        /// none.
        /// </summary>
        public static byte CurrentBrightness = 255;
        public static byte[] BrightnessLevel = null;
        public static bool IsEnabled = false;

        //"_" means it's a member variable but not a property
        static ManagementScope _scope;
        /// <summary>
        /// Built on first use and reused by later calls.
        /// </summary>
        static SelectQuery _queryCurrentBrightness;
        static SelectQuery _queryBrightnessMethod;

        /// <summary>
        /// Stops at the first object with a CurrentBrightness other than 255 and a non-null Level
        /// array. If no object has both, the last object's values stay in the fields and the result
        /// is false.
        /// </summary>
        public static bool InitBrightness()
        {
            bool result = false;

            ManagementScope scope = new ManagementScope(@"root\WMI");
            SelectQuery query = new SelectQuery("WmiMonitorBrightness");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
            ManagementObjectCollection col = null;
            try
            {
                col = searcher.Get();
                foreach (ManagementObject m in col)
                {
                    //Bug Fixed : there are two WMI objects having information about Brightness (CurrentBrightness & Levels)
                    //               CurrentBrightness is unknown on one object and Levels is unknown on the other
                    //               the object having CurrentBrightness is the USB monitor so need to check this.
                    CurrentBrightness = (byte)m.GetPropertyValue("CurrentBrightness");
                    BrightnessLevel = new byte[(uint)m.GetPropertyValue("Levels")];
                    BrightnessLevel = (byte[])m.GetPropertyValue("Level");

                    if (CurrentBrightness != 255 && BrightnessLevel != null)
                    {
                        break;
                    }
                }
                if (CurrentBrightness != 255 && BrightnessLevel != null)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception)
            {
                    result = false;
            }


            // Disposed whether or not the query worked; col stays null when Get threw.
            if (col != null)
            {
                col.Dispose();
            }

            searcher.Dispose();

            IsEnabled = result;

            return result;
        }

        /// <summary>
        /// Same scan for CurrentBrightness alone, keeping the first value other than 255. Returns
        /// false when every object reports 255 or the query throws.
        /// </summary>
        public static bool GetBrightness()
        {
            bool result = true;

            if (_scope == null)
            {
                _scope = new ManagementScope(@"root\WMI");
            }

            if (_queryCurrentBrightness == null)
            {
                _queryCurrentBrightness = new SelectQuery("WmiMonitorBrightness");
            }

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(_scope, _queryCurrentBrightness);
            ManagementObjectCollection col = null;
            try
            {
                col = searcher.Get();
                foreach (ManagementObject m in col)
                {
                    //Bug Fixed : there are two WMI objects having information about Brightness (CurrentBrightness & Levels)
                    //               CurrentBrightness is unknown on one object and Levels is unknown on the other
                    //               the object having CurrentBrightness is the USB monitor so need to check this.
                    CurrentBrightness = (byte)m.GetPropertyValue("CurrentBrightness");
                    if (CurrentBrightness != 255)
                    {
                        break;
                    }
                }
                if (CurrentBrightness != 255)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception)
            {
                result = false;
            }

            if (col != null)
            {
                col.Dispose();
            }
            searcher.Dispose();

            return result;
        }

        /// <summary>
        /// Returns false without calling WMI when value equals the cached CurrentBrightness, which
        /// this method does not update. Otherwise it calls WmiSetBrightness on the first object
        /// only, with a timeout of UInt32.MaxValue. value is cast to byte, so 300 would be sent as
        /// 44. Returns true whenever no exception occurs, even when no object was found.
        /// </summary>
        public static bool SetBrightness(int value)
        {
            if(value == CurrentBrightness)
            {
                return false;
            }

            bool result = true;

            if (_scope == null)
            {
                _scope = new ManagementScope(@"root\WMI");
            }

            if (_queryBrightnessMethod == null)
            {
                _queryBrightnessMethod = new SelectQuery("WmiMonitorBrightnessMethods");
            }

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(_scope, _queryBrightnessMethod);
            ManagementObjectCollection col = null;

            try
            {
                col = searcher.Get();
                foreach (ManagementObject m in col)
                {
                    m.InvokeMethod("WmiSetBrightness", new object[] { UInt32.MaxValue, (byte)value });
                    break;
                }
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }
            if (col != null)
            {
                col.Dispose();
            }
            searcher.Dispose();

            return result;
        }


        /// <summary>
        /// Returns the first position in BrightnessLevel equal to CurrentBrightness, or 0 when none
        /// matches; levels {0, 25, 50, 75, 100} with current 50 give 2.
        /// </summary>
        public static int GetCurrentBrightnessLevelIndex()
        {
            for( int i = 0; i < BrightnessLevel.Length; i++ )
            {
                if(BrightnessLevel[i] == CurrentBrightness)
                {
                    return i;
                }
            }
            return 0;
        }
    }
}
