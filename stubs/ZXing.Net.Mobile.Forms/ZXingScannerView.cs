// Stand-in for ZXing.Net.Mobile.Forms, which NuGet does not serve: the members ScanScreen uses.
// The camera belongs to the platform; its code hands each decoded frame to RaiseScanResult.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; }
        public int InitialDelayBeforeAnalyzingFrames { get; set; }
        public int DelayBetweenAnalyzingFrames { get; set; }
        public int DelayBetweenContinuousScans { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public ZXing.Mobile.MobileBarcodeScanningOptions Options { get; set; } = new ZXing.Mobile.MobileBarcodeScanningOptions();
        public bool IsScanning { get; set; }
        public bool IsAnalyzing { get; set; } = true;
        public bool IsTorchOn { get; set; }
        public bool HasTorch { get; set; } = true;

        public event Action<Result> OnScanResult;

        // Focusing is the camera's own work; the phone stand-in's frames are always sharp.
        public void AutoFocus()
        {
        }

        public void RaiseScanResult(Result result)
        {
            OnScanResult?.Invoke(result);
        }
    }

    /// <summary>
    /// Text above and below the camera picture, and a flash button shown when ShowFlashButton is set.
    /// </summary>
    public class ZXingDefaultOverlay : Grid
    {
        readonly Label top = new Label();
        readonly Label bottom = new Label();
        readonly Button flash = new Button { Text = "Flash", IsVisible = false };

        public event Action<Button, EventArgs> FlashButtonClicked;

        public ZXingDefaultOverlay()
        {
            flash.Clicked += (sender, e) => FlashButtonClicked?.Invoke(flash, e);
            Children.Add(top, 0, 0);
            Children.Add(flash, 0, 1);
            Children.Add(bottom, 0, 2);
        }

        public string TopText { get => top.Text; set => top.Text = value; }
        public string BottomText { get => bottom.Text; set => bottom.Text = value; }
        public bool ShowFlashButton { get => flash.IsVisible; set => flash.IsVisible = value; }
    }
}
