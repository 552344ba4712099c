using System;
using System.IO;
using System.Windows;
using System.Windows.Resources;

namespace SelsaRio.ScenaMax
{
    /// <summary>
    /// Reads and writes gamma ramps as three comma-separated text lines: red, green, blue, with one
    /// value per ramp entry.
    /// </summary>
    internal static class SceneDataProvider
    {
        /// <summary>
        /// Any failure, such as a missing resource, a short line or a value outside 0–65535,
        /// returns false. Entries parsed before the failure stay written.
        /// </summary>
        internal static bool ReadResourceRamp(ref GdiAPIs.RAMP ramp, string resourceName)
        {
            try
            {
                StreamResourceInfo info = Application.GetResourceStream(new Uri("pack://application:,,,/ScenaMax/Resource/Scene/" + resourceName, UriKind.Absolute));
                string[] world1, world2, world3;
                world1 = world2 = world3 = null;
                using (StreamReader reader = new StreamReader(info.Stream))
                {
                    world1 = reader.ReadLine().Split(',');
                    world2 = reader.ReadLine().Split(',');
                    world3 = reader.ReadLine().Split(',');
                }
                if (world1 != null && world2 != null && world3 != null)
                {
                    // Fields beyond ramp.Red.Length are ignored, including the empty one after a
                    // trailing comma.
                    for (int i = 0; i < ramp.Red.Length; ++i)
                    {
                        ramp.Red[i] = (ushort)ushort.Parse(world1[i]);
                        ramp.Green[i] = (ushort)ushort.Parse(world2[i]);
                        ramp.Blue[i] = (ushort)ushort.Parse(world3[i]);
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Only a missing file returns false. A short line or a bad value throws to the caller.
        /// </summary>
        internal static bool ImportRampData(ref GdiAPIs.RAMP ramp, string filePath)
        {
            if (!File.Exists(filePath))
            {
                return false;
            }
            string[] world1, world2, world3;
            world1 = world2 = world3 = null;
            using (StreamReader reader = new StreamReader(filePath))
            {
                world1 = reader.ReadLine().Split(',');
                world2 = reader.ReadLine().Split(',');
                world3 = reader.ReadLine().Split(',');
            }
            if (world1 != null && world2 != null && world3 != null)
            {
                for (int i = 0; i < ramp.Red.Length; ++i)
                {
                    ramp.Red[i] = (ushort)ushort.Parse(world1[i]);
                    ramp.Green[i] = (ushort)ushort.Parse(world2[i]);
                    ramp.Blue[i] = (ushort)ushort.Parse(world3[i]);
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        internal static bool ExportRampData(ref GdiAPIs.RAMP ramp, string filePath)
        {
            try
            {
                string world1, world2, world3;
                world1 = world2 = world3 = "";
                // Each value ends with a comma, e.g. "255,511,767,". The readers accept this
                // because they stop at the ramp length.
                for (int i = 0; i < ramp.Red.Length; i++)
                {
                    world1 += ramp.Red[i].ToString() + ",";
                    world2 += ramp.Green[i].ToString() + ",";
                    world3 += ramp.Blue[i].ToString() + ",";
                }
                using (StreamWriter sw = new StreamWriter(filePath, false))
                {
                    sw.WriteLine(world1);
                    sw.WriteLine(world2);
                    sw.WriteLine(world3);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
