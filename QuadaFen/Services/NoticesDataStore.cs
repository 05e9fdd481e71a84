/*
 * Fetches notice-board data through ApiHelper and turns it into NoticesItem objects, either one
 * notice by id or a filtered, paged list. The list method returns a PageNoticeList with the page's
 * items and the amount reported by the server. It returns an empty result with a null list when
 * offline or when the response carries no data.
 */
using QuadaFen.Api;
using QuadaFen.Api.Dto;
using QuadaFen.Models;
using QuadaFen.Util;
using QuadaFen.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace QuadaFen.Services
{
    public class NoticesDataStore
    {

        /// <summary>
        /// Result of one page query. NoticeList may be null, and amount is copied from the response
        /// rather than counted from NoticeList.
        /// </summary>
        public class PageNoticeList {
            public IEnumerable<NoticesItem> NoticeList;
            public int amount;
        }


        public async Task<NoticesItem> GetInfoById(string id)
        {
            Logger.o.Info("NotificationDataStore.GetInfoById");
            // id must be decimal integer text, since int.Parse throws FormatException otherwise. A
            // null response yields null.
            NoticeBoard noticeBoard= await ApiHelper.GetNoticesBoardInfo(int.Parse(id));
            if (noticeBoard == null)
            {
                return null;
            }
            NoticesItem item = new NoticesItem()
            {
                NotificationType = noticeBoard.NoticeType,
                NotificationTitle = noticeBoard.Subject,
                PublishDate = noticeBoard.CreateDate,
                ExpireDate = noticeBoard.ValidTo,
                Content = noticeBoard.Content,
            };

            return await Task.FromResult(item);
        }

        public async Task<PageNoticeList> GetItemsByConditionsAsync(string noticesTitle, string noticestype, DateTime? createDateFrom, DateTime? createDateTo, DateTime? validFrom, DateTime? validTo, int skipCount, int requestedAmount)
        {
            Logger.o.Info("NotificationDataStore.GetItemsByConditionsAsync");

            if (Utility.GetIsOfflineFlag())
            {
                return new PageNoticeList() {
                    NoticeList = null,
                    amount = 0,
                };
            }
            List<string> noticeType = new List<string>();

            // A null, empty or "All" type requests both "03" and "01". Any other value is sent as
            // the only type.
            if (string.IsNullOrEmpty(noticestype) || noticestype == "All")
            {
                noticeType.Add("03");
                noticeType.Add("01");
            }
            else
            {
                noticeType.Add(noticestype);
            }
            List<NoticesItem> noticesItems = new List<NoticesItem>();

            // skipCount and requestedAmount become Offset and Limit, so callers page by skipping
            // the items already loaded.
            NoticesBoardListDto noticesBoardListDto =
                await ApiHelper.GetNoticesBoardList(new NoticesBoardListRequest()
                {
                    NoticeType = noticeType,
                    Subject = noticesTitle,
                    CreateDateFrom = createDateFrom,
                    CreateDateTo = createDateTo,
                    ValidFrom = validFrom,
                    ValidTo = validTo,
                    Offset = skipCount,
                    Limit = requestedAmount
                });

            // Returns the same empty shape as the offline case, so callers must check NoticeList
            // for null in both.
            if (noticesBoardListDto is null
                || noticesBoardListDto.Data is null)
            {
                return new PageNoticeList()
                {
                    amount = 0,
                    NoticeList = null,
                };
            }
            foreach (NoticesBoardListResultDto noticesBoardListResultDto in noticesBoardListDto.Data)
            {
                NoticesItem noticesItem = new NoticesItem()
                {
                    Id = noticesBoardListResultDto.ID.ToString(),
                    NotificationType = noticesBoardListResultDto.NoticeType,
                    NotificationTitle = noticesBoardListResultDto.Subject,
                    PublishDate = DateTime.Parse(noticesBoardListResultDto.CreateDate),
                    ExpireDate = DateTime.Parse(noticesBoardListResultDto.ValidTo),
                    Content = noticesBoardListResultDto.Summary
                };
                // Only the date parts are compared. A notice valid to today is still current,
                // while one valid to yesterday is marked expired with both IsRead and IsNotRead
                // false, so neither read state shows. In every other case IsNotRead is the
                // negation of the server's IsRead.
                if (DateTime.TryParse(noticesBoardListResultDto.ValidTo, out DateTime dt))
                {
                    if (dt.Date < DateTime.Now.Date)
                    {
                        noticesItem.IsRead = false;
                        noticesItem.IsNotRead = false;
                        noticesItem.IsExpired = true;
                    }
                    else
                    {
                        noticesItem.IsRead = noticesBoardListResultDto.IsRead.Value;
                        noticesItem.IsNotRead = !noticesItem.IsRead;
                        noticesItem.IsExpired = false;
                    }
                }
                else
                {
                    noticesItem.IsRead = noticesBoardListResultDto.IsRead.Value;
                    noticesItem.IsNotRead = !noticesItem.IsRead;
                    noticesItem.IsExpired = false;
                }

                noticesItems.Add(noticesItem);
                
            }
            return new PageNoticeList() {
                NoticeList = noticesItems,
                amount = noticesBoardListDto.Amount,
            };


        }
    }
}
