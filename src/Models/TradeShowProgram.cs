/*
 * Holds program details deserialized from the getProgram reply; its name heads the home screen.
 */
using System;
namespace AttendeTrack.Models
{
    public class TradeShowProgram
    {
        public string tradeShowProgramId;
        public string name;
        public string display_cd;
        public DateTime? dateModified;
        public DateTime? lastUpdate;
        public TradeShowProgram()
        {
        }
    }
}
