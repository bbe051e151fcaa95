/*
 * Turns an event into three header lines and a scan count for the home screen. The event must have
 * its program attached, since the first line is the program name.
 */
using System;
using AttendeTrack.Models;
using AttendeTrack.Services;

namespace AttendeTrack.ViewModels
{
    public class HomeScreenViewModel : BaseViewModel
    {
        private string _text1;
        private string _text2;
        private string _text3;
        private int _scans;
        private bool _isSession;
        private bool _optionEnabled;

        public string text1
        {
            get { return _text1; }
            set { SetProperty(ref _text1, value); }
        }

        public string text2
        {
            get { return _text2; }
            set { SetProperty(ref _text2, value); }
        }

        public string text3
        {
            get { return _text3; }
            set { SetProperty(ref _text3, value); }
        }

        public int scans
        {
            get { return _scans; }
            set { SetProperty(ref _scans, value); }
        }

        public Boolean isSession
        {
            get { return _isSession; }
        }

        public Boolean optionEnabled
        {
            get { return _optionEnabled; }
            set { SetProperty(ref _optionEnabled, value); }
        }


        public HomeScreenViewModel(TradeShowEvent tradeShowEvent)
        {

            // Fixed at construction; the property has no setter, so the layout chosen below never
            // changes for this instance.
            this._isSession = tradeShowEvent.isSession();

            this.text1 = tradeShowEvent.tradeShowProgram.name;
            // A session shows its date and time and then the event name; otherwise the name goes
            // on the second line and text3 stays null.
            if (isSession)
            {
                this.text2 = tradeShowEvent.getEventDateAndTime();
                this.text3 = tradeShowEvent.name;
            }
            else
            {
                this.text2 = tradeShowEvent.name;
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it; the count arrives later through the
        /// scans setter.
        /// </summary>
        public async void UpdateScanCount()
        {
            scans = await ScanService.CountAsync();
        }
    }
}
