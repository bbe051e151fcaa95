using System;
using SQLite;

namespace AttendeTrack.Models
{
    /// <summary>
    /// One answer option attached to one scan, found by app key, barcode and option code.
    /// </summary>
    public class ScanQualifier
    {
        [PrimaryKey]
        public string id
        {
            // Built by joining three fields, so the stored row follows whatever those fields hold
            // when it is written; the empty setter only lets sqlite-net map it as the key.
            get { return appKey + scanCode + qualifierCode ; }
            set { }
        }


        [MaxLength(8)]
        public string appKey { get; set; }
        [MaxLength(25)]
        public string scanCode { get; set; }
        /// <summary>
        /// Part of id, so the same option can be attached to many scans.
        /// </summary>
        [MaxLength(25)]
        public string qualifierCode { get; set; }
        public DateTime added { get; set; }

        public ScanQualifier()
        {
            added = DateTime.Now;
        }

        public ScanQualifier(string appKey, string scanCode, string qualifierCode) : this()
        {
            this.appKey = appKey;
            this.scanCode = scanCode;
            this.qualifierCode = qualifierCode;
        }

        public ScanQualifier(string appKey, string scanCode, string qualifierCode, DateTime added) : this(appKey, scanCode, qualifierCode)
        {
            this.added = added;
        }

    }
}
