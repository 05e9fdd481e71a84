/*
 * Makes an underlined text span that reacts to taps by opening the link stored in its Url
 * property. Taps go through a command into HyperLinkHandlerAsync, which first ignores repeats that
 * arrive inside a configured interval. It then pushes an in-app page for the two keys
 * PrivacyNotice and TermsOfUse. Any other value is handed to the system launcher. The last tap
 * time is kept per span instance.
 */
using QuadaFen.Resources;
using QuadaFen.Views;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuadaFen.Controls
{
    public class HyperlinkSpan : Span
    {
        /// <summary>
        /// Null until the first accepted tap; after that it holds the local time of the most recent
        /// accepted tap.
        /// </summary>
        private DateTime? lastTapTime;

        public static readonly BindableProperty UrlProperty = BindableProperty.Create(propertyName: nameof(Url),
                                                                                      returnType: typeof(string),
                                                                                      declaringType: typeof(HyperlinkSpan),
                                                                                      defaultValue: null,
                                                                                      defaultBindingMode: BindingMode.TwoWay);

        public string Url
        {
            get => (string)GetValue(UrlProperty);
            set => SetValue(UrlProperty, value);
        }
        public HyperlinkSpan()
        {
            TextDecorations = TextDecorations.Underline;
            // The command reads Url when the tap happens, not when the span is built, so later
            // changes to Url take effect.
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () => { await HyperLinkHandlerAsync(Url); })
            });
        }

        private async Task HyperLinkHandlerAsync(string url)
        {
            if (lastTapTime.HasValue)
            {
                // A tap is dropped while lastTapTime plus Consts.Config.ClickIntervalMs is still
                // later than now.
                if (lastTapTime.Value.AddMilliseconds(Consts.Config.ClickIntervalMs) > DateTime.Now)
                {
                    return;
                }
            }
            // Stored before navigation starts, so the next tap is held off even if the page push
            // or launch below fails.
            lastTapTime = DateTime.Now;

            // The match is exact and case-sensitive; for example, "privacynotice" falls through to
            // the launcher.
            switch (url)
            {
                case "PrivacyNotice":
                    await Shell.Current.Navigation.PushAsync(new LegalNoticePage(AppResources.PrivacyNoticeContent, AppResources.PrivacyNotice));
                    break;
                case "TermsOfUse":
                    await Shell.Current.Navigation.PushAsync(new TermsOfUsePage(AppResources.TermsOfUseContent, AppResources.TermsOfUse));
                    break;
                default:
                    // Every value other than the two page keys goes to Xamarin.Essentials
                    // Launcher.OpenAsync, so Url must be something the launcher accepts.
                    await Launcher.OpenAsync(Url);
                    break;
            }
        }
    }
}
