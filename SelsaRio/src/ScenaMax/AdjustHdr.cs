/*
 * Builds a family of 256 byte tone curves once, then for each frame picks one of them by how dark
 * the middle band of an image is, and applies it to a pixel buffer, to packed int pixels or to the
 * gamma ramp of every screen. InitHdr must run first. It fits two float curves from cubic segments
 * and composes them. It then blends the first curve toward identity in 256 steps and stores the
 * results as byte tables in m_listHdrTables. HdrToTable samples green bytes and turns the share of
 * dark samples into a table index through m_darkMappingIndex. It then moves a remembered index at
 * most ten steps per call, so the chosen curve changes gradually. In the desktop region, InitData
 * makes one DC per screen and a memory bitmap; SetGamma captures the first screen, runs the same
 * selection and writes the curve as one gamma ramp to all screens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Interop;
using System.Windows.Forms;

namespace SelsaRio.ScenaMax
{
    public static class AdjustHdr
    {
        /// <summary>
        /// Table length: each tone curve maps one 8-bit input level, so every table here has 256
        /// entries.
        /// </summary>
        private const int curveLines = 256;
        /// <summary>
        /// First float curve, filled by BuildMappingCurve; with the default points it passes
        /// (30,64), (98,128) and (128,144).
        /// </summary>
        private static float[] m_curveTable1 = new float[curveLines];
        private static float[] m_curveTable2 = new float[curveLines];
        /// <summary>
        /// Holds m_curveTable2[(int)m_curveTable1[x]], the two curves applied in turn; it becomes
        /// hdr table 0.
        /// </summary>
        private static float[] m_curveTableMix = new float[curveLines];
        private static byte[] m_hdrTableDark = new byte[curveLines];
        private static byte[] m_hdrTableLight = new byte[curveLines];
        /// <summary>
        /// Table chosen by the latest non-preview HdrToTable call; SetGamma, HdrToBuffer and
        /// GetBufferedTable read it.
        /// </summary>
        private static byte[] m_bufferedTable = new byte[curveLines];
        /// <summary>
        /// Kept apart from m_bufferedTable so preview calls leave the non-preview result as it was.
        /// </summary>
        private static byte[] m_previewBuffered = new byte[curveLines];

        /// <summary>
        /// 256 float curves; entry i applies the first curve's offset from identity scaled by (256
        /// - i)/256, then the second curve.
        /// </summary>
        private static List<float[]> m_listCurveTables = new List<float[]>();
        /// <summary>
        /// 256 byte curves, indexed 0 to 255, from which HdrToTable copies one per call.
        /// </summary>
        private static List<byte[]> m_listHdrTables = new List<byte[]>();


        /// <summary>
        /// 1/0.000976562 truncates to 1024, one slot for each value of the dark ratio times 1023.
        /// </summary>
        private static int[] m_darkMappingIndex = new int[(int)(1 / 0.000976562)];

        private static double[] histNorm = new double[3];
        /// <summary>
        /// Counts of sampled green levels for the latest call; hist sums them in three 32-level
        /// bins (0–31, 32–63, 64–95) and histNorm turns those into fractions of the sample count.
        /// </summary>
        private static int[] histogram = new int[curveLines];
        private static int[] hist = new int[3];

        private static byte luma;
        /// <summary>
        /// Share of samples below level 96, capped at 1.
        /// </summary>
        private static double darkRatio;
        /// <summary>
        /// Table index of the last non-preview call; -1 means no history, so the next call jumps
        /// straight to its target.
        /// </summary>
        private static int lastIndex = -1;
        private static int previewIndex = -1;
        /// <summary>
        /// Largest step the remembered index may move in one call when the target is further away.
        /// </summary>
        private const int hdrTableSwitchCount = 10;


        /// <summary>
        /// Fills contrastTable from x_start to x_dest with the cubic through (x_start,y_start),
        /// (x_mid1,y_mid1), (x_mid2,y_mid2) and (x_dest,y_dest), written in Lagrange form and
        /// clamped to 0–255. The four x values must differ, since each pairwise difference is a
        /// divisor. x_start is truncated to an int, and indices at or beyond tableSize are skipped.
        /// </summary>
        private static void GenerateContrastTable(float x_start, float y_start, float x_dest, float y_dest, float x_mid1, float y_mid1, float x_mid2, float y_mid2, float[] contrastTable, int tableSize)
        {
            float contrastCap = 0;
            // Each factor is a node's y divided by the product of its distances to the other three
            // nodes, so its basis term is 1 at that node and 0 at the other three.
            float fi_comp_value = (x_start - x_dest) * (x_start - x_mid1) * (x_start - x_mid2);
            float fi_comp_factor = y_start / fi_comp_value;
            fi_comp_value = (x_dest - x_start) * (x_dest - x_mid1) * (x_dest - x_mid2);
            float se_comp_factor = y_dest / fi_comp_value;
            fi_comp_value = (x_mid1 - x_start) * (x_mid1 - x_dest) * (x_mid1 - x_mid2);
            float th_comp_factor = y_mid1 / fi_comp_value;
            fi_comp_value = (x_mid2 - x_start) * (x_mid2 - x_dest) * (x_mid2 - x_mid1);
            float fh_comp_factor = y_mid2 / fi_comp_value;

            // Example: with nodes (0,0), (30,64), (98,128), (128,144), at i = 30 every term
            // holding (i - 30) is zero and the remaining term is 64, so the entry is 64 up to
            // float rounding.
            for (int i = (int)x_start; i <= x_dest && i < tableSize; i++)
            {
                contrastTable[i] = 0;

                fi_comp_value = (i - x_dest) * (i - x_mid1);
                fi_comp_value = fi_comp_value * (i - x_mid2);
                fi_comp_value = fi_comp_value * fi_comp_factor;
                contrastCap += fi_comp_value;

                fi_comp_value = (i - x_start) * (i - x_mid1);
                fi_comp_value = fi_comp_value * (i - x_mid2);
                fi_comp_value = fi_comp_value * se_comp_factor;
                contrastCap += fi_comp_value;

                fi_comp_value = (i - x_start) * (i - x_dest);
                fi_comp_value = fi_comp_value * (i - x_mid2);
                fi_comp_value = fi_comp_value * th_comp_factor;
                contrastCap += fi_comp_value;

                fi_comp_value = (i - x_start) * (i - x_dest);
                fi_comp_value = fi_comp_value * (i - x_mid1);
                fi_comp_value = fi_comp_value * fh_comp_factor;
                contrastCap += fi_comp_value;

                // Clamping keeps every entry a valid index into another 256-entry table, which
                // UniteCurve relies on.
                if (contrastCap < 0)
                {
                    contrastCap = 0;
                }
                if (contrastCap > 255)
                {
                    contrastCap = 255;
                }
                // The entry was zeroed above, so this stores the clamped value; contrastCap is
                // reset for the next index.
                contrastTable[i] += contrastCap;
                contrastCap = 0;
            }
        }

        /// <summary>
        /// Default nodes. The first curve has two segments, 0–128 and 129–255, meeting near
        /// (128,144). The second has three segments, 0–128, 128–190 and 190–255, whose shared end
        /// indices are written twice with the same node value. Every curve is pinned to (0,0) and
        /// (255,255) at its outer ends.
        /// </summary>
        private static void BuildMappingCurve(float[] table1, float[] table2, int tableSize)
        {
            GenerateContrastTable(0, 0, 128, 144, 30, 64, 98, 128, table1, tableSize);
            GenerateContrastTable(128 + 1, 144 + 1, 255, 255, 162, 162, 250, 249, table1, tableSize);

            GenerateContrastTable(0, 0, 128, 128, 48, 34, 78, 66, table2, tableSize);
            GenerateContrastTable(128, 128, 190, 195, 144, 150, 168, 176, table2, tableSize);
            GenerateContrastTable(190, 195, 255, 255, 210, 212, 230, 231, table2, tableSize);
        }


        /// <summary>
        /// Same segment ends as the default overload, with the two inner nodes of each segment
        /// taken from the lists in segment order. curve1pts must hold at least four points and
        /// curve2pts at least six, or the indexing throws; further points are ignored and neither
        /// list is changed.
        /// </summary>
        private static void BuildMappingCurve(float[] table1, float[] table2, int tableSize, ref List<System.Windows.Point> curve1pts, ref List<System.Windows.Point> curve2pts)
        {
            GenerateContrastTable(0, 0, 128, 144, (float)curve1pts[0].X, (float)curve1pts[0].Y, (float)curve1pts[1].X, (float)curve1pts[1].Y, table1, tableSize);
            GenerateContrastTable(128 + 1, 144 + 1, 255, 255, (float)curve1pts[2].X, (float)curve1pts[2].Y, (float)curve1pts[3].X, (float)curve1pts[3].Y, table1, tableSize);

            GenerateContrastTable(0, 0, 128, 128, (float)curve2pts[0].X, (float)curve2pts[0].Y, (float)curve2pts[1].X, (float)curve2pts[1].Y, table2, tableSize);
            GenerateContrastTable(128, 128, 190, 195, (float)curve2pts[2].X, (float)curve2pts[2].Y, (float)curve2pts[3].X, (float)curve2pts[3].Y, table2, tableSize);
            GenerateContrastTable(190, 195, 255, 255, (float)curve2pts[4].X, (float)curve2pts[4].Y, (float)curve2pts[5].X, (float)curve2pts[5].Y, table2, tableSize);
        }

        /// <summary>
        /// Composes the curves: mixedTable[x] = secondTable[(int)firstTable[x]], dropping the
        /// fraction of the first curve's value. Every firstTable value must lie in 0–255, which the
        /// clamping in GenerateContrastTable and the blend in BuildCurveTableList keep.
        /// </summary>
        private static void UniteCurve(float[] firstTable, float[] secondTable, ref float[] mixedTable, int tableSize)
        {
            int i;
            for (i = 0; i < tableSize; i++)
            {
                mixedTable[i] = secondTable[(int)firstTable[i]];
            }
        }

        private static void BuildCurveTableList()
        {
            float tmp;
            float[] mapIndex = new float[curveLines];
            m_listCurveTables.Clear();
            for (int i = 0; i < curveLines; i++)
            {

                // A fresh array for each entry, because the list keeps the reference.
                float[] curveTable = new float[256];
                for (int loop = 0; loop < curveLines; loop++)
                {
                    // mapIndex lies between loop and m_curveTable1[loop]. Example: if
                    // m_curveTable1[30] is 64, i = 128 gives 30 + (34/256) * 128 = 47, and i = 0
                    // gives 64.
                    tmp = ((m_curveTable1[loop] - loop) / 256);
                    mapIndex[loop] = loop + tmp * (curveLines - i);
                }

                UniteCurve(mapIndex, m_curveTable2, ref curveTable, curveLines);
                m_listCurveTables.Add(curveTable);
            }
        }

        /// <summary>
        /// Converts the float curves to bytes by truncation. Entry 0 is the composed curve, entries
        /// 1–254 are the blends of the same index, and entry 255 is the second curve alone, for 256
        /// entries in all.
        /// </summary>
        private static void BuildHdrTableList()
        {
            m_listHdrTables.Clear();
            for (int i = 0; i < curveLines; i++)
            {
                m_hdrTableDark[i] = (byte)m_curveTableMix[i];
                m_hdrTableLight[i] = (byte)m_curveTable2[i];
            }
            // The dark and light arrays go in by reference, so a later InitHdr rewrites them in
            // place after Clear has dropped the old list.
            m_listHdrTables.Add(m_hdrTableDark);
            for (int i = 1; i < curveLines - 1; i++)
            {
                byte[] curveTable = new byte[curveLines];
                for (int loop = 0; loop < curveLines; loop++)
                {
                    curveTable[loop] = (byte)m_listCurveTables[i][loop];
                }
                m_listHdrTables.Add(curveTable);
            }
            m_listHdrTables.Add(m_hdrTableLight);
        }


        /// <summary>
        /// Since 0.0009765625 is 1/1024, each entry is 256 - (i - 512), clamped to 0–255. Example:
        /// i up to 513 gives 255, i = 700 gives 68, and i of 768 or more gives 0. A dark ratio near
        /// or below one half therefore selects table 255, three quarters or more selects table 0,
        /// and values between ramp linearly.
        /// </summary>
        private static void BuildDarkMappingIndex()
        {
            for (int i = 0; i < 1024; i++)
            {
                m_darkMappingIndex[i] = curveLines - (int)(((double)i / 1024 - 0.5) / 0.0009765625);
                m_darkMappingIndex[i] = Math.Min(Math.Max(m_darkMappingIndex[i], 0), (curveLines - 1));
            }
        }

        /// <summary>
        /// Order matters: the float curves must exist before they are composed, and both before the
        /// blends and byte tables are built. HdrToTable indexes m_listHdrTables, which stays empty
        /// until this has run.
        /// </summary>
        internal static void InitHdr()
        {
            BuildMappingCurve(m_curveTable1, m_curveTable2, curveLines);
            UniteCurve(m_curveTable1, m_curveTable2, ref m_curveTableMix, curveLines);
            BuildCurveTableList();
            BuildHdrTableList();

            BuildDarkMappingIndex();
        }


        /// <summary>
        /// As the default InitHdr, with the inner curve nodes taken from the point lists.
        /// </summary>
        internal static void InitHdr(ref List<System.Windows.Point> curve1pts, ref List<System.Windows.Point> curve2pts)
        {
            BuildMappingCurve(m_curveTable1, m_curveTable2, curveLines, ref curve1pts, ref curve2pts);
            UniteCurve(m_curveTable1, m_curveTable2, ref m_curveTableMix, curveLines);
            BuildCurveTableList();
            BuildHdrTableList();

            BuildDarkMappingIndex();
        }


        /// <summary>
        /// buffer holds width*height pixels of four bytes each. Only byte 1 of every 32nd pixel in
        /// rows 3h/8 to 5h/8 is sampled; for 1920 x 1080 that is bytes 7680*405 to 7680*675 in
        /// steps of 128, or 16200 samples. The share of samples below 96 picks a target index, and
        /// the remembered index moves toward it, with preview and non-preview history kept apart.
        /// The chosen table is copied into table, which must hold at least 256 bytes.
        /// </summary>
        internal static void HdrToTable(ref byte[] buffer, int width, int height, ref byte[] table, bool isForPreview = false)
        {
            int pitch = 0, index = 0, i = 0;


            pitch = width * 4;
            histNorm = new double[3];
            histogram = new int[curveLines];
            hist = new int[3];

            for (index = pitch * (3 * height / 8); index < pitch * (5 * height / 8); index += 128)
            {
                luma = buffer[index + 1];
                histogram[luma] += 1;
                i++;
            }

            for (int j = 0; j < 3; j++)
            {
                for (int k = 0; k < 32; k++)
                {
                    hist[j] = hist[j] + histogram[j * 32 + k];
                }
            }

            // i is the number of samples taken in the loop above.
            double multiplier = 1.0 / i;

            for (int j = 0; j < 3; j++)
            {
                histNorm[j] = hist[j] * multiplier;
            }

            darkRatio = (histNorm[0] + histNorm[1] + histNorm[2]);
            if (darkRatio > 1) darkRatio = 1;
            // After the cap at 1, darkRatio * 1023 stays within 0–1023.
            int mappingIndex = m_darkMappingIndex[(int)(darkRatio * 1023)];
            if (isForPreview)
            {
                // Example: previewIndex 100 with target 200 becomes 110, then 120 on the next
                // call; a target of 105 is taken at once.
                if (previewIndex == -1) previewIndex = mappingIndex;
                else if (mappingIndex > previewIndex + hdrTableSwitchCount) previewIndex += hdrTableSwitchCount;
                else if (mappingIndex < previewIndex - hdrTableSwitchCount) previewIndex -= hdrTableSwitchCount;
                else previewIndex = mappingIndex;
                if (previewIndex > 255) previewIndex = 255;
                if (previewIndex < 0) previewIndex = 0;
                Array.Copy(m_listHdrTables[previewIndex], table, curveLines);
            }
            else
            {
                // Same step rule as the preview branch, applied to lastIndex, which ResetIndex
                // clears.
                if (lastIndex == -1) lastIndex = mappingIndex;
                else if (mappingIndex > lastIndex + hdrTableSwitchCount) lastIndex += hdrTableSwitchCount;
                else if (mappingIndex < lastIndex - hdrTableSwitchCount) lastIndex -= hdrTableSwitchCount;
                else lastIndex = mappingIndex;
                if (lastIndex > 255) lastIndex = 255;
                if (lastIndex < 0) lastIndex = 0;
                Array.Copy(m_listHdrTables[lastIndex], table, curveLines);
            }
        }

        /// <summary>
        /// Maps bytes 0–2 of each four-byte pixel through the chosen table in place and leaves byte
        /// 3 untouched. The buffer must hold width*height*4 bytes, and the choice uses the
        /// non-preview index.
        /// </summary>
        internal static void HdrToBuffer(ref byte[] buffer, int width, int height)
        {
            int i = 0, j = 0;
            byte R, G, B;

            HdrToTable(ref buffer, width, height, ref m_bufferedTable);

            for (j = 0; j < (width * height); j++)
            {
                B = m_bufferedTable[buffer[i]];
                i++;
                G = m_bufferedTable[buffer[i]];
                i++;
                R = m_bufferedTable[buffer[i]];
                i++;
                i++;

                // i has already moved past the pixel, so i - 4 is its first byte.
                buffer[i - 4] = B;
                buffer[i - 3] = G;
                buffer[i - 2] = R;

            }

        }

        /// <summary>
        /// Splits each int into its three low bytes, low byte first, sets the fourth byte to 255
        /// and picks a table from these bytes. It then packs the mapped bytes back with weights 1,
        /// 256, 256² and 256³, so the top byte becomes table[255]. In an unchecked context a top
        /// byte of 128 or more wraps past int.MaxValue to the same bit pattern as a left shift by
        /// 24.
        /// </summary>
        internal static void HdrToPixels(ref int[] pixels, int width, int height, bool isForPreview = false)
        {
            byte[] buf = new byte[pixels.Length * 4];

            for (int i = 0; i < pixels.Length; i++)
            {
                buf[i * 4] = (byte)(pixels[i] & 0x000000FF);
                buf[i * 4 + 1] = (byte)((pixels[i] & 0x0000FF00) >> 8);
                buf[i * 4 + 2] = (byte)((pixels[i] & 0x00FF0000) >> 16);
                buf[i * 4 + 3] = 255;
            }
            // Preview calls use m_previewBuffered and previewIndex, so m_bufferedTable and
            // lastIndex keep their values.
            if (isForPreview)
            {
                HdrToTable(ref buf, width, height, ref m_previewBuffered, true);
                for (int i = 0; i < pixels.Length; i++)
                {
                    pixels[i] = m_previewBuffered[buf[i * 4]] +
                    m_previewBuffered[buf[i * 4 + 1]] * curveLines +
                    m_previewBuffered[buf[i * 4 + 2]] * curveLines * curveLines +
                    m_previewBuffered[buf[i * 4 + 3]] * curveLines * curveLines * curveLines;
                }
            }
            else
            {
                HdrToTable(ref buf, width, height, ref m_bufferedTable);
                for (int i = 0; i < pixels.Length; i++)
                {
                    pixels[i] = m_bufferedTable[buf[i * 4]] +
                    m_bufferedTable[buf[i * 4 + 1]] * curveLines +
                    m_bufferedTable[buf[i * 4 + 2]] * curveLines * curveLines +
                    m_bufferedTable[buf[i * 4 + 3]] * curveLines * curveLines * curveLines;
                }
            }


        }

        /// <summary>
        /// Copies the table from the last non-preview call; it stays all zero until such a call has
        /// run.
        /// </summary>
        internal static void GetBufferedTable(ref byte[] table)
        {
            Array.Copy(m_bufferedTable, table, curveLines);
        }

        /// <summary>
        /// index must be 0–255; the copy is the float curve before byte truncation.
        /// </summary>
        internal static void GetListCurveTable(float[] table, int index)
        {
            Array.Copy(m_listCurveTables[index], table, curveLines);
        }

        /// <summary>
        /// The next non-preview HdrToTable call jumps straight to its target; previewIndex keeps
        /// its history.
        /// </summary>
        internal static void ResetIndex()
        {
            lastIndex = -1;
        }

        #region Desktop Overlay
        private static int m_nScreenWidth = 0;
        private static int m_nScreenHeight = 0;
        private static IntPtr m_hDesktopDC = IntPtr.Zero;
        private static IntPtr m_hMemDC = IntPtr.Zero;
        private static IntPtr m_hMemBmp = IntPtr.Zero;
        private static IntPtr m_OldObj = IntPtr.Zero;
        private static byte[] m_pMemBuffer = null;
        /// <summary>
        /// Filled from the screen DCs by createDC, then rewritten by SetGamma and sent to every
        /// screen.
        /// </summary>
        private static GdiAPIs.RAMP m_wSetRamp = new GdiAPIs.RAMP();
        /// <summary>
        /// One DC per connected screen from FindAllDevices; SetGamma captures entry 0.
        /// </summary>
        private static List<IntPtr> DesktopDCList;



        /// <summary>
        /// Sizes the capture from the work area in WPF units and builds the screen DCs. It then
        /// makes a 32-bit bitmap of that size, selects it into a memory DC compatible with the
        /// first screen DC, and makes a byte buffer to match. At least one screen DC is needed,
        /// since DesktopDCList[0] is read.
        /// </summary>
        internal static void InitData()
        {
            m_nScreenWidth = (int)System.Windows.SystemParameters.WorkArea.Width;
            m_nScreenHeight = (int)System.Windows.SystemParameters.WorkArea.Height;
            // A repeated call frees what the last one made.
            ClearUp();

            createDC();

            // 将屏幕DC截图到位图
            m_hMemBmp = GdiAPIs.CreateBitmap(m_nScreenWidth, m_nScreenHeight, 1, 32, null);
            m_hMemDC = GdiAPIs.CreateCompatibleDC(DesktopDCList[0]);
            // The object this replaces is kept so ClearUp can select it back before deleting the
            // bitmap.
            m_OldObj = GdiAPIs.SelectObject(m_hMemDC, m_hMemBmp);
            m_pMemBuffer = new byte[m_nScreenWidth * m_nScreenHeight * 4];
        }

        /// <summary>
        /// Returns the result of the last GetDeviceGammaRamp call on a non-zero handle, or false
        /// when no handle is usable. Each call overwrites m_wSetRamp, so it ends up holding the
        /// ramp of the last such screen.
        /// </summary>
        private static bool createDC()
        {
            bool success = false;
            DesktopDCList = FindAllDevices();
            if (DesktopDCList.Count > 0)
            {
                foreach (IntPtr handle in DesktopDCList)
                {
                    if(handle != IntPtr.Zero)
                    {
                        success = GdiAPIs.GetDeviceGammaRamp(handle, ref m_wSetRamp);
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Puts the memory DC's original object back first, since GDI will not delete a bitmap that
        /// is still selected into a DC. It then deletes the memory DC and every screen DC; the
        /// handle fields and the list keep their old values.
        /// </summary>
        internal static void ClearUp()
        {
            GdiAPIs.SelectObject(m_hMemDC, m_OldObj);
            GdiAPIs.DeleteObject(m_hMemBmp);
            GdiAPIs.DeleteDC(m_hMemDC);
            DesktopDCList?.ForEach(dc => GdiAPIs.DeleteDC(dc));
            m_pMemBuffer = null;
        }

        /// <summary>
        /// Does nothing until InitData has made the memory DC. It copies the first screen into the
        /// bitmap, reads its bits and picks a table with the non-preview index. It then writes
        /// (table[i] + 1) * 256, capped at 65535, to all three channels of every screen: 0 gives
        /// 256, 127 gives 32768 and 255 gives 65536, capped to 65535.
        /// </summary>
        internal static void SetGamma()
        {
            if (m_hMemDC != IntPtr.Zero)
            {
                if (DesktopDCList == null || DesktopDCList.Count == 0)
                {
                    createDC();
                }

                // 将Desktop截图到位图
                GdiAPIs.BitBlt(m_hMemDC, 0, 0, m_nScreenWidth, m_nScreenHeight, DesktopDCList[0], 0, 0, GdiAPIs.SRCCOPY);
                GdiAPIs.GetBitmapBits(m_hMemBmp, (uint)m_nScreenWidth * (uint)m_nScreenHeight * 4, m_pMemBuffer);

                HdrToTable(ref m_pMemBuffer, m_nScreenWidth, m_nScreenHeight, ref m_bufferedTable);

                for (int i = 0; i < curveLines; i++)
                {
                    m_wSetRamp.Red[i] = m_wSetRamp.Green[i] = m_wSetRamp.Blue[i] = (ushort)Math.Min(65535, Math.Max(0, m_bufferedTable[i] + 1) * curveLines);
                }

                foreach (IntPtr hDesktopDC in DesktopDCList)
                {
                    // The result of each set call is only written to the console.
                    System.Console.WriteLine(GdiAPIs.SetDeviceGammaRamp(hDesktopDC, ref m_wSetRamp));
                }
            }
        }

        #endregion

        #region FindAllDevices
        /// <summary>
        /// For each screen, walks display devices by index from 0 until EnumDisplayDevices returns
        /// false, and opens a DC for each device whose name matches the screen's. cb must hold the
        /// struct size before each call. An exception ends the walk for that screen, keeping the
        /// DCs already added.
        /// </summary>
        private static List<IntPtr> FindAllDevices()
        {
            List<IntPtr> desktopDCList = new List<IntPtr>();

            foreach (var screen in System.Windows.Forms.Screen.AllScreens)
            {
                User32APIs.DisplayDevice ddDevice = new User32APIs.DisplayDevice();

                ddDevice.cb = Marshal.SizeOf(ddDevice);

                try
                {
                   
                    for (uint id = 0; User32APIs.EnumDisplayDevices(null, id, ref ddDevice, 0); id++)
                    {
                        if (ddDevice.DeviceName == screen.DeviceName)
                        {
                            IntPtr hDesktopDC = GdiAPIs.CreateDC(null, ddDevice.DeviceName, null, IntPtr.Zero);

                            ddDevice.cb = Marshal.SizeOf(ddDevice);

                            desktopDCList.Add(hDesktopDC);
                        }
                    }


                }
                catch (Exception)
                {
                }
            }

            return desktopDCList;
        }
        #endregion
    }
}
