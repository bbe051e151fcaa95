/*
 * Holds one stored badge scan as a sqlite-net row whose key is rebuilt from appKey and barcode
 * whenever either is set. Its attached options sit in a list that sqlite-net does not store, so
 * ScanService loads and saves them in their own table.
 */
using System;
using SQLite;
using System.Collections.Generic;

namespace AttendeTrack.Models
{
    public class Scan
    {

        private string _appKey;
        private string _barcode;

        [PrimaryKey]
        public string id { get; set; }

        [MaxLength(8)]
        public string appKey
        {
            get { return _appKey; }
            set
            {
                _appKey = value;
                // Setting appKey "AB12" and barcode "9001" gives id "AB129001", the same key
                // ScanService.GetScanAsync builds for its lookup.
                id = value + _barcode;
            }
        }
        [MaxLength(25)]
        public string barcode 
        { 
            get { return _barcode; }
            set
            {
                _barcode = value;
                id = _appKey + value;
            }
        }
        
        public DateTime scanned { get; set; }
        [Ignore]
        public List<ScanQualifier> scanQualifiers { get; set; }
        [MaxLength(255)]
        public string notes { get; set; }

        public Scan()
        {
            appKey = "";
            barcode = "";
            scanned = DateTime.Now;
            scanQualifiers = new List<ScanQualifier>();
            notes = "";
        }

        public Scan(string appKey, string barcode) : this()
        {
            this.appKey = appKey;
            this.barcode = barcode;
        }
    }
}
