/*
 * Reads and writes gamma ramps as text: three lines of comma-separated unsigned 16-bit values, red
 * then green then blue. ReadResourceRamp loads the built-in scene ramps from embedded application
 * resources. ImportRampData and ExportRampData use the same layout in ordinary files, so an
 * exported ramp can be imported back.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Resources;

namespace SelsaRio.ScenaMax
{
    internal static class SceneDataProvider
    {
        /// <summary>
        /// Looks up the resource by pack URI under ScenaMax/Resource/Scene/ using the given name
        /// with no extension added. Any failure, such as a missing resource, a short file or an
        /// unparsable number, returns false, and entries parsed before the failure stay written in
        /// the ramp.
        /// </summary>
        internal static bool ReadResourceRamp(ref GdiAPIs.RAMP ramp, string resourceName)
        {
            try
            {
                StreamResourceInfo info = Application.GetResourceStream(new Uri("pack://application:,,,/ScenaMax/Resource/Scene/" + resourceName, UriKind.Absolute));
                string[] redValues, greenValues, blueValues;
                redValues = greenValues = blueValues = null;
                using (StreamReader reader = new StreamReader(info.Stream))
                {
                    redValues = reader.ReadLine().Split(',');
                    greenValues = reader.ReadLine().Split(',');
                    blueValues = reader.ReadLine().Split(',');
                }
                if (redValues != null && greenValues != null && blueValues != null)
                {
                    // Exactly ramp.Red.Length values are taken from each line, so extra parts,
                    // such as the empty one after a trailing comma, are ignored.
                    for (int i = 0; i < ramp.Red.Length; ++i)
                    {
                        ramp.Red[i] = ushort.Parse(redValues[i]);
                        ramp.Green[i] = ushort.Parse(greenValues[i]);
                        ramp.Blue[i] = ushort.Parse(blueValues[i]);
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
        /// Returns false only when the file is absent; read and parse errors reach the caller,
        /// unlike in ReadResourceRamp. Entries parsed before an error remain in the ramp.
        /// </summary>
        internal static bool ImportRampData(ref GdiAPIs.RAMP ramp, string filePath)
        {
            if (!File.Exists(filePath))
            {
                return false;
            }
            string[] redValues, greenValues, blueValues;
            redValues = greenValues = blueValues = null;
            using (StreamReader reader = new StreamReader(filePath))
            {
                redValues = reader.ReadLine().Split(',');
                greenValues = reader.ReadLine().Split(',');
                blueValues = reader.ReadLine().Split(',');
            }
            if (redValues != null && greenValues != null && blueValues != null)
            {
                for (int i = 0; i < ramp.Red.Length; ++i)
                {
                    ramp.Red[i] = ushort.Parse(redValues[i]);
                    ramp.Green[i] = ushort.Parse(greenValues[i]);
                    ramp.Blue[i] = ushort.Parse(blueValues[i]);
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Every value is followed by a comma, including the last, which the readers accept because
        /// they stop at the ramp length. The file is overwritten, and any write failure returns
        /// false.
        /// </summary>
        internal static bool ExportRampData(ref GdiAPIs.RAMP ramp, string filePath)
        {
            try
            {
                string redLine, greenLine, blueLine;
                redLine = greenLine = blueLine = "";
                for (int i = 0; i < ramp.Red.Length; i++)
                {
                    redLine += ramp.Red[i].ToString() + ",";
                    greenLine += ramp.Green[i].ToString() + ",";
                    blueLine += ramp.Blue[i].ToString() + ",";
                }
                using (StreamWriter sw = new StreamWriter(filePath, false))
                {
                    sw.WriteLine(redLine);
                    sw.WriteLine(greenLine);
                    sw.WriteLine(blueLine);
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
