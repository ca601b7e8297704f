/*
 * Runs the sign-in page. It shows localized labels, fills in any saved credentials, and posts the
 * credentials as JSON to the login URL. On success it stores the session token, the anonymous flag
 * and one "true"/"false" entry per Permission name in Application.Current.Properties, then saves
 * the user and shows the Dashboard. One instance is shared, so a flag set before returning to it,
 * such as DisplayTimeOutMessage, is seen on its next appearance.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using BrameBex.Database;
using BrameBex.resx;
using BrameBex.Utils;
using Xamarin.Forms;

namespace BrameBex
{
	public partial class AppLaunch : ContentPage
	{
		static AppLaunch instance;

		public static AppLaunch Instance
		{
			// Made on first use and reused afterwards; App.ShowLoginPage sets this same page back
			// as MainPage.
			get { return instance ?? (instance = new AppLaunch()); }
		}

		/// <summary>
		/// Set when the session expired; the next appearance tells the user and clears it.
		/// </summary>
		public bool DisplayTimeOutMessage { get; set; }

		/// <summary>
		/// Private, so Instance is the only way to get the page.
		/// </summary>
		AppLaunch()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// The language may have been changed on Register since the last appearance.
			Util.SetCultureAndLanguage();
			usernameEntry.Placeholder = AppResources.UsernamePlaceholder;
			passwordEntry.Placeholder = AppResources.PasswordPlaceholder;
			signInButton.Text = AppResources.SignInText;
			registerLabel.Text = AppResources.RegisterText;

			if (DBManager.UserExists)
			{
				usernameEntry.Text = DBManager.SavedUserName;
				passwordEntry.Text = DBManager.SavedUserPassword;
			}

			if (DisplayTimeOutMessage)
			{
				// Cleared before the alert is shown, so the message appears on one appearance
				// only.
				DisplayTimeOutMessage = false;
				DisplayAlert(AppResources.AlertText, AppResources.SessionTimeOutText, AppResources.OKText);
			}
		}

		async void signInButton_Clicked(object sender, EventArgs e)
		{
			// The user name is trimmed, but the password is sent exactly as typed.
			string username = usernameEntry.Text?.Trim();
			string password = passwordEntry.Text;
			if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
			{
				await DisplayAlert(AppResources.AlertText, AppResources.EmptyCredentialsText, AppResources.OKText);
				return;
			}

			try
			{
				loadingSpinner.IsRunning = true;
				string body = JsonConvert.SerializeObject(new { username, password });
				var response = await Util.getHttpClient().PostAsync(Util.loginUrl, new StringContent(body, Encoding.UTF8, "application/json"));
				// Stopped before any status check, so the spinner is off on each path; the catch
				// block stops it too.
				loadingSpinner.IsRunning = false;
				// A 401 gets its own invalid-credentials message. Any other failure status makes
				// EnsureSuccessStatusCode throw, which ends in the generic error alert below.
				if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					await DisplayAlert(AppResources.ErrorText, AppResources.InvalidCredentialsText, AppResources.OKText);
					return;
				}
				response.EnsureSuccessStatusCode();
				var token = JsonConvert.DeserializeObject<Models.JWTToken>(await response.Content.ReadAsStringAsync());

				var properties = Application.Current.Properties;
				properties[Enumerations.Properties.TokenId.ToString()] = token.SessionId;
				properties[Enumerations.Properties.Token.ToString()] = token;
				properties[Enumerations.Properties.IsAnonymous.ToString()] = "false";
				// Every Permission name gets an entry, false when the token lacks it.
				// AppHelper.DeleteAppData removes these same keys.
				foreach (var permission in Enum.GetNames(typeof(Permission)))
				{
					bool granted = token.Permissions.Contains((Permission)Enum.Parse(typeof(Permission), permission));
					properties[permission] = granted ? "true" : "false";
				}

				KeyChain.UserName = username;
				KeyChain.SaveCredential(username, password);
				Analytics.TrackEvent("User signed in");
				App.Current.ShowDashboard();
			}
			catch (Exception ex)
			{
				loadingSpinner.IsRunning = false;
				Analytics.TrackEvent("(Error) Sign In Failed Exception: " + ex.Message);
				await DisplayAlert(AppResources.ErrorText, "An unexpected error occurred, please retry your request.", AppResources.OKText);
			}
		}

		async void registerLabel_Tapped(object sender, EventArgs e)
		{
			// Register is modal; when it closes, OnAppearing runs again and picks up any language
			// change.
			await Navigation.PushModalAsync(new Register());
		}
	}
}
