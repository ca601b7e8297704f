/*
 * Builds a full-screen barcode scanning page from a ZXing scanner view, with a default overlay
 * that has a flash button stacked on top, and reports outcomes to its owner through two events. A
 * decoded barcode stops scanning and raises OnScanResult with the text on the main thread. On iOS,
 * a Close toolbar item stops scanning and raises OnCloseScanPage. The constructor adds no toolbar
 * items, so the owner must call PreparToolbarItems itself.
 */
using BrameBex.Controls;
using BrameBex.Events;
using BrameBex.resx;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;
using ZXing.Mobile;
using static ZXing.Net.Mobile.Forms.ZXingScannerView;

namespace BrameBex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanBarCodePage : ContentPage_WithLeftToolBarItem
    {
        ZXing.Net.Mobile.Forms.ZXingScannerView scanView;
        /// <summary>
        /// Reads and writes the scanner view's IsScanning directly, so setting it in an object
        /// initializer works only because the constructor has already created scanView.
        /// </summary>
        public bool Scanning
        {
            set { scanView.IsScanning = value; }
            get { return scanView.IsScanning; }
        }

        public event EventHandler OnCloseScanPage;
        public event EventHandler<StringEventArgs> OnScanResult;
        public ScanBarCodePage()
        {
            this.InitializeComponent();

            var options = new MobileBarcodeScanningOptions
            {
                AutoRotate = false,
                TryHarder = true,
            };

            scanView = new ZXing.Net.Mobile.Forms.ZXingScannerView()
                {
                Options = options,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
                 
            var overlay = new ZXing.Net.Mobile.Forms.ZXingDefaultOverlay
            {
                ShowFlashButton = true,
                TopText = AppResources.ScanBarCodeOverlayTopText,
                BottomText = AppResources.ScanBarCodeOverlayBottomText
            };

            overlay.BindingContext = overlay;
            
            scanView.OnScanResult += (result) =>
            {
                // Scanning stops before the main-thread callback is queued, so later frames do not
                // report more results. OnScanResult is raised without a null check, so a
                // subscriber must be attached before a barcode can be read.
                scanView.IsScanning = false;
                Device.BeginInvokeOnMainThread(() => {
                    OnScanResult(this, new StringEventArgs(result.Text));
                });
            };

            overlay.FlashButtonClicked += (sender, e) =>
            {
                scanView.IsTorchOn = !scanView.IsTorchOn;

            };

            var grid = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Both children share the grid's single cell, and the overlay is added second so it
            // draws above the camera view.
            grid.Children.Add(scanView);
            grid.Children.Add(overlay);
            Content = grid;

        }

        public void PreparToolbarItems()
        {
            ToolbarItems.Add(new ToolbarItem
            {
                Text = "ReFocus",
                Order = ToolbarItemOrder.Secondary,
                Priority = 0,
                Command = new Command(() =>
                {
                    scanView.AutoFocus();
                })
            });

            // Only iOS gets a Close item, so OnCloseScanPage is raised only on that platform and
            // has no null check either.
            if (Device.RuntimePlatform == "iOS")
            {
                ToolbarItems.Add(new ToolbarItem
                {
                    Text = "Close",
                    Priority = 1,
                    Command = new Command(() =>
                    {
                        scanView.IsScanning = false;
                        OnCloseScanPage(this,null);
                    })
                });
            }
        }
    }
}
