// Stand-in for ZXing.Net.Mobile.Forms, which no registry here serves: there is no camera here.
// The scanner view raises OnScanResult with a ZXing.Result (from the served ZXing.Net) when the
// host hands it a code while it is scanning.
using System;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool AutoRotate { get; set; }

        public bool TryHarder { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);

        public event ScanResultDelegate OnScanResult;

        public ZXing.Mobile.MobileBarcodeScanningOptions Options { get; set; }

        public bool IsScanning { get; set; }

        public bool IsTorchOn { get; set; }

        public void AutoFocus()
        {
        }

        /// <summary>
        /// What the camera does when it reads a code: the code is reported only while scanning.
        /// </summary>
        public void RaiseScanResult(Result result)
        {
            if (IsScanning)
                OnScanResult?.Invoke(result);
        }
    }

    public class ZXingDefaultOverlay : ContentView
    {
        readonly Label topLabel = new Label();
        readonly Label bottomLabel = new Label();
        readonly Button flashButton = new Button { Text = "Flash" };

        public event EventHandler FlashButtonClicked;

        public ZXingDefaultOverlay()
        {
            flashButton.Clicked += (sender, e) => FlashButtonClicked?.Invoke(this, e);
            Content = new StackLayout { Children = { topLabel, flashButton, bottomLabel } };
        }

        public bool ShowFlashButton
        {
            get { return flashButton.IsVisible; }
            set { flashButton.IsVisible = value; }
        }

        public string TopText
        {
            get { return topLabel.Text; }
            set { topLabel.Text = value; }
        }

        public string BottomText
        {
            get { return bottomLabel.Text; }
            set { bottomLabel.Text = value; }
        }
    }
}
