/*
 * Carries event details deserialized from the server, with its program attached afterwards; the
 * home screen reads its name, schedule and session flag.
 */
using System;
namespace AttendeTrack.Models
{
    public class TradeShowEvent
    {
        public string tradeshowEventId;
        public string tradeshowEventTypeId;
        public string name;
        public string display_cd;
        public string sessionOrLeadRetrieval;
        public string tradeshowProgramId;
        public TradeShowProgram tradeShowProgram;
        public string userId;
        public DateTime? tradeshowEventDate;
        public TimeSpan? tradshowEventTime;
   
        public TradeShowEvent()
        {
            
        }

        internal string getEventDateAndTime()
        {
            // Adding a nullable date and a nullable time gives null if either is missing, and
            // ToString of that null gives an empty string.
            return(tradeshowEventDate + tradshowEventTime).ToString();
        }

        public Boolean isSession()
        {
            return sessionOrLeadRetrieval.Equals("TSET_SESSION");
        }

    }
}
