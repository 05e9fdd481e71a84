/*
 * Seven independent status flags; nothing here ensures that only one is set at a time.
 */
namespace QuadaFen.Models
{
    public class StatusFlag
    {
        public bool DispatchingFlag {get;set;}
        public bool DepartureFlag {get;set;}
        public bool ArrivedFlag {get;set;}
        public bool ToBeFinishedFlag {get;set;}
        public bool FinishedFlag {get;set;}
        public bool CompletedFlag {get;set;}
        public bool RejectedFlag {get;set;}
    }
}
