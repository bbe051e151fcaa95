/*
 * Runs a camera page that scans Code 128 and Code 39 barcodes with ZXing and routes each result. A
 * ZXingScannerView and a default overlay are stacked in zxingGrid, and the overlay's flash button
 * toggles the torch. Scanning runs only while the page is visible. On a result, it opens
 * QualifierPage when not in session mode and the app shows qualifiers. Otherwise it writes a plain
 * Scan and opens a new ScanScreen that shows the last barcode, then removes itself from the
 * navigation stack.
 */
using System;
using System.Collections.Generic;
using AttendeTrack.Models;
using AttendeTrack.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace AttendeTrack.Views
{
	public partial class ScanScreen : ContentPage
	{
        ZXingScannerView zxing;
        ZXingDefaultOverlay overlay;
        bool isSession;

        /// <summary>
        /// Chains to the main constructor first, so lblLastBarcode exists before its text is set.
        /// </summary>
        public ScanScreen (bool isSession, string lastBarcode) : this(isSession)
		{
            lblLastBarcode.Text = "Last barcode: " + lastBarcode;
		}

		public ScanScreen (bool isSession)
		{
            
            this.isSession = isSession;

			InitializeComponent ();
            // The delays are in milliseconds: half a second before the first frame is analysed,
            // then 10 ms between frames.
            var options = new MobileBarcodeScanningOptions()
            {
                PossibleFormats = new List<BarcodeFormat>(){BarcodeFormat.CODE_128, BarcodeFormat.CODE_39},
                InitialDelayBeforeAnalyzingFrames = 500,
                DelayBetweenAnalyzingFrames = 10,
                DelayBetweenContinuousScans = 500

            };

            zxing = new ZXingScannerView
            {
                Options = options,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            zxing.AutoFocus();

            zxing.OnScanResult += barcodeScan;

            // The flash button appears only when the device reports a torch.
            overlay = new ZXingDefaultOverlay
            {
                TopText = "Center barcode inside window.",
                BottomText = "Scanning will happen automatically",
                ShowFlashButton = zxing.HasTorch,
            };

            overlay.FlashButtonClicked += ((Button sender, EventArgs e) => {
                zxing.IsTorchOn = !zxing.IsTorchOn;
            });

            zxingGrid.Children.Add(zxing);
            zxingGrid.Children.Add(overlay);
        }

        void barcodeScan(ZXing.Result result) {
            // The result may arrive off the UI thread, so the haptics, navigation and scanner
            // changes run on the main thread.
            Device.BeginInvokeOnMainThread(async () => {
                Console.WriteLine("Scanned: " + result);
                var app = Application.Current as App;
                app.haptics.Scan();
                // Stops analysis so later frames do not raise another result while this page is
                // being replaced.
                zxing.IsAnalyzing = false;
                if (!isSession && app.displayQualifiers) {
                    await Navigation.PushAsync(new QualifierPage(result.Text, isSession));
                } else {
                    await ScanService.WriteAsync(new Scan(app.licenseKey, result.Text));
                    await Navigation.PushAsync(new ScanScreen(isSession, result.Text));                    
                }
                Navigation.RemovePage(this);
            });
        }

        void Home_Clicked(object sender, System.EventArgs e)
        {
            var button = sender as Button;
            zxing.IsScanning = false;
            button.IsEnabled = false;
            Navigation.PopAsync();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            zxing.IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            zxing.IsScanning = false;
            base.OnDisappearing();
        }
    }
}
