/*
 * Holds a new email address, enables the commit command only when the address matches a pattern
 * and differs from the current one, and submits it through ApiHelper.ChangeUserEmail. Any property
 * change re-evaluates the command, and isSubmitted limits the instance to one submission.
 */
using QuadaFen.Api;
using QuadaFen.Resources;
using QuadaFen.Util;
using QuadaFen.Views;
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace QuadaFen.ViewModels
{
    public class EmailViewModel : BaseViewModel
    {
        private readonly Regex emailRegex = new Regex(@"^\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$");

        public string Email
        {
            get => email;
            set
            {
                SetProperty(ref email, value);
            }
        }
        private string email = "";

        public string OriginalEmail
        {
            get => originalEmail;
            set
            {
                SetProperty(ref originalEmail, value);
            }
        }
        private string originalEmail;

        private bool isSubmitted;

        public Command CommitCommand { get; }

        public EmailViewModel(string email)
        {
            Logger.o.Info("EmailViewModel()");

            isSubmitted = false;
            // A null address becomes empty, so the Equals calls in ValidateCommit have an object
            // to call.
            OriginalEmail = email == null ? string.Empty : email;
            CommitCommand = new Command(CommitCommandFunction, ValidateCommit);
            // Every property change, including typing into Email, re-runs ValidateCommit to enable
            // or disable the commit button.
            PropertyChanged += (_, __) => CommitCommand.ChangeCanExecute();
        }

        public void OnAppearing()
        {
            IsBusy = true;
        }

        public bool ValidateCommit()
        {
            if (OriginalEmail.Equals(Email) && !string.IsNullOrEmpty(OriginalEmail))
            {
                PopupToast.Display(AppResources.EmailSendSameEmailFail, null);
            }

            return emailRegex.IsMatch(Email) && !OriginalEmail.Equals(Email);
        }

        private async void CommitCommandFunction()
        {
            Logger.o.Info("EmailViewModel.CommitCommandFunction");

            if (!isSubmitted)
            {
                // The flag is set before the await and never cleared, so even a failed request
                // cannot be resubmitted from this instance.
                isSubmitted = true;

                if (await ApiHelper.ChangeUserEmail(Email, "en"))
                {
                    await PopupAlert.Display(AppResources.Submittedsuccessfully, AppResources.CheckNewEmail, AppResources.Close, true);
                    // Clearing Email raises a property change, and because "" fails the pattern,
                    // the commit command becomes disabled.
                    Email = "";
                }
                else
                {
                    await PopupAlert.Display(AppResources.Warning, AppResources.EmailSendFail, AppResources.Return, true);

                }
            }
        }
    }
}
