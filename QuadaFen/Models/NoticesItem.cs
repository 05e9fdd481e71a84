/*
 * One notice: type, title, content, optional publish and expiry dates, and read and expired flags.
 * IsRead and IsNotRead are stored separately, and nothing here keeps them opposite.
 */
using System;
using QuadaFen.Models;

namespace QuadaFen.Models
{
    public class NoticesItem : Item
    {          
        public string NotificationType { get; set; }
        public string NotificationTitle { get; set; }
        public string Content { get; set; }
        public DateTime? PublishDate { get; set; }
        public DateTime? ExpireDate { get; set; }

        public bool IsRead { get; set; }
        public bool IsNotRead { get; set; }
        public bool IsExpired { get; set; }
    }
}
