/*
 * Shows a progress popup in one of two modes and lets a caller await its closing. DisplayAsync
 * first waits for any PIN popup to close, then pushes a new instance and awaits the task that
 * OnDisappearing completes with popupResult. Both buttons set that result to true before removing
 * the page. Close instead removes whichever popup is first on the stack.
 */
using Rg.Plugins.Popup.Extensions;
using QuadaFen.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuadaFen.Views
{
    /// <summary>
    /// 진도률 업로드 팝업
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupProgress : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Stays false unless a button sets it, so a popup removed any other way, such as by Close,
        /// reports false to its caller.
        /// </summary>
        private bool popupResult;
        TaskCompletionSource<bool> _taskCompletionSource = new TaskCompletionSource<bool>();

        Task<bool> PopupClosedTask => _taskCompletionSource.Task;

        private PopupProgress(string title, string progressStartContent, string progressEndContent, bool isStart)
        {
            InitializeComponent();

            ProgressTitle.Text = title;
            ProgressStartContent.Text = progressStartContent;
            ProgressEndContent.Text = progressEndContent;
            
            // Start mode shows the start text with the hide button; completion mode shows the end
            // text with the confirm button.
            if (isStart)
            {
                // 시작
                ProgressStartContent.IsVisible = true;
                ConfirmButton.IsVisible = false;
                ProgressEndContent.IsVisible = false;
                HideButton.IsVisible = true;
            }
            else
            {
                // 진행완료
                ProgressStartContent.IsVisible = false;
                ConfirmButton.IsVisible = true;
                ProgressEndContent.IsVisible = true;
                HideButton.IsVisible = false;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Completes the task awaited in DisplayAsync, so a button must set popupResult before
            // removing the page for that value to be reported.
            _taskCompletionSource.SetResult(popupResult);
        }

        public static async Task<bool> DisplayAsync(string title, string progressStartContent,
            string progressEndContent, bool isStart)
        {
            // 팝업 하나씩 수행되도록하기위함. 암호 팝업이 종료될때까지 대기.
            await PopupHolder.Instance.WaitForPINClosed();
            
            var popup = new PopupProgress(title, progressStartContent, progressEndContent, isStart);
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
            // Resolves only when the page disappears, not when the push finishes.
            return await popup.PopupClosedTask;
        }

        /// <summary>
        /// 확 인
        /// </summary>
        private async void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            popupResult = true;

            // Removal is attempted only while at least one popup is on the stack.
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count() > 0)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
            }
        }

        /// <summary>
        /// 숨 기 기
        /// </summary>
        private async void HideButton_Clicked(object sender, EventArgs e)
        {
            popupResult = true;

            Util.Logger.o.Info("HideButton_Clicked");
            // Hides the frame at once, before the asynchronous removal finishes.
            PopupFrame.IsVisible = false;
            
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count() > 0)
            {
                Util.Logger.o.Info(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count());
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
                Util.Logger.o.Info("HideButton_Clicked RemovePageAsync");
            }
        }

        public static async Task Close()
        {
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count() > 0)
            {
                // Takes the first stack entry, which need not be a PopupProgress.
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.First());
            }
        }
    }
}
