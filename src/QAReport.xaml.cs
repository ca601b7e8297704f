/*
 * Fetches the QA page address of one vehicle from the installer API and shows that page in a web
 * view. The constructor sets the culture, builds the UI and starts the load. The spinner stays
 * visible while the request runs. An empty address raises an alert instead of loading the page.
 */
using System;
using Microsoft.AppCenter.Analytics;
using BrameBex.Controls;
using BrameBex.Models;
using BrameBex.resx;
using BrameBex.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrameBex
{
    public partial class QAReport
    {
        private Vehicle _selectedVehicle;
        /// <summary>
        /// The token is read once, when the page is created, so later changes to the stored token
        /// do not reach this page.
        /// </summary>
        private string tokenID = Application.Current.Properties[Enumerations.Properties.TokenId.ToString ()] as string;

        protected override void OnDisappearing()
        {
            // The base disappearing handler runs only on Android.
            if(Xamarin.Forms.Device.OS == TargetPlatform.Android)
                base.OnDisappearing();
        }
        public QAReport (Vehicle selectedVehcile)
        {
            Util.SetCultureAndLanguage ();
            InitializeComponent ();
            Title = "QA Status";
            _selectedVehicle = selectedVehcile;
            loadQaStatus();
        }

        private void homeButtonClicked() {
            // Anonymous sessions have their stored token cleared before the page stack returns to
            // the root.
            if (Application.Current.Properties [Enumerations.Properties.IsAnonymous.ToString()] as string == "true") {
                Application.Current.Properties[Enumerations.Properties.TokenId.ToString()]= null;
            }
            GC.SuppressFinalize (this);
            Navigation.PopToRootAsync ();
        }

        public async void loadQaStatus() {
            try {
                loadingSpinner.IsVisible = true;
                loadingSpinner.IsRunning = true;
                string qaStatusUrl = Util.qaUrl + "/vehicleId/" + _selectedVehicle.Id + "/" + tokenID;
                var client = InstallerApiClient.GetClient ();
                string qaPageUrl = await client.Get<string>(qaStatusUrl);
                qaPageUrl = qaPageUrl.Replace("\\/", "/").Replace("\"", "");
                // One host name is swapped for another before the page is loaded.
                qaPageUrl = qaPageUrl.Replace ("install-service.internal.example" , "install-service.example");

                // An address made only of whitespace counts as empty.
                if (qaPageUrl.Trim ().Length > 0) {
                    qaWebView.Source = qaPageUrl;
                } else {
                      DisplayAlert (AppResources.ErrorText, "An install record for this vehicle doesn't exist.", AppResources.OKText);
                }
                loadingSpinner.IsRunning = false;
                loadingSpinner.IsVisible = false;
                      
            } catch (UnAuthorizedException){

            } catch(Exception ex) {
                loadingSpinner.IsRunning = false;
                loadingSpinner.IsVisible = false;
                Analytics.TrackEvent ("(Error) Load QA Status Failed Exception: "+  ex.Message);
                DisplayAlert (AppResources.ErrorText, "An unexpected error occurred, please retry your request.", AppResources.OKText);
            }
        }
    }
}
