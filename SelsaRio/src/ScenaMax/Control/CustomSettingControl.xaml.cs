/*
 * Edits the custom scene: a radio button picks the colour channel (all, red, green or blue), and
 * four sliders hold gamma, contrast, brightness and level for that channel in the shared
 * ScenaMaxManager. Slider moves are applied to the manager as a live preview through
 * sliderValueChanged. Mouse or key release raises OnSettingChanged, which the owner turns into a
 * commit and save. The isInColorChange flag mutes live preview while slider values are being
 * loaded for a channel.
 */
using SelsaRio.Interface;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelsaRio.ScenaMax.Control
{
    /// <summary>
    /// CustomSettingControl.xaml 的互動邏輯
    /// </summary>
    public partial class CustomSettingControl : UserControl
    {
        public delegate void dlg_OnSettingChanged();
        /// <summary>
        /// Owner callback raised when the preview should be committed; NotifySettingChanged does
        /// nothing while it is null.
        /// </summary>
        public dlg_OnSettingChanged OnSettingChanged;
        ScenaMaxManager ScenaMngr;

        public double GammaValue { get { return sliderGamma.Value; } }
        public double ContrastValue { get { return sliderContrast.Value; } }
        public double BrightnessValue { get { return sliderBrightness.Value; } }
        public double LevelValue { get { return sliderLevel.Value; } }


        /// <summary>
        /// Starts true, so ValueChanged events raised while the XAML loads or before the first
        /// channel selection do not reach the manager.
        /// </summary>
        bool isInColorChange = true;

        public CustomSettingControl(ScenaMaxManager scenaMngr)
        {
            InitializeComponent();
            ScenaMngr = scenaMngr;
        }

        /// <summary>
        /// Picks the radio button for the channel stored in the manager and selects it with null
        /// event args, so sliders reload without a commit. An RGBSelection outside the four handled
        /// values changes nothing.
        /// </summary>
        public void UpdateUISetting()
        {
            if (ScenaMngr.GetPreviewCustomSelectionRGB() == ScenaMaxManager.RGBSelection.ALL)
            {
                buttonRGB_Click(buttonRGBAll, null);
                return;
            }
            if (ScenaMngr.GetPreviewCustomSelectionRGB() == ScenaMaxManager.RGBSelection.RED)
            {
                buttonRGB_Click(buttonRGBRed, null);
                return;
            }
            if (ScenaMngr.GetPreviewCustomSelectionRGB() == ScenaMaxManager.RGBSelection.GREEN)
            {
                buttonRGB_Click(buttonRGBGreen, null);
                return;
            }
            if (ScenaMngr.GetPreviewCustomSelectionRGB() == ScenaMaxManager.RGBSelection.BLUE)
            {
                buttonRGB_Click(buttonRGBBlue, null);
                return;
            }
        }

        /// <summary>
        /// The radio button's Tag is parsed as the integer value of RGBSelection. Row [n] of
        /// _sliderValue holds channel n's values at indices 0 to 3: gamma, contrast, brightness and
        /// level. For example, Tag "2" loads _sliderValue[2][0..3] into the four sliders.
        /// </summary>
        private void buttonRGB_Click(object sender, RoutedEventArgs e)
        {
            RadioButton rdb = sender as RadioButton;
            if (rdb == null || ScenaMngr == null)
                return;

            isInColorChange = true;
            ScenaMngr.SetPreviewCustomSelectionRGB((ScenaMaxManager.RGBSelection)int.Parse(rdb.Tag.ToString()));

            if (ScenaMaxManager.LastSelectedCustomSetting == "useriso")
            {
                sliderGamma.Value = ScenaMngr._sliderValue[(int)ScenaMngr.GetPreviewCustomSelectionRGB()][0];
                sliderContrast.Value = ScenaMngr._sliderValue[(int)ScenaMngr.GetPreviewCustomSelectionRGB()][1];
                sliderBrightness.Value = ScenaMngr._sliderValue[(int)ScenaMngr.GetPreviewCustomSelectionRGB()][2];
                sliderLevel.Value = ScenaMngr._sliderValue[(int)ScenaMngr.GetPreviewCustomSelectionRGB()][3];
            }


            // The Checked handler is detached so that setting IsChecked does not call this method
            // again. The values are applied once, after the flag is cleared.
            rdb.Checked -= buttonRGB_Click;
            rdb.IsChecked = true;
            rdb.Checked += buttonRGB_Click;
            isInColorChange = false;
            sliderValueChanged();

            // Null event args mean a call from code, which never commits. A user click commits
            // only when the manager reports the preview as modified.
            if (e != null)
            {
                if (ScenaMngr.IsPreviewCustomSettingModified())
                {
                    NotifySettingChanged();
                }
            }
        }

        private void buttonReset_Click(object sender, RoutedEventArgs e)
        {
            ResetCustom();
        }

        /// <summary>
        /// The sliders return to 100, 50, 50 and 50, and each assignment may already preview
        /// through sliderValueChanged while the flag is clear. The channel then switches to All,
        /// and an owner commit happens only if the manager sees a change.
        /// </summary>
        public void ResetCustom()
        {
            sliderGamma.Value = 100;
            sliderContrast.Value = 50;
            sliderBrightness.Value = 50;
            sliderLevel.Value = 50;

            ScenaMngr.SetPreviewCustomValue(sliderGamma.Value, sliderContrast.Value, sliderBrightness.Value, sliderLevel.Value);
            
            buttonRGBAll.IsChecked = true;
            buttonRGB_Click(buttonRGBAll, null);
            if (ScenaMngr.IsPreviewCustomSettingModified())
            {
                NotifySettingChanged();
            }
        }

        public void EnableCustom()
        {
        }

        public void DisableCustom()
        {
        }

        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            sliderValueChanged();
        }

        private void sliderValueChanged()
        {
            if (isInColorChange)
                return;

            if (ScenaMngr != null)
                ScenaMngr.ApplyPreviewCustomSetting(sliderGamma.Value, sliderContrast.Value, sliderBrightness.Value, sliderLevel.Value);
        }

        private void NotifySettingChanged()
        {
            if (OnSettingChanged != null)
                OnSettingChanged();
        }

        /// <summary>
        /// Commits without checking whether anything changed, since a slider drag has already been
        /// previewed value by value.
        /// </summary>
        private void slider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            NotifySettingChanged();
        }

        private void sliderGamma_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Arrow and page keys move the slider, so on key release the current values are applied
            // again and, as on a mouse release, committed and saved.
            if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.PageUp || e.Key == Key.PageDown)
            {
                sliderValueChanged();
                NotifySettingChanged();
            }
        }
    }
}
