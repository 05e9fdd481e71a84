/*
 * Loads one notification by the id passed in through Shell navigation and exposes its type label,
 * title, content, dates and a separator for display. Setting ItemId starts the load, which fills
 * the bound properties once the data store answers.
 */
using System;
using QuadaFen.Models;
using QuadaFen.Resources;
using QuadaFen.Services;
using QuadaFen.Util;
using Xamarin.Forms;

namespace QuadaFen.ViewModels
{
    [QueryProperty("ItemId", "ItemId")]
    public class NoticeDetailViewModel : BaseViewModel
    {
        private string itemId;
        private string notificationType;

        private string notificationTitle;

        private string content;
        
        private DateTime? publishDate;
        private DateTime? expireDate;
        private string separator;

        public string Id { get; set; }

        public string Content { get => content; set => SetProperty(ref content, value); }
        public string NotificationType { get => notificationType; set => SetProperty(ref notificationType, value); }

        public string NotificationTitle { get => notificationTitle; set => SetProperty(ref notificationTitle, value); }

        public DateTime? PublishDate { get => publishDate; set => SetProperty(ref publishDate, value); }
        public DateTime? ExpireDate { get => expireDate; set => SetProperty(ref expireDate, value); }

        public string ItemId
        {
            get => itemId;
            set
            {
                // Stored without change notification; the load starts and is not awaited, so the
                // setter returns before any property is filled.
                itemId = value;
                LoadItemId(value);
            }
        }
        public string Separator { get => separator; set => SetProperty(ref separator, value); }
        public async void LoadItemId(string itemId)
        {
            Logger.o.Info("NoticeDetailViewModel.LoadItemId");
            // Any exception, including one from reading a null result, ends the load silently and
            // leaves earlier values in place.
            try
            {
                var item = await Utility.GetNotificationDataStore().GetInfoById(itemId);
                // Only type codes "03" and "01" map to localized labels; any other code leaves
                // NotificationType at its previous value, which is null at first.
                if (item.NotificationType == "03")
                {
                    this.NotificationType = AppResources.ProductSupport;
                }
                if (item.NotificationType == "01")
                {
                    this.NotificationType = AppResources.SystemNotice;
                }
                this.NotificationTitle = item.NotificationTitle;
                this.Content = item.Content;
                this.PublishDate = item.PublishDate;
                this.ExpireDate = item.ExpireDate;
                // Set after every other field, so it is non-null only once a load has succeeded.
                this.Separator = "-";
            }
            catch (Exception)
            {
            }
        }
    }
}
