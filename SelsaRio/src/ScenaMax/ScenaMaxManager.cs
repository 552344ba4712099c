/*
 * Manages screen colour scenes by writing gamma ramps to every connected display and, where
 * Brightness is enabled, by setting a brightness level. Init must run first. It builds an identity
 * ramp, restores the saved custom slider values from isolated storage, opens a device context for
 * each screen, captures the current device ramp and fills the fixed scene ramps from embedded
 * resources. ApplyScene then calls the Enable method for CurrentScene, and most of these turn off
 * dynamic HDR and push their ramp through SetGammaRamp. The custom scene is edited through a
 * four-by-four slider table, with rows ALL, RED, GREEN, BLUE and columns gamma, contrast,
 * brightness, level; CalculateRamp turns it into a ramp and SaveUserSettings writes it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Forms;

namespace SelsaRio.ScenaMax
{
    public class ScenaMaxManager
    {
        /// <summary>
        /// Scenes are saved as their integer position by SetUserSetting and cast back in
        /// GetUserSetting, so member order is part of the settings file format.
        /// </summary>
        public enum SceneSelection { STANDARD, CINEMA, EYECARE, GAMING, CUSTOM, RTS, FPS };
        /// <summary>
        /// ALL, RED, GREEN and BLUE are 0 to 3 and serve directly as row indices into the slider
        /// tables and as the channel argument of CalculateRamp. NONE (-1) has no row.
        /// </summary>
        public enum RGBSelection
        {
            NONE = -1,
            ALL,
            RED,
            GREEN,
            BLUE
        };

        /// <summary>
        /// GetGammaRamp fills this on first use with the screen device context from GetDC and uses
        /// it only for reading the ramp; writes go through DesktopDCList.
        /// </summary>
        internal static IntPtr DesktopDC = IntPtr.Zero;
        /// <summary>
        /// Holds one device context per matched screen, created by FindAllDevices. Each handle is
        /// released with DeleteDC before the list is rebuilt and in Close.
        /// </summary>
        internal static List<IntPtr> DesktopDCList;
        /// <summary>
        /// Starts as the identity ramp, then InitDCAndGammaRamp overwrites it with the ramp read
        /// from the displays.
        /// </summary>
        internal static GdiAPIs.RAMP RampInit = new GdiAPIs.RAMP(0);
        internal static GdiAPIs.RAMP rampCustom = new GdiAPIs.RAMP(0);
        internal static GdiAPIs.RAMP rampEyeCare = new GdiAPIs.RAMP(0);
        internal static GdiAPIs.RAMP rampGaming = new GdiAPIs.RAMP(0);
        internal static GdiAPIs.RAMP rampLowLight = new GdiAPIs.RAMP(0);
        internal static GdiAPIs.RAMP rampRTS = new GdiAPIs.RAMP(0);
        internal static GdiAPIs.RAMP rampFPS = new GdiAPIs.RAMP(0);
        internal static RGBSelection savedCustomRGBSelection = RGBSelection.ALL;
        /// <summary>
        /// Saved custom slider table: four rows of {gamma, contrast, brightness, level}, indexed by
        /// RGBSelection value.
        /// </summary>
        internal static List<double[]> savedCustomSliderValue = new List<double[]>();
        /// <summary>
        /// Names both the isolated-storage file and the active custom setting; slider edits and
        /// restores only take effect while this equals "useriso".
        /// </summary>
        internal static string LastSelectedCustomSetting = "useriso";
        public bool isHdrEnabled;
        private static GdiAPIs.RAMP rampStandard = new GdiAPIs.RAMP(0);
        /// <summary>
        /// Refreshed from the device in AdjustGamma and set by ResetFactoryDefault to whichever
        /// ramp it applied.
        /// </summary>
        private static GdiAPIs.RAMP rampCurrent = new GdiAPIs.RAMP(0);

        private SceneSelection currentScene = SceneSelection.CUSTOM;
        public SceneSelection CurrentScene
        {
            get { return currentScene; }
            set { currentScene = value; }
        }
        /// <summary>
        /// Last brightness seen while the standard scene was current and previewed. Zero means none
        /// has been recorded, and ResetFactoryDefault then restores nothing.
        /// </summary>
        private int standardBrightness = 0;
        /// <summary>
        /// Brightness recorded while the custom scene was in use. Zero makes EnableCustomScene and
        /// PreviewCustomScene leave brightness alone.
        /// </summary>
        private int customBrightness = 0;

        public SceneSelection previewScene
        {
            get { return preScene; }
            set { preScene = value; }
        }
        private SceneSelection preScene = SceneSelection.CUSTOM;


        private static RGBSelection _rgbSelection = RGBSelection.NONE;
        /// <summary>
        /// Working copy of the slider table being edited. LoadCustomSetting fills it with fresh
        /// copies of the saved rows, and SaveCustomSetting copies it back.
        /// </summary>
        public List<double[]> _sliderValue = new List<double[]>();
        /// <summary>
        /// Ramp built from the working sliders; SaveCustomSetting turns it into rampCustom.
        /// </summary>
        private GdiAPIs.RAMP _rampUser = new GdiAPIs.RAMP(0);

        /// <summary>
        /// Releases HDR state and every per-screen device context, but leaves the list object
        /// itself in place.
        /// </summary>
        public void Close()
        {
            AdjustHdr.ClearUp();
            DesktopDCList?.ForEach(dc => GdiAPIs.DeleteDC(dc));
        }

        public void SetScene(SceneSelection scene)
        {
            CurrentScene = scene;
        }

        public void SetPreviewScene(SceneSelection preScene)
        {
            previewScene = preScene;
        }

        /// <summary>
        /// Calls the Enable method matching CurrentScene; the Enable methods change display and HDR
        /// state but not the scene selection.
        /// </summary>
        public void ApplyScene()
        {
            SceneSelection scene = CurrentScene;
            switch (CurrentScene)
            {
                case SceneSelection.STANDARD:
                    EnableStandardScene();
                    break;
                case SceneSelection.CINEMA:
                    EnableCinemaScene();
                    break;
                case SceneSelection.EYECARE:
                    EnableEyeCareScene();
                    break;
                case SceneSelection.GAMING:
                    EnableGamingScene();
                    break;
                case SceneSelection.CUSTOM:
                    EnableCustomScene();
                    break;
                case SceneSelection.RTS:
                    EnableRTSScene();
                    break;
                case SceneSelection.FPS:
                    EnableFPSScene();
                    break;
            }
            CurrentScene = scene;
        }

        public void SetHDRGamma()
        {
            AdjustHdr.SetGamma();
        }

        public void AdjustGamma()
        {
            // Re-reads the display's live ramp before any brightness decision.
            GetGammaRamp(ref rampCurrent);
            // Brightness is only consulted when it is enabled and the read succeeds; otherwise
            // only rampCurrent is refreshed.
            if (Brightness.IsEnabled && Brightness.GetBrightness())
            {
                // The standard ramp is chosen again only when both the current and the preview
                // scene are STANDARD and brightness has changed since the last value seen, so
                // repeated calls at the same level write nothing.
                if (this.CurrentScene == SceneSelection.STANDARD && this.previewScene == SceneSelection.STANDARD && standardBrightness != Brightness.CurrentBrightness)
                {
                    standardBrightness = Brightness.CurrentBrightness;
                    // Compares against the last BrightnessLevel entry. For example, 30 out of a
                    // last entry of 100 gives 0.3, which is below 0.4 and selects rampLowLight.
                    if ((double)standardBrightness / Brightness.BrightnessLevel[Brightness.BrightnessLevel.Length - 1] < 0.4)
                    {
                        SetGammaRamp(ref rampLowLight);
                    }
                    else
                    {
                        SetGammaRamp(ref rampStandard);
                    }
                }
                // For the custom scene, brightness is only recorded here; EnableCustomScene and
                // PreviewCustomScene apply it later.
                if ((this.CurrentScene == SceneSelection.CUSTOM && this.previewScene == SceneSelection.STANDARD) || this.previewScene == SceneSelection.CUSTOM)
                {

                    if (customBrightness != Brightness.CurrentBrightness)
                    {
                        customBrightness = Brightness.CurrentBrightness;
                    }
                }
            }
        }

        /// <summary>
        /// 初始化所有資料
        /// </summary>
        public bool Init()
        {
            // Order matters. The default slider rows must exist before ParseUserSettings writes
            // into them, and InitDCAndGammaRamp then replaces RampInit's identity values with the
            // ramp read from the displays. A false result means no display ramp could be read, and
            // the rest of the setup is skipped.
            InitDefaultSetting();
            ParseUserSettings();
            // A failed brightness setup only disables brightness control; gamma scenes keep
            // working.
            if (!Brightness.InitBrightness())
            {
                Brightness.IsEnabled = false;
            }
            if (!InitDCAndGammaRamp())
            {
                return false;
            }
            // CreateDefaultRamp sets rampCustom to identity, so the saved custom ramp is rebuilt
            // afterwards by LoadCustomSetting and assigned from _rampUser.
            CreateDefaultRamp();
            rampCurrent = RampInit;
            CreateStaticRamp();
            AdjustHdr.InitData();
            CreateDynamicHdrRamp();
            LoadCustomSetting(LastSelectedCustomSetting);
            rampCustom = _rampUser.Copy();
            return true;
        }

        /// <summary>
        /// Re-opens the device contexts and reloads HDR data after a system preference change
        /// without touching scene ramps or settings; the success result is ignored.
        /// </summary>
        public void Init_PreferenceChanged()
        {
            InitDCAndGammaRamp();
            AdjustHdr.InitData();
        }

        /// <summary>
        /// 初始化預設值
        /// </summary>
        private void InitDefaultSetting()
        {
            // Identity ramp: entry i becomes (i + 1) × 256 − 1, so 0 → 255, 127 → 32767 and 255 →
            // 65535.
            for (int i = 0; i < 256; ++i)
            {
                RampInit.Red[i] = RampInit.Green[i] = RampInit.Blue[i] = (ushort)((i + 1) * (0xFF + 1) - 1);
            }
            // One row of {gamma 100, contrast 50, brightness 50, level 50} for each of ALL to
            // BLUE; CalculateRamp treats these as neutral inputs.
            for (int i = 0; i < 4; ++i)
            {
                savedCustomSliderValue.Add(new double[] { 100, 50, 50, 50 });
            }
        }

        /// <summary>
        /// 初始化 Gamma
        /// </summary>
        private bool InitDCAndGammaRamp()
        {
            bool isSuccess = false;
            // Handles from an earlier call are deleted before enumerating again, so repeated
            // initialization does not pile up device contexts.
            DesktopDCList?.ForEach(dc => GdiAPIs.DeleteDC(dc));
            DesktopDCList = FindAllDevices();
            if (DesktopDCList.Count > 0)
            {
                foreach (IntPtr dc in DesktopDCList)
                {
                    if (dc != IntPtr.Zero)
                    {
                        // Every display's ramp is read into the same RampInit, so the last
                        // non-zero handle decides both its contents and the result. The result is
                        // false if no screen produced a handle.
                        isSuccess = GdiAPIs.GetDeviceGammaRamp(dc, ref RampInit);
                    }
                }
            }

            return isSuccess;
        }

        /// <summary>
        /// For each screen, steps through adapter indices with EnumDisplayDevices until it returns
        /// false, and creates a device context for each adapter whose name matches the screen's. An
        /// exception while handling one screen is swallowed, and the next screen is still
        /// processed.
        /// </summary>
        private List<IntPtr> FindAllDevices()
        {
            List<IntPtr> DCList = new List<IntPtr>();
            foreach (Screen s in Screen.AllScreens)
            {
                User32APIs.DisplayDevice d = new User32APIs.DisplayDevice();
                // The API needs cb set to the structure size, so it is set before enumeration and
                // again after each match.
                d.cb = System.Runtime.InteropServices.Marshal.SizeOf(d);
                try
                {
                    for (uint devNum = 0; User32APIs.EnumDisplayDevices(null, devNum, ref d, 0); devNum++)
                    {
                        if (d.DeviceName == s.DeviceName)
                        {
                            IntPtr displayDC = GdiAPIs.CreateDC(null, d.DeviceName, null, IntPtr.Zero);
                            d.cb = System.Runtime.InteropServices.Marshal.SizeOf(d);
                            DCList.Add(displayDC);
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
            return DCList;
        }

        /// <summary>
        /// Only the "useriso" file is read. Any exception is swallowed, leaving the defaults or
        /// whatever values were parsed before the failure. The scene and RGB numbers returned
        /// through the ref arguments are discarded.
        /// </summary>
        private void ParseUserSettings()
        {
            int sceneSelected = 0;
            int rgbSelected = 0;
            try
            {
                GetUserSetting(ref sceneSelected, ref rgbSelected, "useriso");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 取得User Setting
        /// </summary>
        private void GetUserSetting(ref int sceneselected, ref int rgbselect, string name)
        {
            // Reads the file from machine-scoped isolated storage and creates an empty one if it
            // is missing; an empty or blank file leaves all settings unchanged. The layout is one
            // item per line: scene number, 16 comma-separated slider values, RGB selection number,
            // last custom setting name.
            string data = string.Empty;
            IsolatedStorageFile isoFolder = IsolatedStorageFile.GetMachineStoreForAssembly();
            using (StreamReader sr = new StreamReader(new IsolatedStorageFileStream(name, FileMode.OpenOrCreate, isoFolder)))
            {
                if (sr != null)
                {
                    data = sr.ReadToEnd();
                }
            }
            if (!string.IsNullOrWhiteSpace(data))
            {
                // At least three lines are required. With exactly three, reading lines[3] throws,
                // and the catch below sets LastSelectedCustomSetting to "useriso".
                if (data.Split('\n').Length >= 3)
                {
                    string[] lines = data.Split('\n');
                    #region CurrentScene
                    // An unparsable scene line leaves CurrentScene as it was.
                    if (int.TryParse(lines[0], out sceneselected))
                    {
                        this.CurrentScene = (SceneSelection)sceneselected;
                    }
                    #endregion
                    #region savedCustomSliderValue
                    if (!string.IsNullOrWhiteSpace(lines[1]))
                    {
                        // SetUserSetting puts a comma after every value, so a full line splits
                        // into 17 parts with an empty last one. Only the first 16 are read, row i
                        // taking parts 4i to 4i+3; for example, row 2 (GREEN) comes from parts 8
                        // to 11. A bad number makes Double.Parse throw, and ParseUserSettings
                        // swallows it.
                        if (lines[1].Split(',').Length >= 16)
                        {
                            string[] values = lines[1].Split(',');
                            for (int i = 0; i < 4; ++i)
                            {
                                if (name == "useriso")
                                {
                                    savedCustomSliderValue[i][0] = Double.Parse(values[i * 4 + 0]);
                                    savedCustomSliderValue[i][1] = Double.Parse(values[i * 4 + 1]);
                                    savedCustomSliderValue[i][2] = Double.Parse(values[i * 4 + 2]);
                                    savedCustomSliderValue[i][3] = Double.Parse(values[i * 4 + 3]);
                                }
                            }
                        }
                    }
                    #endregion
                    #region savedCustomRGBSelection
                    if (int.TryParse(lines[2], out rgbselect))
                    {
                        if (name == "useriso")
                        {
                            savedCustomRGBSelection = (RGBSelection)rgbselect;
                        }
                    }
                    #endregion
                    #region LastSelectedCustomSetting
                    try
                    {
                        // An empty fourth line, or one holding only a carriage return, keeps the
                        // current name.
                        if (!string.IsNullOrEmpty(lines[3]) && lines[3] != "\r")
                        {
                            LastSelectedCustomSetting = lines[3];
                        }
                    }
                    catch {
                        LastSelectedCustomSetting = "useriso";
                    }
                    #endregion
                }
            }
        }


        public void SaveUserSettings()
        {
            try
            {
                SetUserSetting("useriso");
            }
            catch (Exception)
            {
            }
        }

        private void SetUserSetting(string name)
        {
            // Builds the same four-line layout GetUserSetting reads. With defaults and CUSTOM
            // current, the text is "4\n100,50,50,50,…,\n0\nuseriso\n"; WriteLine then adds a line
            // terminator, which leaves trailing lines the reader ignores.
            string data = string.Empty;
            #region CurrentScene
            data += ((int)CurrentScene).ToString() + "\n";
            #endregion
            #region savedCustomSliderValue
            for (int i = 0; i < 4; ++i)
            {
                if (name == "useriso")
                {
                    data += savedCustomSliderValue[i][0].ToString() + ",";
                    data += savedCustomSliderValue[i][1].ToString() + ",";
                    data += savedCustomSliderValue[i][2].ToString() + ",";
                    data += savedCustomSliderValue[i][3].ToString() + ",";
                }
            }
            data += "\n";
            #endregion
            #region savedCustomRGBSelection
            if (name == "useriso")
            {
                data += ((int)savedCustomRGBSelection).ToString() + "\n";
            }
            #endregion
            #region LastSelectedCustomSetting
            data += LastSelectedCustomSetting + "\n";
            #endregion
            IsolatedStorageFile isoFolder = IsolatedStorageFile.GetMachineStoreForAssembly();
            // FileMode.Create truncates any earlier contents.
            using (StreamWriter sw = new StreamWriter(new IsolatedStorageFileStream(name, FileMode.Create, isoFolder)))
            {
                sw.WriteLine(data);
            }
        }


        /// <summary>
        /// 創建預設 Ramp 
        /// </summary>
        public void CreateDefaultRamp()
        {
            for (int i = 0; i < 256; ++i)
            {
                // The standard and custom ramps both start as the same identity mapping used for
                // RampInit.
                rampStandard.Red[i] = rampStandard.Green[i] = rampStandard.Blue[i] = rampCustom.Red[i] = rampCustom.Green[i] = rampCustom.Blue[i] = (ushort)((i + 1) * (0xFF + 1) - 1);
            }
            // If loading the resource fails, the low-light ramp keeps its previous values.
            SceneDataProvider.ReadResourceRamp(ref rampLowLight, "lowlight");
        }

        public void CreateStaticRamp()
        {
            SceneDataProvider.ReadResourceRamp(ref rampEyeCare, "eyecare");
            for (int i = 0; i < rampEyeCare.Blue.Length; ++i)
            {
                // The eye-care blue channel is scaled to 80% after loading, truncated toward zero;
                // for example, 65535 → 52428.
                rampEyeCare.Blue[i] = (ushort)(rampEyeCare.Blue[i] * 0.8);
            }
            SceneDataProvider.ReadResourceRamp(ref rampGaming, "gaming");
            SceneDataProvider.ReadResourceRamp(ref rampRTS, "RTS");
            SceneDataProvider.ReadResourceRamp(ref rampFPS, "FPS");

        }

        public void CreateDynamicHdrRamp()
        {
            AdjustHdr.InitHdr();
        }

        public bool GetGammaRamp(ref GdiAPIs.RAMP ramp)
        {
            if (DesktopDC == IntPtr.Zero)
            {
                // The screen DC is fetched once and reused on later reads.
                DesktopDC = User32APIs.GetDC(IntPtr.Zero);
            }
            return GdiAPIs.GetDeviceGammaRamp(DesktopDC, ref ramp);
        }


        /// <summary>
        /// When there are no device contexts, this call only rebuilds the list and returns false,
        /// so the ramp is applied only on a later call. Otherwise the ramp goes to every display,
        /// and the result reflects the last one.
        /// </summary>
        public bool SetGammaRamp(ref GdiAPIs.RAMP ramp)
        {
            bool returnValue = false;
            if (DesktopDCList == null || DesktopDCList.Count == 0)
            {
                InitDCAndGammaRamp();
            }
            else
            {
                foreach (IntPtr dc in DesktopDCList)
                {
                    returnValue = GdiAPIs.SetDeviceGammaRamp(dc, ref ramp);
                }
            }
            return returnValue;
        }

        public void ResetFactoryDefault()
        {
            // Turns off HDR and applies the standard ramp first. If a standard brightness was
            // recorded, it restores that brightness and, below 40% of the last BrightnessLevel
            // entry, switches to the low-light ramp.
            DisableDynamicHdr();
            rampCurrent = rampStandard;
            SetGammaRamp(ref rampStandard);


            if (Brightness.IsEnabled && standardBrightness != 0)
            {
                Brightness.SetBrightness(standardBrightness);
                if ((double)standardBrightness / Brightness.BrightnessLevel[Brightness.BrightnessLevel.Length - 1] < 0.4)
                {
                    rampCurrent = rampLowLight;
                    SetGammaRamp(ref rampLowLight);
                }
            }
        }

        public void EnableDynamicHdr()
        {
            // Only sets the flag; no ramp is written here.
            if (!isHdrEnabled)
            {
                isHdrEnabled = true;
            }
        }

        public void DisableDynamicHdr()
        {
            // AdjustHdr.ResetIndex runs only when HDR goes from enabled to disabled, so repeated
            // disable calls do nothing.
            if (isHdrEnabled)
            {
                isHdrEnabled = false;
                AdjustHdr.ResetIndex();
            }
        }

        public void EnableStandardScene()
        {
            DisableDynamicHdr();
            ResetFactoryDefault();
        }

        /// <summary>
        /// Cinema writes no gamma ramp, so the ramp already on the display stays. HDR is switched
        /// on and brightness goes to index Length × 0.8 − 1; for example, 10 levels give index 7.
        /// </summary>
        public void EnableCinemaScene()
        {
            EnableDynamicHdr();
            if (Brightness.IsEnabled)
            {
                Brightness.SetBrightness(Brightness.BrightnessLevel[(int)(Brightness.BrightnessLevel.Length * 0.8 - 1)]);
            }
        }

        public void EnableEyeCareScene()
        {
            DisableDynamicHdr();
            SetGammaRamp(ref rampEyeCare);
            if (Brightness.IsEnabled)
            {
                // Index Length × 0.5 − 1; for example, 10 levels give index 4, the fifth level.
                Brightness.SetBrightness(Brightness.BrightnessLevel[(int)(Brightness.BrightnessLevel.Length * 0.5 - 1)]);
            }
        }

        public void EnableGamingScene()
        {
            DisableDynamicHdr();
            SetGammaRamp(ref rampGaming);
            if (Brightness.IsEnabled)
            {
                // Uses the last, highest-index brightness level.
                Brightness.SetBrightness(Brightness.BrightnessLevel[Brightness.BrightnessLevel.Length - 1]);
            }
        }

        public void EnableCustomScene()
        {
            DisableDynamicHdr();
            SetGammaRamp(ref rampCustom);
            if (Brightness.IsEnabled && customBrightness != 0)
            {
                Brightness.SetBrightness(customBrightness);
            }
        }

        /// <summary>
        /// RTS and FPS set only their ramps and leave brightness unchanged.
        /// </summary>
        public void EnableRTSScene()
        {
            DisableDynamicHdr();
            SetGammaRamp(ref rampRTS);
        }

        public void EnableFPSScene()
        {
            DisableDynamicHdr();
            SetGammaRamp(ref rampFPS);
        }

        /// <summary>
        /// Unlike EnableCustomScene, this rebuilds _rampUser from the saved slider values instead
        /// of applying rampCustom, and the rebuild itself does not write to the display.
        /// </summary>
        public void PreviewCustomScene()
        {
            DisableDynamicHdr();
            if (Brightness.IsEnabled && customBrightness != 0)
            {
                Brightness.SetBrightness(customBrightness);
            }
            LoadCustomSetting(ScenaMaxManager.LastSelectedCustomSetting);
        }

        /// <summary>
        /// Writes the same values into all four rows without recomputing the ramp or touching the
        /// display. It does nothing unless the custom setting is "useriso", and the rows must
        /// already exist from LoadCustomSetting.
        /// </summary>
        public void SetPreviewCustomValue(double gamma, double contrast, double brightness, double level)
        {
            if (ScenaMaxManager.LastSelectedCustomSetting == "useriso")
            {
                _sliderValue[0][0] = _sliderValue[1][0] = _sliderValue[2][0] = _sliderValue[3][0] = gamma;
                _sliderValue[0][1] = _sliderValue[1][1] = _sliderValue[2][1] = _sliderValue[3][1] = contrast;
                _sliderValue[0][2] = _sliderValue[1][2] = _sliderValue[2][2] = _sliderValue[3][2] = brightness;
                _sliderValue[0][3] = _sliderValue[1][3] = _sliderValue[2][3] = _sliderValue[3][3] = level;
            }
        }

        public void SetPreviewCustomSelectionRGB(RGBSelection rgbSelect)
        {
            _rgbSelection = rgbSelect;
        }

        public RGBSelection GetPreviewCustomSelectionRGB()
        {
            return _rgbSelection;
        }

        /// <summary>
        /// Compares all 16 working values with the saved table. Under any other custom setting name
        /// it reports no change.
        /// </summary>
        public bool IsPreviewCustomSettingModified()
        {
            for (int y = 0; y < 4; ++y)
            {
                for (int x = 0; x < 4; ++x)
                {
                    if (ScenaMaxManager.LastSelectedCustomSetting == "useriso" && _sliderValue[y][x] != savedCustomSliderValue[y][x])
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// With ALL selected, every row takes the new values; with one channel selected, only that
        /// row changes; with NONE, no row changes. The ramp is then recalculated and written to the
        /// displays, for all three channels under ALL or NONE and otherwise only for the selected
        /// one.
        /// </summary>
        public void ApplyPreviewCustomSetting(double gamma, double contrast, double brightness, double level)
        {
            if (ScenaMaxManager.LastSelectedCustomSetting == "useriso")
            {
                if (_rgbSelection == RGBSelection.ALL)
                {
                    _sliderValue[0][0] = _sliderValue[1][0] = _sliderValue[2][0] = _sliderValue[3][0] = gamma;
                    _sliderValue[0][1] = _sliderValue[1][1] = _sliderValue[2][1] = _sliderValue[3][1] = contrast;
                    _sliderValue[0][2] = _sliderValue[1][2] = _sliderValue[2][2] = _sliderValue[3][2] = brightness;
                    _sliderValue[0][3] = _sliderValue[1][3] = _sliderValue[2][3] = _sliderValue[3][3] = level;
                }
                else if (_rgbSelection != RGBSelection.NONE)
                {
                    _sliderValue[(int)_rgbSelection][0] = gamma;
                    _sliderValue[(int)_rgbSelection][1] = contrast;
                    _sliderValue[(int)_rgbSelection][2] = brightness;
                    _sliderValue[(int)_rgbSelection][3] = level;
                }
                CalculateRamp(ref _rampUser, gamma, contrast, brightness, level, (int)_rgbSelection, true);
            }

        }

        /// <summary>
        /// rampCustom takes _rampUser.Copy(), and the working rows are copied element by element
        /// into a new saved table so later edits do not reach it. The RGB selection is saved even
        /// when the name is not "useriso".
        /// </summary>
        public void SaveCustomSetting()
        {
            rampCustom = _rampUser.Copy();
            if (ScenaMaxManager.LastSelectedCustomSetting == "useriso")
            {
                savedCustomSliderValue = new List<double[]>();
                foreach (double[] temp in this._sliderValue)
                {
                    double[] value = { temp[0], temp[1], temp[2], temp[3] };
                    savedCustomSliderValue.Add(value);
                }
            }
            savedCustomRGBSelection = _rgbSelection;
        }

        /// <summary>
        /// Restores the working rows as new arrays built from the saved table, so editing them
        /// leaves the saved values intact.
        /// </summary>
        public void LoadCustomSetting(string name)
        {
            if (name == "useriso")
            {
                _sliderValue = new List<double[]>();
                foreach (double[] temp in savedCustomSliderValue)
                {
                    double[] value = { temp[0], temp[1], temp[2], temp[3] };
                    this._sliderValue.Add(value);
                }
            }
            _rgbSelection = savedCustomRGBSelection;
            if (ScenaMaxManager.LastSelectedCustomSetting == "useriso")
            {
                // Only the RED, GREEN and BLUE rows build the ramp, each setting its own channel;
                // the ALL row is not used here.
                CalculateRamp(ref _rampUser, _sliderValue[1][0], _sliderValue[1][1], _sliderValue[1][2], _sliderValue[1][3], 1, false);
                CalculateRamp(ref _rampUser, _sliderValue[2][0], _sliderValue[2][1], _sliderValue[2][2], _sliderValue[2][3], 2, false);
                CalculateRamp(ref _rampUser, _sliderValue[3][0], _sliderValue[3][1], _sliderValue[3][2], _sliderValue[3][3], 3, false);
            }
            // NONE becomes ALL, so after loading the editor has a selection.
            if (_rgbSelection == RGBSelection.NONE)
            {
                _rgbSelection = RGBSelection.ALL;
            }
        }

        /// <summary>
        /// Slider inputs work like percentages. Gamma is divided by 100, contrast and level become
        /// factors around 1, and brightness becomes an offset in ramp units. Entry i starts at i ×
        /// 256, passes through gamma, contrast around the midpoint, brightness offset and level
        /// scaling, and is clamped to 0 to 65535. With 100/50/50/50 and i = 128: 32768 → 32768.5 →
        /// 32768.5 → 32769.5 → 32769.
        /// </summary>
        private void CalculateRamp(ref GdiAPIs.RAMP ramp, double gamma, double contrast, double brightness, double level, int rgb, bool isPreview)
        {
            gamma /= 100;
            // A brightness slider of 60 adds 1 + 0.1 × 65535 = 6554.5, while 50 adds just 1.
            brightness = 1 + (brightness - 50) / 100 * 65535;
            contrast = 1 + (contrast - 50) / 100;
            level = 1 + (level - 50) / 100;
            for (int i = 0; i < 256; i++)
            {
                double step = i * 256;
                step = Math.Pow(step / 65535, 1 / gamma) * 65535 + 0.5;   //gamma
                step = ((step / 65535 - 0.5) * contrast + 0.5) * 65535;     // contrast
                step = step + brightness;  //brightness
                step *= level;   // level
                // Channel 1, 2 or 3 writes only red, green or blue; any other value, including 0
                // and −1, writes all three.
                switch (rgb)
                {
                    case 1: ramp.Red[i] = (UInt16)Math.Min(65535.0, Math.Max(0.0, step)); break;
                    case 2: ramp.Green[i] = (UInt16)Math.Min(65535.0, Math.Max(0.0, step)); break;
                    case 3: ramp.Blue[i] = (UInt16)Math.Min(65535.0, Math.Max(0.0, step)); break;
                    default: ramp.Red[i] = ramp.Green[i] = ramp.Blue[i] = (UInt16)Math.Min(65535.0, Math.Max(0.0, step)); break;
                }
            }

            // Only previews push the result to the displays; LoadCustomSetting builds the ramp
            // without showing it.
            if (isPreview)
            {
                this.SetGammaRamp(ref ramp);
            }
        }
    }
}
