/*
 * Collects a notice type, title, publish date and expire date from a form. On search, it passes
 * them as a NoticesItem to the data store resolved through DependencyService, then navigates back
 * one level. The search command is enabled only while both type and title contain non-whitespace
 * text.
 */
using QuadaFen.Models;
using QuadaFen.Services;
using QuadaFen.Util;
using System;
using Xamarin.Forms;

namespace QuadaFen.ViewModels
{
    public class SearchNotificationViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved through DependencyService on every access rather than held in a field.
        /// </summary>
        public IDataStore<NoticesItem> DataStore => DependencyService.Get<IDataStore<NoticesItem>>();
        private string notificationType;
        private string notificationTitle;
        private DateTime publishDate;
        private DateTime expireDate;

        public SearchNotificationViewModel()
        {
            SearchCommand = new Command(OnSearch, ValidateSave);
            // Any property change re-evaluates CanExecute, so the command's enabled state follows
            // ValidateSave as the fields are edited.
            this.PropertyChanged +=
                (_, __) => SearchCommand.ChangeCanExecute();
        }

        private bool ValidateSave()
        {
            return !string.IsNullOrWhiteSpace(notificationType)
                && !string.IsNullOrWhiteSpace(notificationTitle);
        }

        public string NotificationType
        {
            get => notificationType;
            set => SetProperty(ref notificationType, value);
        }

        public string NotificationTitle
        {
            get => notificationTitle;
            set => SetProperty(ref notificationTitle, value);
        }

        public DateTime PublishDate
        {
            get => publishDate;
            set => SetProperty(ref publishDate, value);
        }

        public DateTime ExpireDate
        {
            get => expireDate;
            set => SetProperty(ref expireDate, value);
        }

        public Command SearchCommand { get; }

        async void OnSearch()
        {
            Logger.o.Info("SearchNotificationViewModel.OnSearch");

            NoticesItem newItem = new NoticesItem()
            {
                NotificationTitle = NotificationTitle,
                NotificationType = NotificationType,
                PublishDate = PublishDate,
                ExpireDate = ExpireDate
            };
            // The page pops only after the store call has completed, and the call's result is not
            // used.
            await DataStore.SearchItemsAsync(newItem);
            // This will pop the current page off the navigation stack
            await Shell.Current.GoToAsync("..");
        }
    }
}
