/*
 * Shows a vehicle's QA results in a web view, then on Done or back leaves for the login page or
 * the dashboard, depending on whether the session is anonymous.
 */
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using BrameBex.Models;
using BrameBex.resx;
using BrameBex.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrameBex
{
	public partial class TestHardware : ContentPage
	{
		protected override void OnDisappearing() {
            // Only Android runs the base disappearing logic.
            if (Xamarin.Forms.Device.OS == TargetPlatform.Android)
            {
                base.OnDisappearing();
            }
		}

		public TestHardware (Vehicle selectedVehcile)
		{
			Util.SetCultureAndLanguage ();
			InitializeComponent ();
			beginTest (selectedVehcile);
		}

		public void doneButtonClicked(object sender, EventArgs args) {
			string isAnonymous = Application.Current.Properties [Enumerations.Properties.IsAnonymous.ToString()] as string;
			Analytics.TrackEvent ("Linked device and viewd QA status successfully", null);
			if (isAnonymous == "true") {
				Application.Current.Properties [Enumerations.Properties.TokenId.ToString()] = null;
				App.Current.ShowLoginPage ();
			} else {
				App.Current.ShowDashboard ();
			} 
		}

		protected override bool OnBackButtonPressed()
		{
            // Routes the hardware back button to the Done logic; returning true stops the default
            // back navigation.
            doneButtonClicked (this, null);
			return true;
		}

		public async void beginTest (Vehicle selectedVehcile)
		{
			string tokenId = Application.Current.Properties [Enumerations.Properties.TokenId.ToString ()] as string;
			// For vehicle 42 the URL is the QA base, then "/42/sessionId/" and the token.
			qaWebView.Source = Util.getQAUrl + "/" +  selectedVehcile.Id + "/sessionId/" + tokenId;
		}
	}
}
