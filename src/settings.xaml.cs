/*
 * Settings page that shows stored user settings in list-box toggles, text boxes and an accent
 * color palette, and writes each later change back to Properties.Settings.Default, saving at once.
 * LoadSettings runs from the constructor and mostly sets control selections from stored values.
 * The panel name, toggle and interval handlers ignore changes until Startup_Announcer(true) sets
 * Startup_Completed, so the selections LoadSettings makes are not written back. Theme,
 * transparency and accent choices go into application-wide resources (Secondary_Color,
 * Controls_Background, Theme_Solid_Background, ScrollView_Accent, foregroundColor,
 * foregroundMediaColor) and the main window's Background. Panel options ask the main window to
 * refresh its settings and recheck its online slots. Blur and reset changes save an isRestarting
 * flag and restart the process.
 */
using MaterialDesignThemes.Wpf;
using MaterialDesignThemes.Wpf.Converters;
using Microsoft.Win32;
using TelleRen.Dialogs;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace TelleRen
{
    /// <summary>
    /// Interaction logic for settings.xaml
    /// </summary>
    public partial class Settings_Page : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Gate for the text box, boolean and integer handlers: while false they return without
        /// saving, so selections set by LoadSettings are not echoed back into settings. Only
        /// Startup_Announcer changes it.
        /// </summary>
        private bool Startup_Completed;

        // Light Theme settings
        System.Windows.Media.Color light = System.Windows.Media.Color.FromRgb(230, 230, 230);
        /// <summary>
        /// Base RGB of each theme; Get_Primary_Color returns one of these and the handlers combine
        /// it with a transparency alpha for the main window background.
        /// </summary>
        System.Windows.Media.Color dark = System.Windows.Media.Color.FromRgb(0, 0, 0);

        /// <summary>
        /// Half-transparent (alpha 128) control backgrounds, picked by theme in
        /// Apply_SecondaryColor and stored as the Controls_Background brush.
        /// </summary>
        System.Windows.Media.Color Controls_BackGround_Color___Light = System.Windows.Media.Color.FromArgb(128, 230, 230, 230);
        System.Windows.Media.Color Controls_BackGround_Color___Dark = System.Windows.Media.Color.FromArgb(128, 40, 40, 40);

        /// <summary>
        /// Fully opaque backgrounds stored as the Theme_Solid_Background brush.
        /// </summary>
        System.Windows.Media.Color Theme_Solid_Background___Light = System.Windows.Media.Color.FromArgb(255, 230, 230, 230);
        System.Windows.Media.Color Theme_Solid_Background___Dark = System.Windows.Media.Color.FromArgb(255, 25, 25, 25);

        /// <summary>
        /// Stored as the ScrollView_Accent resource as a plain Color, not wrapped in a brush like
        /// the other resources.
        /// </summary>
        System.Windows.Media.Color ScrollView_Background___Light = System.Windows.Media.Color.FromArgb(255, 255, 255, 255);
        System.Windows.Media.Color ScrollView_Background___Dark = System.Windows.Media.Color.FromArgb(255, 100, 100, 100);
        /// <summary>
        /// Color given to every MaterialDesign shadow depth by Apply_ShadowColor.
        /// </summary>
        System.Windows.Media.Color ShadowColor__mid = System.Windows.Media.Color.FromArgb(128, 150, 150, 150);

        /// <summary>
        /// Accent choices bound to color_palette while the dark theme is active (seven entries).
        /// Each Color's ToString gives "#AARRGGBB", the form LoadSettings compares against and
        /// Color_palette_SelectionChanged parses.
        /// </summary>
        System.Windows.Media.Color[] Dark_Accent_Color = { System.Windows.Media.Color.FromRgb(190, 190, 190), System.Windows.Media.Color.FromRgb(51, 153, 255), System.Windows.Media.Color.FromRgb(0, 160, 0), System.Windows.Media.Color.FromRgb(240, 163, 10), System.Windows.Media.Color.FromRgb(255, 69, 0), System.Windows.Media.Color.FromRgb(244, 114, 208), System.Windows.Media.Color.FromRgb(162, 0, 37) };
        /// <summary>
        /// Accent choices bound to color_palette for the light theme (five entries).
        /// </summary>
        System.Windows.Media.Color[] Light_Accent_Color = { System.Windows.Media.Color.FromRgb(80, 80, 80), System.Windows.Media.Color.FromRgb(0, 100, 250), System.Windows.Media.Color.FromRgb(0, 128, 0), System.Windows.Media.Color.FromRgb(162, 0, 37), System.Windows.Media.Color.FromRgb(200, 100, 0) };

        /// <summary>
        /// Read once when the page is built, so the application's main window must already be a
        /// MainWindow at that point.
        /// </summary>
        private MainWindow mw = (MainWindow)System.Windows.Application.Current.MainWindow;

        public Settings_Page()
        {
            InitializeComponent();
            // LoadSettings touches the named controls, so it must follow InitializeComponent,
            // which creates them.
            this.LoadSettings();
        }

        /// <summary>
        /// Copies stored settings into control selections. Numeric lists are matched by comparing
        /// each ListBoxItem's Tag text with the setting's ToString(); the loops do not break, so
        /// the last match wins, and with no match the list keeps its current selection. Two-item
        /// toggles are set by index, and the index meaning ON differs: item 1 for panel activation
        /// and notify, item 0 for blur, run on startup, real-time ping and update notify.
        /// </summary>
        public void LoadSettings()
        {
            Boolean found_it = false;
            // The accent is stored as a System.Drawing.Color, so it is converted before use with
            // WPF brushes.
            System.Windows.Media.Color MediaForeColor = DrawingtoMedia_Color(Properties.Settings.Default.Accent_Color);

            // Same "#AARRGGBB" text a media Color's ToString yields; e.g. A=255, R=51, G=153,
            // B=255 gives "#FF3399FF", which equals the second dark palette entry.
            String Accent_Color_Hex = String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", MediaForeColor.A, MediaForeColor.R, MediaForeColor.G, MediaForeColor.B);

            for (int x = 0; x < this.listbox_transparency.Items.Count; x++)
            {
                if (((ListBoxItem)this.listbox_transparency.Items.GetItemAt(x)).Tag.ToString() == Properties.Settings.Default.window_transparency.ToString())
                {
                    this.listbox_transparency.SelectedItem = this.listbox_transparency.Items.GetItemAt(x);
                }
            }

            // On winVer 8 or 81 the blur setting is forced off and saved immediately, and the blur
            // controls are disabled and dimmed to half opacity, with item 1 (the OFF position)
            // shown.
            if (mw.winVer == 8 || mw.winVer == 81)
            {
                Properties.Settings.Default.window_blur = false;
                Properties.Settings.Default.Save();
                Panel_Blur_Parent.ToolTip = "Windows 8/8.1 does not support this option. (it's avaiable in windows 10 & 7)";
                Panel_Blur.IsEnabled = false;
                Panel_Blur.Opacity = 0.5;
                this.listbox_blur.IsEnabled = false;
                this.listbox_blur.SelectedItem = this.listbox_blur.Items.GetItemAt(1);
            }
            else
            {
                if (Properties.Settings.Default.window_blur)
                {
                    this.listbox_blur.SelectedItem = this.listbox_blur.Items.GetItemAt(0);
                    // Blur is switched on here at load; BlurEffect_SelectionChanged itself never
                    // calls ActivateBlur and only stores the choice before a restart.
                    mw.ActivateBlur();
                }
                else
                {
                    this.listbox_blur.SelectedItem = this.listbox_blur.Items.GetItemAt(1);
                }
            }

            // Item 1 is selected for the dark theme and item 0 for light.
            if (Properties.Settings.Default.DarkTheme)
            {
                this.listbox_PrimaryColor.SelectedItem = this.listbox_PrimaryColor.Items.GetItemAt(1);
            }
            else
            {
                this.listbox_PrimaryColor.SelectedItem = this.listbox_PrimaryColor.Items.GetItemAt(0);
            }

            // Searches whichever palette is bound to color_palette at this moment; selecting a
            // match runs the palette handler, which sets the accent resources.
            for (int x = 0; x < this.color_palette.Items.Count; x++)
            {
                if (this.color_palette.Items.GetItemAt(x).ToString() == Accent_Color_Hex)
                {
                    this.color_palette.SelectedItem = this.color_palette.Items.GetItemAt(x);
                    found_it = true;
                }
            }

            // A stored accent that matches no palette entry is a custom color: the picker
            // indicator is set to index 0 and the brush and color resources are set directly,
            // since no palette selection will do it.
            if (found_it != true)
            {
                this.ListBox_ColorPicker.SelectedIndex = 0;
                System.Windows.Application.Current.Resources["foregroundColor"] = new System.Windows.Media.SolidColorBrush(MediaForeColor);
                System.Windows.Application.Current.Resources["foregroundMediaColor"] = MediaForeColor;
            }

            // TextChanged raised by these assignments is ignored by TextBox_PanelName_TextChanged
            // while Startup_Completed is still false.
            TextBox_PanelName_1.Text = Properties.Settings.Default.PanelName_1;
            TextBox_PanelName_2.Text = Properties.Settings.Default.PanelName_2;
            TextBox_PanelName_3.Text = Properties.Settings.Default.PanelName_3;
            TextBox_PanelName_4.Text = Properties.Settings.Default.PanelName_4;

            // Activation lists: item 1 means the panel is active, item 0 inactive.
            if (Properties.Settings.Default.Panel_1_Active)
            {
                Panel_1_ActivationToggle.SelectedItem = Panel_1_ActivationToggle.Items.GetItemAt(1);
            }
            else
            {
                Panel_1_ActivationToggle.SelectedItem = Panel_1_ActivationToggle.Items.GetItemAt(0);
            }
            if (Properties.Settings.Default.Panel_2_Active)
            {
                Panel_2_ActivationToggle.SelectedItem = Panel_2_ActivationToggle.Items.GetItemAt(1);
            }
            else
            {
                Panel_2_ActivationToggle.SelectedItem = Panel_2_ActivationToggle.Items.GetItemAt(0);
            }
            if (Properties.Settings.Default.Panel_3_Active)
            {
                Panel_3_ActivationToggle.SelectedItem = Panel_3_ActivationToggle.Items.GetItemAt(1);
            }
            else
            {
                Panel_3_ActivationToggle.SelectedItem = Panel_3_ActivationToggle.Items.GetItemAt(0);
            }
            if (Properties.Settings.Default.Panel_4_Active)
            {
                Panel_4_ActivationToggle.SelectedItem = Panel_4_ActivationToggle.Items.GetItemAt(1);
            }
            else
            {
                Panel_4_ActivationToggle.SelectedItem = Panel_4_ActivationToggle.Items.GetItemAt(0);
            }

            // Ping rate lists are matched by Tag text; e.g. a stored 1000 selects the item tagged
            // "1000".
            for (int x = 0; x < this.Panel_1_PingRate.Items.Count; x++)
            {
                if (((ListBoxItem)this.Panel_1_PingRate.Items.GetItemAt(x)).Tag.ToString() == Properties.Settings.Default.Panel_1_PingRate.ToString())
                {
                    this.Panel_1_PingRate.SelectedItem = this.Panel_1_PingRate.Items.GetItemAt(x);
                }
            }

            for (int x = 0; x < this.Panel_2_PingRate.Items.Count; x++)
            {
                if (((ListBoxItem)this.Panel_2_PingRate.Items.GetItemAt(x)).Tag.ToString() == Properties.Settings.Default.Panel_2_PingRate.ToString())
                {
                    this.Panel_2_PingRate.SelectedItem = this.Panel_2_PingRate.Items.GetItemAt(x);
                }
            }

            for (int x = 0; x < this.Panel_3_PingRate.Items.Count; x++)
            {
                if (((ListBoxItem)this.Panel_3_PingRate.Items.GetItemAt(x)).Tag.ToString() == Properties.Settings.Default.Panel_3_PingRate.ToString())
                {
                    this.Panel_3_PingRate.SelectedItem = this.Panel_3_PingRate.Items.GetItemAt(x);
                }
            }

            for (int x = 0; x < this.Panel_4_PingRate.Items.Count; x++)
            {
                if (((ListBoxItem)this.Panel_4_PingRate.Items.GetItemAt(x)).Tag.ToString() == Properties.Settings.Default.Panel_4_PingRate.ToString())
                {
                    this.Panel_4_PingRate.SelectedItem = this.Panel_4_PingRate.Items.GetItemAt(x);
                }
            }

            // Notify lists: item 1 means notifications are on.
            if (Properties.Settings.Default.Panel_1_Notify)
            {
                Panel_1_Notify.SelectedItem = Panel_1_Notify.Items.GetItemAt(1);
            }
            else
            {
                Panel_1_Notify.SelectedItem = Panel_1_Notify.Items.GetItemAt(0);
            }
            if (Properties.Settings.Default.Panel_2_Notify)
            {
                Panel_2_Notify.SelectedItem = Panel_2_Notify.Items.GetItemAt(1);
            }
            else
            {
                Panel_2_Notify.SelectedItem = Panel_2_Notify.Items.GetItemAt(0);
            }
            if (Properties.Settings.Default.Panel_3_Notify)
            {
                Panel_3_Notify.SelectedItem = Panel_3_Notify.Items.GetItemAt(1);
            }
            else
            {
                Panel_3_Notify.SelectedItem = Panel_3_Notify.Items.GetItemAt(0);
            }
            if (Properties.Settings.Default.Panel_4_Notify)
            {
                Panel_4_Notify.SelectedItem = Panel_4_Notify.Items.GetItemAt(1);
            }
            else
            {
                Panel_4_Notify.SelectedItem = Panel_4_Notify.Items.GetItemAt(0);
            }

            // Timeout thresholds use the same Tag matching; IntegerToggle_SelectionChanged writes
            // them back.
            for (int x = 0; x < this.Panel_1_Threshold.Items.Count; x++)
            {
                if (((ListBoxItem)this.Panel_1_Threshold.Items.GetItemAt(x)).Tag.ToString() == Properties.Settings.Default.Panel_1_TimeoutThreshold.ToString())
                {
                    this.Panel_1_Threshold.SelectedItem = this.Panel_1_Threshold.Items.GetItemAt(x);
                }
            }

            for (int x = 0; x < this.Panel_2_Threshold.Items.Count; x++)
            {
                if (((ListBoxItem)this.Panel_2_Threshold.Items.GetItemAt(x)).Tag.ToString() == Properties.Settings.Default.Panel_2_TimeoutThreshold.ToString())
                {
                    this.Panel_2_Threshold.SelectedItem = this.Panel_2_Threshold.Items.GetItemAt(x);
                }
            }

            for (int x = 0; x < this.Panel_3_Threshold.Items.Count; x++)
            {
                if (((ListBoxItem)this.Panel_3_Threshold.Items.GetItemAt(x)).Tag.ToString() == Properties.Settings.Default.Panel_3_TimeoutThreshold.ToString())
                {
                    this.Panel_3_Threshold.SelectedItem = this.Panel_3_Threshold.Items.GetItemAt(x);
                }
            }

            for (int x = 0; x < this.Panel_4_Threshold.Items.Count; x++)
            {
                if (((ListBoxItem)this.Panel_4_Threshold.Items.GetItemAt(x)).Tag.ToString() == Properties.Settings.Default.Panel_4_TimeoutThreshold.ToString())
                {
                    this.Panel_4_Threshold.SelectedItem = this.Panel_4_Threshold.Items.GetItemAt(x);
                }
            }

            // Item 0 means on here, the opposite of the panel activation and notify lists.
            if (Properties.Settings.Default.runOnStartup)
            {
                runOnStartup.SelectedItem = runOnStartup.Items.GetItemAt(0);
            }
            else
            {
                runOnStartup.SelectedItem = runOnStartup.Items.GetItemAt(1);
            }
            // Recolors the library's shadow effects each time settings are loaded.
            Apply_ShadowColor();


            if (Properties.Settings.Default.RealTimePing)
            {
                this.Toggle_ShowRealTimePing.SelectedItem = this.Toggle_ShowRealTimePing.Items.GetItemAt(0);
            }
            else
            {
                this.Toggle_ShowRealTimePing.SelectedItem = this.Toggle_ShowRealTimePing.Items.GetItemAt(1);
            }

            if (Properties.Settings.Default.UpdateNotify)
            {
                this.Update_Notify.SelectedItem = this.Update_Notify.Items.GetItemAt(0);
            }
            else
            {
                this.Update_Notify.SelectedItem = this.Update_Notify.Items.GetItemAt(1);
            }

            // Runs after every panel activation list has been set, so the main window sees the
            // loaded state.
            mw.Check_Online_Slots();
        }

        /// <summary>
        /// Tag percentages map to alpha bytes as percent×255/100 truncated: 60→153, 70→178 (178.5),
        /// 80→204, 90→229 (229.5), 100→255. The alpha is applied with the current theme's base RGB
        /// to the main window background, then saved.
        /// </summary>
        private void Transparency_SelectionChanged(Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            //DO NOT ALLOW TO BE DE-SELECTED 
            if (listbox_transparency.SelectedIndex == -1)
            {
                // Putting the removed item back keeps one choice selected at all times; that
                // re-selection raises this handler again with the restored item.
                listbox_transparency.SelectedValue = e.RemovedItems[0];
                return;
            }

            System.Drawing.Color mix_color = MediatoDrawing_Color(Get_Primary_Color());
            // An unrecognised tag leaves a fully opaque background and does not change
            // window_transparency.
            byte transparency_level = 255;
            switch (((ListBoxItem)(sender as ListBox).SelectedItem).Tag as string)
            {
                case "60":
                    transparency_level = 153;
                    Properties.Settings.Default.window_transparency = 60;
                    break;
                case "70":
                    transparency_level = 178;
                    Properties.Settings.Default.window_transparency = 70;
                    break;
                case "80":
                    transparency_level = 204;
                    Properties.Settings.Default.window_transparency = 80;
                    break;
                case "90":
                    transparency_level = 229;
                    Properties.Settings.Default.window_transparency = 90;
                    break;
                case "100":
                    transparency_level = 255;
                    Properties.Settings.Default.window_transparency = 100;
                    break;
            }

            mw.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(transparency_level, mix_color.R, mix_color.G, mix_color.B));
            Properties.Settings.Default.Save();

            // The secondary alpha is derived from window_transparency, so it must be recomputed
            // after that setting has been updated.
            this.Apply_SecondaryColor();
        }

        //Blur Handling
        private async void BlurEffect_SelectionChanged(Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            //DO NOT ALLOW TO BE DE-SELECTED 
            if (listbox_blur.SelectedIndex == -1)
            {
                listbox_blur.SelectedValue = e.RemovedItems[0];
                return;
            }

           

            // Until the main window reports SourceInitialize_Completed, selection changes here are
            // accepted without a prompt and without saving.
            if (mw.SourceInitialize_Completed)
            {
                // The blur choice only takes effect after a restart, so the user confirms through
                // the dialog host named "MainDialogHost"; the result is read as a bool.
                var result = await MaterialDesignThemes.Wpf.DialogHost.Show(new Dialog_Confirm(new TextInputDialogViewModel() { AffirmativeButtonText = "RESTART APP", NegativeButtonText = "CANCEL", Message = "Application need to restart to apply this setting." }), "MainDialogHost");

                if ((bool)result)
                {
                    switch (((ListBoxItem)(sender as ListBox).SelectedItem).Tag as string)
                    {
                        case "ON":
                            Properties.Settings.Default.window_blur = true;
                            break;
                        case "OFF":
                            Properties.Settings.Default.window_blur = false;
                            break;
                    }

                    // isRestarting is saved before the restart so the next instance can read it.
                    Properties.Settings.Default.isRestarting = true;
                    Properties.Settings.Default.Save();

                    // Restart launches a new instance; Shutdown then ends this WPF application.
                    System.Windows.Forms.Application.Restart();
                    System.Windows.Application.Current.Shutdown();
                }
                else
                {
                    //cancel flag
                    listbox_blur.SelectionChanged -= new SelectionChangedEventHandler(BlurEffect_SelectionChanged);

                    // The handler is detached while the previous choice is restored, so the
                    // restore does not raise this handler and show the prompt again, and then
                    // reattached.
                    listbox_blur.SelectedValue = e.RemovedItems[0];

                    listbox_blur.SelectionChanged += new SelectionChangedEventHandler(BlurEffect_SelectionChanged);
                }
            }
        }

        private void PrimaryColor_SelectionChanged(Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            //DO NOT ALLOW TO BE DE-SELECTED 
            if (listbox_PrimaryColor.SelectedIndex == -1)
            {
                listbox_PrimaryColor.SelectedValue = e.RemovedItems[0];
                return;
            }

            // Recomputes the alpha from the stored percent with integer math; e.g. 80×255/100 =
            // 204, matching the table in Transparency_SelectionChanged for every listed percent.
            byte transparency_level = (byte)(Properties.Settings.Default.window_transparency * 255 / 100);

            // Tag "Light" or "Dark" sets DarkTheme, repaints the main window from that theme's
            // base RGB, and calls DarkTheme to swap the MaterialDesign dictionary and the bound
            // palette.
            switch (((ListBoxItem)(sender as ListBox).SelectedItem).Tag.ToString())
            {
                case "Light":
                    Properties.Settings.Default.DarkTheme = false;
                    mw.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(transparency_level, light.R, light.G, light.B));
                    DarkTheme(false);
                    break;
                case "Dark":
                    Properties.Settings.Default.DarkTheme = true;
                    mw.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(transparency_level, dark.R, dark.G, dark.B));
                    DarkTheme(true);
                    break;
            }
            Properties.Settings.Default.Save();

            try
            {
                // Reading RemovedItems[0] throws when nothing was selected before, as on the
                // list's first selection, and the catch then skips the reset. On a real theme
                // switch the accent moves to the first entry of the newly bound palette, which
                // runs Color_palette_SelectionChanged and saves it.
                e.RemovedItems[0].ToString();

                this.color_palette.SelectedItem = this.color_palette.Items.GetItemAt(0);
            }
            catch (Exception) { }

            // Theme-dependent backgrounds and the secondary color follow the new DarkTheme value.
            this.Apply_SecondaryColor();
        }

        /// <summary>
        /// Secondary alpha is (transparency − 40)×255/100 below 100 and 255 at 100: 60→51, 70→76,
        /// 80→102, 90→127. That alpha is combined with the theme's base RGB and stored as the
        /// Secondary_Color brush.
        /// </summary>
        private void Apply_SecondaryColor()
        {
            int transparency_level = Properties.Settings.Default.window_transparency;
            System.Windows.Media.Color primary_color = Get_Primary_Color();

            byte second_transparency_level = 255;
            if (transparency_level != 100)
            {
                second_transparency_level = (byte)(((transparency_level - 40) * 255) / 100);
            }

            System.Windows.Media.Color second_color = System.Windows.Media.Color.FromArgb(second_transparency_level, primary_color.R, primary_color.G, primary_color.B);
            System.Windows.Application.Current.Resources["Secondary_Color"] = new System.Windows.Media.SolidColorBrush(second_color);

            // Control, solid and scroll-view backgrounds are picked from the dark or light field
            // pairs.
            if (Properties.Settings.Default.DarkTheme)
            {
                System.Windows.Application.Current.Resources["Controls_Background"] = new System.Windows.Media.SolidColorBrush(Controls_BackGround_Color___Dark);
                System.Windows.Application.Current.Resources["Theme_Solid_Background"] = new System.Windows.Media.SolidColorBrush(Theme_Solid_Background___Dark);
                System.Windows.Application.Current.Resources["ScrollView_Accent"] = ScrollView_Background___Dark;
            }
            else
            {
                System.Windows.Application.Current.Resources["Controls_Background"] = new System.Windows.Media.SolidColorBrush(Controls_BackGround_Color___Light);
                System.Windows.Application.Current.Resources["Theme_Solid_Background"] = new System.Windows.Media.SolidColorBrush(Theme_Solid_Background___Light);
                System.Windows.Application.Current.Resources["ScrollView_Accent"] = ScrollView_Background___Light;
            }
        }

        private void Color_palette_SelectionChanged(System.Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Clearing the selection, as Button_ColorPicker_Ok does, lands here; returning keeps
            // the stored accent unchanged.
            if (color_palette.SelectedIndex == -1)
            {
                return;
            }
            // Clearing the picker indicator marks the accent as a palette choice; the selected
            // Color's "#AARRGGBB" text is parsed back into a Color.
            this.ListBox_ColorPicker.SelectedIndex = -1;
            System.Windows.Media.Color tempColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(this.color_palette.SelectedItem.ToString());
            Properties.Settings.Default.Accent_Color = MediatoDrawing_Color(tempColor);
            Properties.Settings.Default.Save();

            System.Windows.Application.Current.Resources["foregroundColor"] = new System.Windows.Media.SolidColorBrush(tempColor);
            System.Windows.Application.Current.Resources["foregroundMediaColor"] = tempColor;
        }

        private void Popup_Color_Picker_Opened(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // Sliders and both previews start from the stored accent; the sliders carry only R, G
            // and B, so the stored alpha is not shown.
            System.Windows.Media.Color mediaColor = DrawingtoMedia_Color(Properties.Settings.Default.Accent_Color);
            this.Slider_Red.Value = mediaColor.R;
            this.Slider_Green.Value = mediaColor.G;
            this.Slider_Blue.Value = mediaColor.B;
            this.Color_Preview_Current.Color = mediaColor;
            this.Color_Preview_New.Color = mediaColor;
        }

        // COLOR PICKER ok button
        private void Button_ColorPicker_Ok(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // The preview is built with FromRgb in Color_Slider_ValueChanged, so a color saved
            // here is always fully opaque.
            System.Windows.Media.Color mediaColor = Color_Preview_New.Color;
            Properties.Settings.Default.Accent_Color = MediatoDrawing_Color(mediaColor);
            Properties.Settings.Default.Save();


            System.Windows.Application.Current.Resources["foregroundColor"] = new System.Windows.Media.SolidColorBrush(mediaColor);
            System.Windows.Application.Current.Resources["foregroundMediaColor"] = mediaColor;

            // Clearing the palette re-enters Color_palette_SelectionChanged, which returns at
            // index -1; index 0 on the picker list then marks a custom accent, as LoadSettings
            // does.
            this.color_palette.SelectedIndex = -1;
            this.ListBox_ColorPicker.SelectedIndex = 0;
        }

        private void Color_Slider_ValueChanged(System.Object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // Slider values are truncated to bytes, e.g. 200.7 → 200; any exception leaves the
                // preview unchanged.
                Color_Preview_New.Color = System.Windows.Media.Color.FromRgb((byte)Slider_Red.Value, (byte)Slider_Green.Value, (byte)Slider_Blue.Value);

            }
            catch (Exception) { }
        }

        /// <summary>
        /// Both converters copy all four channels unchanged between the System.Drawing and WPF
        /// color types.
        /// </summary>
        private System.Drawing.Color MediatoDrawing_Color(System.Windows.Media.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        private System.Windows.Media.Color DrawingtoMedia_Color(System.Drawing.Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Base color of the current theme, read from the DarkTheme setting each call.
        /// </summary>
        private System.Windows.Media.Color Get_Primary_Color()
        {
            if (Properties.Settings.Default.DarkTheme)
            {
                return this.dark;
            }
            else
            {
                return this.light;
            }
        }

        private void TextBox_PanelName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The sender's control name picks the PanelName setting; the value is saved on every
            // text change and the main window is asked to refresh.
            if (Startup_Completed == true)
            {
                TextBox tb = sender as TextBox;
                string text = tb.Text;
                switch (tb.Name)
                {
                    case "TextBox_PanelName_1":
                        Properties.Settings.Default.PanelName_1 = text;
                        break;
                    case "TextBox_PanelName_2":
                        Properties.Settings.Default.PanelName_2 = text;
                        break;
                    case "TextBox_PanelName_3":
                        Properties.Settings.Default.PanelName_3 = text;
                        break;
                    case "TextBox_PanelName_4":
                        Properties.Settings.Default.PanelName_4 = text;
                        break;
                }

                Properties.Settings.Default.Save();
                RefreshSettings();
            }
        }

        /// <summary>
        /// Shared by the activation, notify, real-time ping and update notify lists. Tag "ON" maps
        /// to true and any other tag to false; the list's Name then picks which setting is written.
        /// </summary>
        private void BooleanToggle_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            //DO NOT ALLOW TO BE DE-SELECTED 
            if ((sender as ListBox).SelectedIndex == -1)
            {
                (sender as ListBox).SelectedValue = e.RemovedItems[0];
                return;
            }

            if (Startup_Completed == true)
            {
                Boolean setup_boolean = false;
                switch (((ListBoxItem)(sender as ListBox).SelectedItem).Tag as string)
                {
                    case "ON":
                        setup_boolean = true;
                        break;
                    case "OFF":
                        setup_boolean = false;
                        break;
                }

                string sender_name = (sender as ListBox).Name;
                switch (sender_name)
                {
                    case "Panel_1_ActivationToggle":
                        Properties.Settings.Default.Panel_1_Active = setup_boolean;
                        break;
                    case "Panel_2_ActivationToggle":
                        Properties.Settings.Default.Panel_2_Active = setup_boolean;
                        break;
                    case "Panel_3_ActivationToggle":
                        Properties.Settings.Default.Panel_3_Active = setup_boolean;
                        break;
                    case "Panel_4_ActivationToggle":
                        Properties.Settings.Default.Panel_4_Active = setup_boolean;
                        break;
                    case "Panel_1_Notify":
                        Properties.Settings.Default.Panel_1_Notify = setup_boolean;
                        break;
                    case "Panel_2_Notify":
                        Properties.Settings.Default.Panel_2_Notify = setup_boolean;
                        break;
                    case "Panel_3_Notify":
                        Properties.Settings.Default.Panel_3_Notify = setup_boolean;
                        break;
                    case "Panel_4_Notify":
                        Properties.Settings.Default.Panel_4_Notify = setup_boolean;
                        break;
                    case "Toggle_ShowRealTimePing":
                        Properties.Settings.Default.RealTimePing = setup_boolean;
                        break;
                    case "Update_Notify":
                        Properties.Settings.Default.UpdateNotify = setup_boolean;
                        break;
                }
                // Save and refresh run even when the sender's name matches none of the cases.
                Properties.Settings.Default.Save();
                this.RefreshSettings();

                // When the activation lists for panels 1, 2 and 3 all sit at index 0 (inactive),
                // panel 1 is forced active. That selection re-enters this handler and saves
                // Panel_1_Active as true. Panel 4's list is not part of the check.
                if (this.Panel_1_ActivationToggle.SelectedIndex == 0 && this.Panel_2_ActivationToggle.SelectedIndex == 0 && this.Panel_3_ActivationToggle.SelectedIndex == 0)
                {
                    this.Panel_1_ActivationToggle.SelectedItem = this.Panel_1_ActivationToggle.Items.GetItemAt(1);
                }

                // Slots are rechecked after each saved toggle, including after the forced panel 1
                // selection.
                mw.Check_Online_Slots();
            }
        }

        /// <summary>
        /// Shared by the ping rate and timeout threshold lists. Tags "500" through "5000" become
        /// integers, any other tag gives 0, and the list's Name picks which setting receives the
        /// value.
        /// </summary>
        private void IntegerToggle_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            //DO NOT ALLOW TO BE DE-SELECTED 
            if ((sender as ListBox).SelectedIndex == -1)
            {
                (sender as ListBox).SelectedValue = e.RemovedItems[0];
                return;
            }

            if (Startup_Completed == true)
            {
                int setup_int = 0;
                switch (((ListBoxItem)(sender as ListBox).SelectedItem).Tag as string)
                {
                    case "500":
                        setup_int = 500;
                        break;
                    case "1000":
                        setup_int = 1000;
                        break;
                    case "2000":
                        setup_int = 2000;
                        break;
                    case "4000":
                        setup_int = 4000;
                        break;
                    case "5000":
                        setup_int = 5000;
                        break;
                }

                string sender_name = (sender as ListBox).Name;
                switch (sender_name)
                {
                    case "Panel_1_PingRate":
                        Properties.Settings.Default.Panel_1_PingRate = setup_int;
                        break;
                    case "Panel_2_PingRate":
                        Properties.Settings.Default.Panel_2_PingRate = setup_int;
                        break;
                    case "Panel_3_PingRate":
                        Properties.Settings.Default.Panel_3_PingRate = setup_int;
                        break;
                    case "Panel_4_PingRate":
                        Properties.Settings.Default.Panel_4_PingRate = setup_int;
                        break;
                    case "Panel_1_Threshold":
                        Properties.Settings.Default.Panel_1_TimeoutThreshold = setup_int;
                        break;
                    case "Panel_2_Threshold":
                        Properties.Settings.Default.Panel_2_TimeoutThreshold = setup_int;
                        break;
                    case "Panel_3_Threshold":
                        Properties.Settings.Default.Panel_3_TimeoutThreshold = setup_int;
                        break;
                    case "Panel_4_Threshold":
                        Properties.Settings.Default.Panel_4_TimeoutThreshold = setup_int;
                        break;
                }
                Properties.Settings.Default.Save();
                this.RefreshSettings();
            }
        }

        /// <summary>
        /// Unlike the other toggle handlers, this one has no Startup_Completed check. The choice is
        /// kept in settings and mirrored as a per-user Run registry value named after the assembly,
        /// holding its path followed by " /Minimized".
        /// </summary>
        private void RunOnStartup_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            //DO NOT ALLOW TO BE DE-SELECTED 
            if (runOnStartup.SelectedIndex == -1)
            {
                runOnStartup.SelectedValue = e.RemovedItems[0];
                return;
            }

            string appName = Assembly.GetExecutingAssembly().GetName().Name;
            string keyValue = Assembly.GetExecutingAssembly().Location + " /Minimized";
            // GetValue returns null when the value is absent, which decides whether to create the
            // entry or replace it.
            string keyCheck = (string)Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\Run", appName, null);

            switch (((ListBoxItem)(sender as ListBox).SelectedItem).Tag as string)
            {
                case "ON":
                    Properties.Settings.Default.runOnStartup = true;

                    if (keyCheck == null)
                    {
                        using (RegistryKey run = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true)) run.SetValue(appName, keyValue);
                    }
                    else
                    {
                        // An existing entry is deleted and rewritten so it holds the current
                        // assembly location.
                        using (RegistryKey run = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true))
                        {
                            run.DeleteValue(appName);
                            run.SetValue(appName, keyValue);
                        }
                    }
                    break;
                case "OFF":
                    Properties.Settings.Default.runOnStartup = false;

                    // The value is deleted only when present, since RegistryKey.DeleteValue(name)
                    // throws when the value does not exist.
                    if (keyCheck != null)
                    {
                        using (RegistryKey run = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true)) run.DeleteValue(appName);

                    }
                    break;
            }
            Properties.Settings.Default.Save();
        }

        private async void Button_ResetDefaultSettings(object sender, RoutedEventArgs e)
        {
            var result = await MaterialDesignThemes.Wpf.DialogHost.Show(new Dialog_Confirm(new TextInputDialogViewModel() { AffirmativeButtonText = "RESET", NegativeButtonText = "CANCEL", Message = "Are you sure you want to do this?" }), "MainDialogHost");

            if ((bool)result)
            {
                // Reset restores every setting to its default, so the address book location is
                // read first and written back; it is the only value kept.
                string AddressBook_Location = Properties.Settings.Default.UserAddressBook;

                Properties.Settings.Default.Reset();
                Properties.Settings.Default.UserAddressBook = AddressBook_Location;
                Properties.Settings.Default.Save();

                // As with blur, isRestarting is saved before the process restarts itself.
                Properties.Settings.Default.isRestarting = true;
                Properties.Settings.Default.Save();

                System.Windows.Forms.Application.Restart();
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Replaces the source of the first merged resource dictionary with the MaterialDesign dark
        /// or light theme, which requires that dictionary to be at index 0. Rebinding color_palette
        /// also changes which accent choices are offered.
        /// </summary>
        private void DarkTheme(Boolean EnableDark)
        {
            if (EnableDark)
            {
                System.Windows.Application.Current.Resources.MergedDictionaries[0].Source = new System.Uri("pack://application:,,,/MaterialDesignThemes.Wpf;component/Themes/MaterialDesignTheme.Dark.xaml");
                this.color_palette.ItemsSource = this.Dark_Accent_Color;
            }
            else
            {
                System.Windows.Application.Current.Resources.MergedDictionaries[0].Source = new System.Uri("pack://application:,,,/MaterialDesignThemes.Wpf;component/Themes/MaterialDesignTheme.Light.xaml");
                this.color_palette.ItemsSource = this.Light_Accent_Color;
            }
        }

        private void Apply_ShadowColor()
        {
            // Copies every listed property of a shadow effect except its color, which is replaced;
            // null entries stay null.
            DropShadowEffect ChangeDropShadowColor(DropShadowEffect effect, System.Windows.Media.Color color)
            {
                if (effect == null)
                    return null;

                return new DropShadowEffect
                {
                    BlurRadius = effect.BlurRadius,
                    Color = color,
                    Direction = effect.Direction,
                    Opacity = effect.Opacity,
                    RenderingBias = effect.RenderingBias,
                    ShadowDepth = effect.ShadowDepth
                };
            }

            // Reaches a non-public static dictionary inside the MaterialDesign library's
            // ShadowInfo type by reflection; if the field is not found, no shadows are changed.
            var shadowInfoType = typeof(ShadowConverter).Assembly.GetType("MaterialDesignThemes.Wpf.Converters.ShadowInfo");
            var shadowsDictionaryFieldInfo = shadowInfoType.GetField("ShadowsDictionary", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetField);
            if (shadowsDictionaryFieldInfo != null)
            {
                var shadowsDictionary = (IDictionary<ShadowDepth, DropShadowEffect>)shadowsDictionaryFieldInfo.GetValue(null);

                // The keys are copied to a list first so the dictionary is not written to while
                // its own key collection is being enumerated.
                foreach (var ShadowsDictionaryKey in shadowsDictionary.Keys.ToList())
                {
                    shadowsDictionary[ShadowsDictionaryKey] = ChangeDropShadowColor(shadowsDictionary[ShadowsDictionaryKey], this.ShadowColor__mid);
                }
            }
        }

        private void RefreshSettings()
        {
            // Every saved panel setting is pushed to the main window through this one call.
            mw.Request_RefreshSettings();
        }

        public void Startup_Announcer(Boolean Done)
        {
            // True lets the text and toggle handlers save changes; false suspends them again.
            if (Done)
            {
                this.Startup_Completed = true;
                return;
            }
            this.Startup_Completed = false;
        }
    }
}
