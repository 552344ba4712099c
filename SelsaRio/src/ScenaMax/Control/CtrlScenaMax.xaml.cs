/*
 * Hosts the scene picker: radio buttons that each name a ScenaMaxManager scene, a panel holding
 * the custom-settings control, and an app-link list bound to AppLinkViewModel. Init must run after
 * construction. It loads the manager, binds the view model, starts the timers, applies the saved
 * scene, checks the matching radio button and subscribes to system events; Close later detaches
 * those events before applying and closing the manager. A radio click goes through OnPreviewScene,
 * which enables the scene in the manager, refreshes the content panel and then commits whichever
 * button is checked through OnPreviewConfirm, so a selection is applied and saved at once. Two
 * one-second DispatcherTimers call the manager's AdjustGamma and SetHDRGamma on the UI thread, the
 * second one only around the cinema scene.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using SelsaRio.Interface;
using System.Threading;
using Application = System.Windows.Application;

namespace SelsaRio.ScenaMax.Control
{
    public partial class CtrlScenaMax : UserControl, IControl, IColorSetting
    {
        /// <summary>
        /// Started in InitTimers and runs for the control's lifetime, calling ScenaMngr.AdjustGamma
        /// once per tick.
        /// </summary>
        private DispatcherTimer TimerDetectCurrent = new DispatcherTimer();
        /// <summary>
        /// Only given its interval in InitTimers; it is started and stopped by StartDynamicHDRTimer
        /// and StopDynamicHDRTimer as the cinema scene is entered or left.
        /// </summary>
        private DispatcherTimer TimerDynamicHdr = new DispatcherTimer();

        /// <summary>
        /// Shared with CustomControl, which receives this same instance in InitControls, so slider
        /// changes and scene changes act on one manager state.
        /// </summary>
        private ScenaMaxManager ScenaMngr = new ScenaMaxManager();
        CustomSettingControl CustomControl;
        MediaPlayControl MediaControl;
        ShowImageControl ShowImgControl;

        AppLinkViewModel applinkViewModel;


        public CtrlScenaMax()
        {
            InitializeComponent();
            InitControls();
        }

        /// <summary>
        /// Order matters here: the manager must be initialised before its CurrentScene seeds the
        /// view model, SetupScene and the radio buttons. The system events are attached last, so
        /// none can fire against a half-built control.
        /// </summary>
        public void Init()
        {
            ScenaMngr.Init();

            applinkViewModel = new AppLinkViewModel();
            applinkViewModel.Init(ScenaMngr.CurrentScene);
            this.DataContext = this.applinkViewModel;

            InitTimers();
            SetupScene();
            UpdateUI_Init();

            SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }
        /// <summary>
        /// The scene to commit is read back from the checked radio button, so the current selection
        /// is reapplied on top of whatever the manager refreshed.
        /// </summary>
        private void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            ScenaMngr.Init_PreferenceChanged();
            OnPreviewConfirm();
        }



        private void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            // 当系统电源模式改变时
            if (e.Mode == Microsoft.Win32.PowerModes.Resume)
            {
                // 系统已经从睡眠状态恢复
                ReApplyMode();
            }
            
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            ReApplyMode();
        }

        /// <summary>
        /// Runs on a background thread, which does not keep the process alive, and waits 2 seconds
        /// before the work is marshalled to the UI dispatcher, because the radio buttons and timers
        /// used by OnPreviewScene belong to the UI thread. Traced with CurrentScene = GAMING:
        /// previewing STANDARD commits GetSelectedScene(), which still reads GAMING from the radio
        /// buttons, so CurrentScene is unchanged. The second call then previews and commits GAMING
        /// again.
        /// </summary>
        private void ReApplyMode()
        {
            new Thread(() =>
            {
                Thread.Sleep(2*1000);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // 開機會自動從 門合開 伽瑪
                    // 因此需要從門合關過度到伽瑪
                    // 否則顏色會沒變化
                    OnPreviewScene(ScenaMaxManager.SceneSelection.STANDARD);
                    OnPreviewScene(ScenaMngr.CurrentScene);


                });
            })
            { IsBackground = true }.Start();
        }


        #region IControlImplement

        public event EventHandler OnControlEvent;

        public void Select()
        {
        }

        public void Unselect()
        {
        }

        public void ReceiveMessage(int msg, IntPtr wParam, IntPtr lParam)
        {
        }

        /// <summary>
        /// SystemEvents events are static, so the handlers are removed first; otherwise the static
        /// events keep this control alive and keep calling it. The timers are stopped before the
        /// last ApplyScene so no tick changes gamma afterwards.
        /// </summary>
        public void Close()
        {
            SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;
            SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
            SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;
            CloseTimers();
            ScenaMngr.ApplyScene();
            ScenaMngr.Close();
        }
        #endregion

        #region UpdateUI

        /// <summary>
        /// The radio button is checked before the Checked handlers are attached, so the initial
        /// selection does not run a preview and commit.
        /// </summary>
        private void UpdateUI_Init()
        {
            UpdateUI_SelectScene(ScenaMngr.CurrentScene);
            AddRBtnCheckEvent();
        }

        /// <summary>
        /// Detaches the Checked handlers around the selection so that setting IsChecked only moves
        /// the UI and does not preview, commit or notify the view model again.
        /// </summary>
        private void UpdateUI_Scene(ScenaMaxManager.SceneSelection scene)
        {
            RemoveRBtnCheckEvent();
            UpdateUI_SelectScene(scene);
            AddRBtnCheckEvent();
        }

        /// <summary>
        /// Sets IsChecked without touching the handlers. When they are attached and the button was
        /// not already checked, its Checked handler runs a full preview, commit and ChangeMode. A
        /// scene value with no case leaves the buttons as they are but still refreshes the content
        /// panel.
        /// </summary>
        private void UpdateUI_SelectScene(ScenaMaxManager.SceneSelection scene)
        {
            switch (scene)
            {
                case ScenaMaxManager.SceneSelection.STANDARD:
                    RbtnStandard.IsChecked = true;
                    break;
                case ScenaMaxManager.SceneSelection.CINEMA:
                    RbtnCinema.IsChecked = true;
                    break;
                case ScenaMaxManager.SceneSelection.GAMING:
                    RbtnGaming.IsChecked = true;
                    break;
                case ScenaMaxManager.SceneSelection.EYECARE:
                    RbtnEyeCare.IsChecked = true;
                    break;
                case ScenaMaxManager.SceneSelection.CUSTOM:
                    RbtnUserdefine.IsChecked = true;
                    break;
                case ScenaMaxManager.SceneSelection.RTS:
                    RbtnRTS.IsChecked = true;
                    break;
                case ScenaMaxManager.SceneSelection.FPS:
                    RbtnFPS.IsChecked = true;
                    break;
            }
            UpdateUIContent(scene);
        }

        /// <summary>
        /// Media playback is stopped on every switch. The reset button starts disabled and is
        /// enabled only for CUSTOM, which also rebuilds the panel with just CustomControl and
        /// reloads its sliders. Other scenes keep the panel's children but disable it.
        /// </summary>
        private void UpdateUIContent(ScenaMaxManager.SceneSelection scene)
        {
            MediaControl.Stop();

            resetBtn.IsEnabled = false;
            CustomControl.DisableCustom();
            if (scene == ScenaMaxManager.SceneSelection.CUSTOM)
            {
                resetBtn.IsEnabled = true;
                CustomControl.EnableCustom();
                SceneContentPanel.IsEnabled = true;
                SceneContentPanel.Children.Clear();
                SceneContentPanel.Children.Add(CustomControl);
                CustomControl.UpdateUISetting();
                return;
            }

            SceneContentPanel.IsEnabled = false;
        }
        #endregion

        #region Timers
        private void InitTimers()
        {
            TimerDetectCurrent.Interval = TimeSpan.FromMilliseconds(1000);
            TimerDetectCurrent.Tick += timerDetectCurrent_Tick;
            TimerDetectCurrent.Start();

            TimerDynamicHdr.Interval = TimeSpan.FromMilliseconds(1000);
            TimerDynamicHdr.Tick += timerDynamicHdr_Tick;
        }

        private void CloseTimers()
        {
            TimerDynamicHdr.Stop();
            TimerDetectCurrent.Stop();
        }

        /// <summary>
        /// Stop, work, Start makes the next tick fall a full interval after SetHDRGamma returns, so
        /// slow calls never queue up ticks.
        /// </summary>
        private void timerDynamicHdr_Tick(object sender, EventArgs e)
        {
            TimerDynamicHdr.Stop();
            ScenaMngr.SetHDRGamma();
            TimerDynamicHdr.Start();
        }

        private void timerDetectCurrent_Tick(object sender, EventArgs e)
        {
            TimerDetectCurrent.Stop();
            ScenaMngr.AdjustGamma();
            TimerDetectCurrent.Start();
        }

        /// <summary>
        /// Stops the timer only while ScenaMngr.isHdrEnabled is true; when it is false the timer is
        /// left as it is.
        /// </summary>
        private void StopDynamicHDRTimer()
        {
            if (ScenaMngr.isHdrEnabled)
            {
                TimerDynamicHdr.Stop();
            }
        }

        /// <summary>
        /// Starts the timer only while ScenaMngr.isHdrEnabled is false; when it is true nothing
        /// happens.
        /// </summary>
        private void StartDynamicHDRTimer()
        {
            if (ScenaMngr.isHdrEnabled == false)
            {
                TimerDynamicHdr.Start();
            }
        }
        #endregion

        #region RadioButtonsEvent 

        /// <summary>
        /// The scene is previewed and committed first, and only then is the view model told about
        /// the new mode.
        /// </summary>
        private void RbtnStandard_Checked_1(object sender, RoutedEventArgs e)
        {
            OnPreviewScene(ScenaMaxManager.SceneSelection.STANDARD);
            applinkViewModel.ChangeMode(ScenaMaxManager.SceneSelection.STANDARD);
        }

        private void RbtnCinema_Checked_1(object sender, RoutedEventArgs e)
        {
            OnPreviewScene(ScenaMaxManager.SceneSelection.CINEMA);
            applinkViewModel.ChangeMode(ScenaMaxManager.SceneSelection.CINEMA);
        }

        private void RbtnGaming_Checked_1(object sender, RoutedEventArgs e)
        {
            OnPreviewScene(ScenaMaxManager.SceneSelection.GAMING);
            applinkViewModel.ChangeMode(ScenaMaxManager.SceneSelection.GAMING);
        }

        private void RbtnEyeCare_Checked_1(object sender, RoutedEventArgs e)
        {
            OnPreviewScene(ScenaMaxManager.SceneSelection.EYECARE);
            applinkViewModel.ChangeMode(ScenaMaxManager.SceneSelection.EYECARE);
        }

        private void RbtnUserdefine_Checked_1(object sender, RoutedEventArgs e)
        {
            OnPreviewScene(ScenaMaxManager.SceneSelection.CUSTOM);
            applinkViewModel.ChangeMode(ScenaMaxManager.SceneSelection.CUSTOM);
        }

        private void RbtnFPS_Checked_1(object sender, RoutedEventArgs e)
        {
            OnPreviewScene(ScenaMaxManager.SceneSelection.FPS);
            applinkViewModel.ChangeMode(ScenaMaxManager.SceneSelection.FPS);
        }

        private void RbtnRTS_Checked_1(object sender, RoutedEventArgs e)
        {
            OnPreviewScene(ScenaMaxManager.SceneSelection.RTS);
            applinkViewModel.ChangeMode(ScenaMaxManager.SceneSelection.RTS);
        }



        private void RbtnCinema2_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void RbtnEyeCare2_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void RbtnUserdefine3_Checked(object sender, RoutedEventArgs e)
        {

        }

        #endregion

        #region Scene OP
        /// <summary>
        /// Drops the preview by returning the preview scene to STANDARD and reapplying the
        /// committed scene. For CUSTOM it reloads the setting named by LastSelectedCustomSetting
        /// before the radio buttons are resynced without firing their handlers.
        /// </summary>
        private void OnPreviewCancel()
        {
            ScenaMngr.SetPreviewScene(ScenaMaxManager.SceneSelection.STANDARD);
            SetupScene();
            if (ScenaMngr.CurrentScene == ScenaMaxManager.SceneSelection.CUSTOM)
            {
                ScenaMngr.LoadCustomSetting(ScenaMaxManager.LastSelectedCustomSetting);
            }
            UpdateUI_Scene(ScenaMngr.CurrentScene);
        }

        /// <summary>
        /// Commits the scene taken from the radio buttons, not from the preview. The preview scene
        /// is then reset to STANDARD, the custom values are saved when the committed scene is
        /// CUSTOM, and the scene is applied with the HDR timer set to match before the user
        /// settings are saved.
        /// </summary>
        private void OnPreviewConfirm()
        {

            ScenaMngr.SetScene(GetSelectedScene());
            ScenaMngr.SetPreviewScene(ScenaMaxManager.SceneSelection.STANDARD);

            if (ScenaMngr.CurrentScene == ScenaMaxManager.SceneSelection.CUSTOM)
            {
                ScenaMngr.SaveCustomSetting();
            }

            SetupScene();
            ScenaMngr.SaveUserSettings();
        }
        /// <summary>
        /// Same sequence as the parameterless overload, but it commits the given scene whatever the
        /// radio buttons show.
        /// </summary>
        private void OnPreviewConfirm(ScenaMaxManager.SceneSelection scene)
        {

            ScenaMngr.SetScene(scene);
            ScenaMngr.SetPreviewScene(ScenaMaxManager.SceneSelection.STANDARD);

            if (ScenaMngr.CurrentScene == ScenaMaxManager.SceneSelection.CUSTOM)
            {
                ScenaMngr.SaveCustomSetting();
            }

            SetupScene();
            ScenaMngr.SaveUserSettings();
        }

        /// <summary>
        /// Each case first sets the HDR timer, which only CINEMA starts, and then has the manager
        /// enable the scene. The panel is refreshed afterwards, and the closing OnPreviewConfirm
        /// commits the checked radio button, so the preview is also saved.
        /// </summary>
        private void OnPreviewScene(ScenaMaxManager.SceneSelection scene)
        {
            Console.WriteLine(scene);
            ScenaMngr.SetPreviewScene(scene);
            switch (scene)
            {
                case ScenaMaxManager.SceneSelection.STANDARD:
                    StopDynamicHDRTimer();
                    ScenaMngr.EnableStandardScene();
                    break;
                case ScenaMaxManager.SceneSelection.CINEMA:
                    StartDynamicHDRTimer();
                    ScenaMngr.EnableCinemaScene();
                    break;
                case ScenaMaxManager.SceneSelection.GAMING:
                    StopDynamicHDRTimer();
                    ScenaMngr.EnableGamingScene();
                    break;
                case ScenaMaxManager.SceneSelection.EYECARE:
                    StopDynamicHDRTimer();
                    ScenaMngr.EnableEyeCareScene();
                    break;
                case ScenaMaxManager.SceneSelection.CUSTOM:
                    // Must be set before UpdateUISetting, because CustomSettingControl loads
                    // slider values from the manager only while LastSelectedCustomSetting equals
                    // this string.
                    ScenaMaxManager.LastSelectedCustomSetting = "useriso";
                    StopDynamicHDRTimer();
                    ScenaMngr.PreviewCustomScene();
                    CustomControl.UpdateUISetting();
                    
                    break;
                case ScenaMaxManager.SceneSelection.FPS:
                    StopDynamicHDRTimer();
                    ScenaMngr.EnableFPSScene();
                    break;
                case ScenaMaxManager.SceneSelection.RTS:
                    StopDynamicHDRTimer();
                    ScenaMngr.EnableRTSScene();
                    break;
            }
            UpdateUIContent(scene);
            OnPreviewConfirm();
        }

        /// <summary>
        /// Every committed slider change is saved right away through the same path as a scene
        /// commit.
        /// </summary>
        private void OnPreviewCustomSettingChanged()
        {
            OnPreviewConfirm();
        }
        #endregion

        #region UI

        /// <summary>
        /// Runs from the constructor, before Init, so CustomControl already sits in the panel and
        /// its OnSettingChanged already leads to a commit before any scene is loaded.
        /// </summary>
        private void InitControls()
        {

            CustomControl = new CustomSettingControl(ScenaMngr);
            CustomControl.OnSettingChanged += OnPreviewCustomSettingChanged;
            MediaControl = new MediaPlayControl();
            ShowImgControl = new ShowImageControl(ShowImageControl.ImageType.None);
            SceneContentPanel.Children.Add(CustomControl);
        }

        /// <summary>
        /// Bases the HDR timer on the committed scene rather than the preview, then pushes that
        /// scene to the hardware through ApplyScene.
        /// </summary>
        private void SetupScene()
        {
            if (ScenaMngr.CurrentScene == ScenaMaxManager.SceneSelection.CINEMA)
            {
                StartDynamicHDRTimer();
            }
            else
            {
                StopDynamicHDRTimer();
            }
            ScenaMngr.ApplyScene();
        }

        /// <summary>
        /// Buttons are tested in a fixed order and the first checked one wins. STANDARD is returned
        /// both for RbtnStandard and when no button is checked.
        /// </summary>
        private ScenaMaxManager.SceneSelection GetSelectedScene()
        {
            if (RbtnCinema.IsChecked == true)
                return ScenaMaxManager.SceneSelection.CINEMA;
            if (RbtnGaming.IsChecked == true)
                return ScenaMaxManager.SceneSelection.GAMING;
            if (RbtnUserdefine.IsChecked == true)
                return ScenaMaxManager.SceneSelection.CUSTOM;
            if (RbtnEyeCare.IsChecked == true)
                return ScenaMaxManager.SceneSelection.EYECARE;
            if (RbtnRTS.IsChecked == true)
                return ScenaMaxManager.SceneSelection.RTS;
            if (RbtnFPS.IsChecked == true)
                return ScenaMaxManager.SceneSelection.FPS;

            return ScenaMaxManager.SceneSelection.STANDARD;
        }

        private void AddRBtnCheckEvent()
        {
            RbtnStandard.Checked += this.RbtnStandard_Checked_1;
            RbtnCinema.Checked += this.RbtnCinema_Checked_1;
            RbtnGaming.Checked += this.RbtnGaming_Checked_1;
            RbtnEyeCare.Checked += this.RbtnEyeCare_Checked_1;
            RbtnUserdefine.Checked += this.RbtnUserdefine_Checked_1;
            RbtnFPS.Checked += this.RbtnFPS_Checked_1;
            RbtnRTS.Checked += this.RbtnRTS_Checked_1;
        }

        private void RemoveRBtnCheckEvent()
        {
            RbtnStandard.Checked -= this.RbtnStandard_Checked_1;
            RbtnCinema.Checked -= this.RbtnCinema_Checked_1;
            RbtnGaming.Checked -= this.RbtnGaming_Checked_1;
            RbtnEyeCare.Checked -= this.RbtnEyeCare_Checked_1;
            RbtnUserdefine.Checked -= this.RbtnUserdefine_Checked_1;
            RbtnFPS.Checked -= this.RbtnFPS_Checked_1;
            RbtnRTS.Checked -= this.RbtnRTS_Checked_1;
        }

        /// <summary>
        /// When enabled again, the panel is fully opaque and the committed scene is restored
        /// through OnPreviewCancel. When disabled, the panel is dimmed to 0.3 and STANDARD is
        /// enabled without being committed, so the saved scene is left unchanged.
        /// </summary>
        private void UpdateUI_OnOff(bool flag)
        {
            if (flag)
            {
                MainPanel.IsEnabled = true;
                MainPanel.Opacity = 1;
                OnPreviewCancel();
            }
            else
            {
                MainPanel.IsEnabled = false;
                MainPanel.Opacity = 0.3;
                StopDynamicHDRTimer();
                ScenaMngr.EnableStandardScene();
            }
        }
        #endregion

        /// <summary>
        /// Returns early when the mode is already committed. Otherwise the handlers stay attached,
        /// so checking the button makes its Checked handler preview, commit and report the mode to
        /// the view model.
        /// </summary>
        public void SetColorMode(ScenaMaxManager.SceneSelection mode)
        {
            if (ScenaMngr.CurrentScene == mode)
            {
                return;
            }
            UpdateUI_SelectScene(mode);
        }

        /// <summary>
        /// The preview's own commit takes the scene from the radio buttons, so STANDARD is then
        /// committed explicitly. Checking RbtnStandard afterwards, with its handler attached, runs
        /// one more preview and commit and updates the view model.
        /// </summary>
        public void DisableColorMode()
        {
            OnPreviewScene(ScenaMaxManager.SceneSelection.STANDARD);
            OnPreviewConfirm(ScenaMaxManager.SceneSelection.STANDARD);
            UpdateUI_SelectScene(ScenaMaxManager.SceneSelection.STANDARD);
        }

        private void resetBtn_Click(object sender, RoutedEventArgs e)
        {
            CustomControl.ResetCustom();
        }

        private void AddLinkApp_Click(object sender, RoutedEventArgs e)
        {
            applinkViewModel.AddAppLink();
        }

        private void AppLinkDelete_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            applinkViewModel.RemoveAppLink(Convert.ToInt32( b.Tag));
        }

        /// <summary>
        /// The image Tag holds a 1-based position, so 1 is subtracted to index LinkInfoCollection.
        /// </summary>
        private void icon_MouseEnter(object sender, MouseEventArgs e)
        {
            int idx = Convert.ToInt32((sender as Image).Tag)-1;
            applinkViewModel.LinkInfoCollection[idx].IsMouseOver = true;
        }

        private void icon_MouseLeave(object sender, MouseEventArgs e)
        {
            int idx = Convert.ToInt32((sender as Image).Tag)-1;
            applinkViewModel.LinkInfoCollection[idx].IsMouseOver = false;
        }

        
    }
}
