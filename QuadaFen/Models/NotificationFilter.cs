/*
 * Notice search criteria: free text, a filter category and three nested groups. Each group has its
 * own Category string. The publish and expiry groups add optional from/to dates, and nothing
 * checks that from precedes to.
 */
using System;

namespace QuadaFen.Models
{
    public class NotificationFilter
    {
        public string SearchCriteria {get;set;}

        public string FilterCategory {get;set;}

        public NotificationType NotificationType{get;set;}

        public PublishDate PublishDate{get;set;}

        public ExpireDate ExpireDate{get;set;}
    }

    public class NotificationType
    {
        public string Category{get;set;}
    }

    public class PublishDate
    {
        public string Category {get;set;}
        public DateTime? PublishDateFrom{ get; set; }

        public DateTime? PublishDateTo{get;set;}
    }

    public class ExpireDate
    {
        public string Category {get;set;}
        public DateTime? ExpireDateFrom {get;set;}

        public DateTime? ExpireDateTo {get;set;}
    }
}
