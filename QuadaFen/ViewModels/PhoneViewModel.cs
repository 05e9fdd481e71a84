/*
 * Drives a change-of-phone-number form: a verification code is requested for the entered number, a
 * countdown then blocks new requests, and the code and number are submitted together. Both
 * commands' CanExecute is re-evaluated on every property change of this view model, so typing,
 * countdown ticks and label changes all update the buttons. The label text in Remain also serves
 * as the state that re-enables code requests.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using QuadaFen.Api;
using QuadaFen.Resources;
using QuadaFen.Services;
using QuadaFen.Util;
using QuadaFen.Views;
using Xamarin.Forms;

namespace QuadaFen.ViewModels
{
    public class PhoneViewModel : BaseViewModel
    {
        /// <summary>
        /// Eleven digits, starting with 1 and with a second digit from 3 to 9; e.g. "13800138000"
        /// matches and "12345678901" does not.
        /// </summary>
        private readonly Regex phoneRegex = new Regex(@"^1[3456789]\d{9}$");
        /// <summary>
        /// Not anchored, so any text containing six consecutive digits passes, e.g. "1234567".
        /// </summary>
        private readonly Regex codeRegex = new Regex(@"[0-9]{6,6}");

        private string phone = "";
        private string code = "";
        private bool isCodeBtnEnable = true;
        private string remain = AppResources.GetVerificationCode;

        private bool isSubmitted;
        
        private bool isEnabled = true;

        private CountDown countDown;

        public string Phone { get => phone; set => SetProperty(ref phone, value); }
        public string Code { get => code; set => SetProperty(ref code, value); }

        public bool IsCodeBtnEnable { get => isCodeBtnEnable; set => SetProperty(ref isCodeBtnEnable, value); }
        public string Remain { get => remain; set => SetProperty(ref remain, value); }
        public bool IsEnabled { get => isEnabled; set => SetProperty(ref isEnabled, value); }
        public void Count()
        {
            // A new CountDown is made for each successful request, and UnloadAsync detaches
            // handlers only from the latest one.
            countDown = new CountDown();
            LoadAsync();
        }

        public Command CodeCommand { get; }

        public Command CommitCommand { get; }

        /// <summary>
        /// Also requires Remain to show the request label, which it does not while a countdown is
        /// running.
        /// </summary>
        public bool ValidatePhone() => phoneRegex.IsMatch(Phone) && Remain.Equals(AppResources.GetVerificationCode);
        public bool ValidateCommit() => phoneRegex.IsMatch(Phone) && codeRegex.IsMatch(Code);

        public PhoneViewModel()
        {
            Logger.o.Info("PhoneViewModel()");

            isSubmitted = false;
            CodeCommand = new Command(CodeCommandFunction, ValidatePhone);
            PropertyChanged +=
                (_, __) => CodeCommand.ChangeCanExecute();
            CommitCommand = new Command(CommitCommandFunction, ValidateCommit);
            PropertyChanged +=
                (_, __) => CommitCommand.ChangeCanExecute();


        }

        
        private async void CodeCommandFunction()
        {
            Logger.o.Info("PhoneViewModel.CodeCommandFunction");
            // Disabled before the request so the button cannot be pressed again while it runs;
            // after success it stays off until the countdown completes.
            IsCodeBtnEnable = false;
            var IsSuccess = await ApiHelper.GetVerifyCode(this.Phone);
            if (IsSuccess)
            {
                await PopupAlert.Display("", AppResources.SendCode, AppResources.Return);
                Count();
            }
            else
            {
                IsCodeBtnEnable = true;
                await PopupAlert.Display(AppResources.Warning, AppResources.CodeSendFailed, AppResources.Return);
            }
        }

        private async void CommitCommandFunction()
        {
            Logger.o.Info("PhoneViewModel.CommitCommandFunction");
            // isSubmitted drops further commits while one is waiting for the server, and it is
            // reset on both outcomes.
            if (!isSubmitted)
            {
                isSubmitted = true;
                var IsSuccess = await ApiHelper.ChangeUserMobile(this.Code, this.Phone);
                if (IsSuccess)
                {
                    await PopupAlert.Display(AppResources.ChangedOk, AppResources.ChangedPhoneSuccess, AppResources.Close);
                    this.Phone = string.Empty;
                    this.Code = string.Empty;
                    await AuthService.UpdatePermissionsAsync();
                    isSubmitted = false;
                    // Restores the request label and both enable flags, as if a countdown had
                    // finished.
                    this.OnCountdownCompleted();
                }
                else
                {
                    // On failure only the code is cleared, so the same number can be resent with a
                    // new code.
                    this.Code = string.Empty;
                    isSubmitted = false;
                }
               
            }

        }
        public override Task LoadAsync()
        {
            Logger.o.Info("PhoneViewModel.LoadAsync");
            this.countDown.Start();
            this.countDown.Ticked += OnCountdownTicked;
            this.countDown.Completed += OnCountdownCompleted;
            return base.LoadAsync();
        }
        public override Task UnloadAsync()
        {
            if (this.countDown != null)
            {
                this.countDown.Ticked -= OnCountdownTicked;
                this.countDown.Completed -= OnCountdownCompleted;
            }

            return base.UnloadAsync();
        }
        private void OnCountdownTicked()
        {
            // Shows the remaining seconds, e.g. 42 becomes "42s".
            Remain = string.Format(this.countDown.remainTime.ToString() + "s", Array.Empty<object>());
            IsEnabled = false;
        }
        private void OnCountdownCompleted()
        {
            Remain = AppResources.GetVerificationCode;
            // Detaches the countdown handlers; the null check in UnloadAsync covers the commit
            // path, where no countdown may exist yet.
            this.UnloadAsync();
            IsEnabled = true;
            IsCodeBtnEnable = true;
        }
        public void OnAppearing()
        {
            IsBusy = true;
        }
    }
}
