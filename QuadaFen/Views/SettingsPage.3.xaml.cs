/*
 * Builds the settings page, binds it to the shared settings view model, and paints the backgrounds
 * of its top layout and section grids from the app's color table. The colors are applied once
 * during construction. They are applied again whenever one of several view model properties
 * changes, and after each ThemeChanged message, either at once or 250 ms later depending on the
 * configured theme area. setColor picks the Android entries or the IOS entries by runtime
 * platform, picks the display mode by the local theme area flag, and converts each 0–255 channel
 * to the 0–1 range. setPage shows or hides the two platform messages based on the app version
 * string.
 */
using QuadaFen.Consts;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.ViewModels;
using System;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static QuadaFen.Models.ColorModel;
using static System.Net.Mime.MediaTypeNames;

namespace QuadaFen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// Wires the page in a fixed order: XAML elements first, then the binding context, the
        /// first coloring, the change handlers, and finally the version-dependent message
        /// visibility.
        /// </summary>
        public SettingsPage()
        {
            // Must run before setColor and setPage, because the named elements they write to
            // (TopLevelLayout, the grids, AndroidMessage, IOSMessage) are only assigned while the
            // XAML is loaded; calling either method earlier would dereference null fields.
            InitializeComponent();
            // Uses the singleton view model, so every SettingsPage instance binds to the same
            // settings state and reacts to the same PropertyChanged events.
            BindingContext = SettingViewModel.I;
            // Paints the initial colors straight away; without this call the grids would keep
            // their XAML backgrounds until the first tracked property change or theme message
            // arrives.
            setColor();

            // Repaints only for the property names listed below; any other name falls through the
            // switch and leaves the colors as they are. The handler runs synchronously on
            // whichever thread raises PropertyChanged, and setColor writes view properties from
            // there.
            SettingViewModel.I.PropertyChanged += (s, ee) =>
            {
                // Matches raw property name strings. If a view model property is renamed and its
                // case here is not updated, the repaint for that property stops without any error.
                switch (ee.PropertyName)
                {
                    // The account fields (UserName, CWSID, Email, Mobile) each trigger a repaint
                    // of every section, not just the grid that shows that field.
                    case "UserName":
                        setColor();
                        break;
                    case "CWSID":
                        setColor();
                        break;
                    case "Email":
                        setColor();
                        break;
                    case "Mobile":
                        setColor();
                        break;
                    // Version label updates also repaint the whole page, but they do not rerun
                    // setPage, so the visibility of the platform messages stays as it was set in
                    // the constructor.
                    case "VersionLabel":
                        setColor();
                        break;
                    case "UpVersionLabel":
                        setColor();
                        break;
                    // A CurrentTheme change repaints at once, independently of the ThemeChanged
                    // message handled below. If both fire for one switch, setColor simply runs
                    // twice, and each run recomputes every color from the current theme state.
                    case "CurrentTheme":
                        setColor();
                        break;
                }
            };

            // Subscribes to the ThemeChanged message sent by ThemeService, with this page as the
            // subscriber, so theme repaints come from the service's broadcast rather than from the
            // view model.
            MessagingCenter.Subscribe<ThemeService>(this, "ThemeChanged", (sender) =>
            {
                // The delay is 0 ms when Config.ChangeThemeAreaifromColor equals Global and 250 ms
                // for any other value. For example, a Global setting repaints within the callback,
                // while any other setting makes setColor read the theme state as it stands a
                // quarter second after the message.
                int delayTime = Config.ChangeThemeAreaifromColor == Config.ChangeThemeAreaColor.Global ? 0 : 250;
                // Discards the returned task so the message callback returns without waiting. An
                // exception thrown inside DelayColorChange is captured on that discarded task
                // instead of reaching the sender.
                _ = DelayColorChange(delayTime);
            });

            // Sets the visibility of the platform messages once per page instance;
            // Config.AppVersion is read only here, so a later version change does not show or hide
            // them again.
            setPage();
        }

        /// <summary>
        /// Defers setColor by delayTime milliseconds. The default of 250 equals the non-Global
        /// delay, and the caller shown always passes its value explicitly.
        /// </summary>
        private async Task DelayColorChange(int delayTime = 250)
        {
            // Task.Delay(0) returns an already completed task, so with a Global theme area
            // setColor runs synchronously inside the message callback. With 250 ms, the rest of
            // the method resumes on the captured synchronization context, if one exists.
            await Task.Delay(delayTime);

            // Reads the theme state at the moment it runs, not when the message arrived, so any
            // change made during the delay is what gets painted.
            setColor();
        }

        /// <summary>
        /// Decides, from Config.AppVersion alone, whether AndroidMessage and IOSMessage are shown;
        /// both messages always receive the same visibility, whatever the runtime platform.
        /// </summary>
        void setPage()
        {
            // Contains is an ordinal, case-sensitive match anywhere in the string. For example,
            // "2.1.0-beta" hides the messages, but "2.1.0-Beta" and "2.1.0-b" show them.
            // AppVersion must not be null, or this call throws NullReferenceException.
            if (Config.AppVersion.Contains("beta"))
            {
                // Beta builds hide both messages, on Android and iOS alike.
                AndroidMessage.IsVisible = false;
                IOSMessage.IsVisible = false;
            }
            else
            {
                // Any version string without the lowercase "beta" shows both messages; setPage
                // does not choose between them by platform, so that choice rests with other code.
                AndroidMessage.IsVisible = true;
                IOSMessage.IsVisible = true;
            }
        }

        /// <summary>
        /// Sets the background of TopLevelLayout and nine section grids. Each color is found by
        /// name in AppShell.I.PageColorModel, taken from ColorDisplayCode at the display mode cast
        /// to int, and built from the pick's Red, Green and Blue channels divided by 255.0f.
        /// Precondition: the list must hold the names used here, and each ColorDisplayCode must
        /// have an element at the mode's index. Otherwise FirstOrDefault yields null, or the index
        /// is out of range, and the call throws partway, leaving the elements before it already
        /// repainted.
        /// </summary>
        private void setColor()
        {
            // Android reads the entries whose names start with Android. Every other runtime
            // platform, not only iOS, falls to the else branch and reads the IOS entries.
            if (Device.RuntimePlatform == Device.Android)
            {
                // When the local theme area flag is true, the index comes from LocalDisplayMode;
                // when it is false, CurrentDisplayMode is used. The two modes can differ, and this
                // page follows whichever one the flag selects.
                if (ThemeService.I.ChangeThemeArealocal == true)
                {
                    // The title entry is looked up three times, once per channel, and each lookup
                    // scans the list from the start. The 255.0f divisor keeps the quotient in
                    // floating point even for integer channels, which selects the double overload
                    // of Color.FromRgb that expects values from 0 to 1. For example, a pick of
                    // (255, 128, 0) gives 1.0, about 0.502 and 0.0.
                    TopLevelLayout.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidTitleBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidTitleBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidTitleBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    // PersonalInfoGrid and the other content sections take the page background
                    // entry, while TopLevelLayout and OtherInfoGrid share the title entry, so
                    // OtherInfoGrid is painted like the top layout rather than like its
                    // neighbouring sections.
                    PersonalInfoGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    // Same page background entry, same local mode and same channel conversion as
                    // PersonalInfoGrid; each grid repeats the full lookup rather than reusing a
                    // computed Color.
                    PhoneGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    // EmailGrid gets the Android page background at the LocalDisplayMode index,
                    // like the other content sections.
                    EmailGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    // DarkModeGrid is painted from the same lookup as the other content sections;
                    // its color depends only on the display mode index, not on any value shown in
                    // the grid.
                    DarkModeGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    // OtherInfoGrid takes the Android title entry, so it always matches
                    // TopLevelLayout in this branch.
                    OtherInfoGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidTitleBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidTitleBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidTitleBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Blue / 255.0f
                    ); 
                    // LegalNoticeGrid uses the page background entry at the local mode.
                    LegalNoticeGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    // ContactUsGrid uses the page background entry at the local mode.
                    ContactUsGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    // VersionGrid uses the page background entry at the local mode, and its color
                    // does not depend on the version text bound to it.
                    VersionGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    // FeedbackGrid is the last element set in this branch; if an earlier lookup
                    // throws, it keeps its previous color.
                    FeedbackGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                }
                else if (ThemeService.I.ChangeThemeArealocal == false)
                {
                    // With the local area flag false, the same title and page entries are read at
                    // CurrentDisplayMode instead. For example, if CurrentDisplayMode casts to 1,
                    // every lookup in this branch reads ColorDisplayCode[1].
                    TopLevelLayout.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidTitleBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidTitleBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidTitleBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    // PersonalInfoGrid takes the Android page background at the current mode.
                    PersonalInfoGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    // PhoneGrid takes the Android page background at the current mode.
                    PhoneGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    // EmailGrid takes the Android page background at the current mode.
                    EmailGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    // DarkModeGrid takes the Android page background at the current mode.
                    DarkModeGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    // OtherInfoGrid again takes the title entry, matching TopLevelLayout at the
                    // current mode.
                    OtherInfoGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidTitleBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidTitleBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidTitleBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    // LegalNoticeGrid takes the Android page background at the current mode.
                    LegalNoticeGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    // ContactUsGrid takes the Android page background at the current mode.
                    ContactUsGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    // VersionGrid takes the Android page background at the current mode.
                    VersionGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    // FeedbackGrid takes the Android page background at the current mode and is
                    // the last element set for Android.
                    FeedbackGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("AndroidPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                }
            }
            else
            {
                // Mirrors the Android branch element for element, with IOSTitleBackgroundColor and
                // IOSPageBackgroundColor in place of the Android names. Any change to which
                // element takes which entry has to be made in all four branches to keep the
                // platforms and modes consistent.
                if (ThemeService.I.ChangeThemeArealocal == true)
                {
                    // TopLevelLayout takes the IOS title entry at the local mode.
                    TopLevelLayout.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSTitleBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSTitleBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSTitleBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    // PersonalInfoGrid takes the IOS page background at the local mode, as the
                    // following content sections do.
                    PersonalInfoGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    PhoneGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    // EmailGrid takes the IOS page background at the local mode.
                    EmailGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    DarkModeGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    // OtherInfoGrid takes the IOS title entry, matching TopLevelLayout.
                    OtherInfoGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSTitleBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSTitleBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSTitleBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Blue / 255.0f
                    ); ;
                    // LegalNoticeGrid takes the IOS page background at the local mode.
                    LegalNoticeGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    ContactUsGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    // VersionGrid takes the IOS page background at the local mode.
                    VersionGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    // FeedbackGrid takes the IOS page background at the local mode and is the last
                    // element set in this branch.
                    FeedbackGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.LocalDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                }
                else if (ThemeService.I.ChangeThemeArealocal == false)
                {
                    // With the local area flag false, the IOS entries are read at
                    // CurrentDisplayMode.
                    TopLevelLayout.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSTitleBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSTitleBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSTitleBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    // PersonalInfoGrid takes the IOS page background at the current mode.
                    PersonalInfoGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    PhoneGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    // EmailGrid takes the IOS page background at the current mode.
                    EmailGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    DarkModeGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    // OtherInfoGrid takes the IOS title entry at the current mode, matching
                    // TopLevelLayout.
                    OtherInfoGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSTitleBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSTitleBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSTitleBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    LegalNoticeGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    // ContactUsGrid takes the IOS page background at the current mode.
                    ContactUsGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    VersionGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                    // FeedbackGrid takes the IOS page background at the current mode and is the
                    // final element set for non-Android platforms.
                    FeedbackGrid.BackgroundColor = Color.FromRgb
                    (
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Red / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Green / 255.0f,
                        AppShell.I.PageColorModel.FirstOrDefault((x) => x.ColorName == ("IOSPageBackgroundColor")).ColorDisplayCode[(int)ThemeService.I.CurrentDisplayMode].BackgroundColorPick.Blue / 255.0f
                    );
                }
            }
        }

        /// <summary>
        /// Click handler with an empty body, so clicking the avatar changes nothing on this page.
        /// </summary>
        private void Avatar_Clicked(object sender, EventArgs e)
        {

        }
    }
}
