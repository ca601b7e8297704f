/*
 * Shows one vehicle as an editable table page: a customer summary, the linked device with a guide
 * link, action cells for QA, images, diagnostics and uninstall, and editable detail cells. The
 * constructor that takes a Vehicle must set currentVehicle before initalizePage, because every
 * section loader reads it. vehicleOdometerInMiles keeps the odometer in miles. OnAppearing
 * converts it into currentVehicle.Odometer for the chosen unit and refills the cells.
 * UpdateVehicleProperties validates the cells, converts kilometres back to miles and posts the
 * vehicle, and leaving the page triggers that save.
 */
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using BrameBex.Controls;
using BrameBex.Models;
using BrameBex.resx;
using BrameBex.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace BrameBex
{
	public partial class SetUpVehicle : ContentPage
	{
		private Vehicle currentVehicle;
		private Models.Device currentDevice;
		/// <summary>
		/// Last known odometer in miles, the unit the vehicle is posted in; currentVehicle.Odometer
		/// may hold kilometres while the page is shown.
		/// </summary>
		string vehicleOdometerInMiles = "0";
		/// <summary>
		/// Unit suffix that OnAppearing appends to odometerLabel, giving for example "Odometer
		/// (km)".
		/// </summary>
		string measurrmentAnotation = "(mi)";
		string odometerLabel = "Odometer ";
		/// <summary>
		/// Read once when the page is built; the device and update URLs both end with it.
		/// </summary>
		string tokenId = Application.Current.Properties [Enumerations.Properties.TokenId.ToString()] as string;
		/// <summary>
		/// The picker items and the lookup of the stored fuel type both use these enum names, so a
		/// vehicle's FuelType is found only when it equals a name exactly.
		/// </summary>
		string[] fuelTypes = Enum.GetNames(typeof(Enumerations.FuelType));

		public SetUpVehicle(string guid)
		{
            validate_qr_setupVehicle (guid);
		}

		public SetUpVehicle(Vehicle vehicleData)
		{
			currentVehicle = vehicleData;
            // Captured before initalizePage so that OnAppearing can derive the displayed odometer
            // from the miles value.
            vehicleOdometerInMiles = currentVehicle.Odometer;
            initalizePage();
		}

		void initalizePage() {
			NavigationPage.SetBackButtonTitle(this, "Back");
			// The named cells are built even without connectivity, since OnAppearing and
			// OnDisappearing use them; the page is then covered by the dashboard.
			Util.SetCultureAndLanguage ();
			InitializeComponent();
			if (!Util.IsInternetAccessAvailable()) {
				Navigation.PushModalAsync (new Dashboard ());
				DisplayAlert (AppResources.Warning, AppResources.CheckConnectivityMessage, AppResources.OKText);
			} else {
				//Initialize FuelTypes
				foreach (var opt in fuelTypes) {
					fuelTypePicker.Items.Add (opt);
				}

				// Writes the chosen name straight into currentVehicle, so the fuel type is saved
				// with the other fields on the next UpdateVehicleProperties.
				fuelTypePicker.SelectedIndexChanged += (sender, args) =>  { 
					currentVehicle.FuelType = fuelTypePicker.Items[fuelTypePicker.SelectedIndex];
				};

				// Each loader reads currentVehicle; loadDeviceSection is async void, so its cells
				// arrive after the later sections are already built.
				loadSummarySection ();
				loadDeviceSection ();
				loadActionsSection ();
				loadVehicleDetailsSection ();
				// Tag wins over VIN: a vehicle with a null Tag and a Vin of "1ABC" is titled
				// "1ABC", and with both null the title is empty.
				Title = currentVehicle.Tag == null ? (currentVehicle.Vin == null ? "" : currentVehicle.Vin) : currentVehicle.Tag;
			}
		}

		/// <summary>
		/// Any departure, including pushing a QA or images page on top, saves the edited fields.
		/// </summary>
		protected override void OnDisappearing() {
			UpdateVehicleProperties ();
		}

		protected override void OnAppearing() {
			base.OnAppearing();
			//If user switches to metric measurment while this page is loaded
			if (Settings.MeasurementSettings == Enumerations.SettingOptions.Imperial.ToString ()) {
				// Imperial shows the stored miles unchanged.
				currentVehicle.Odometer = vehicleOdometerInMiles;
				measurrmentAnotation = "(mi)";

			} else {
				// Example: 100 miles shows as about 160.9 km, rounded to one decimal; a null or
				// non-numeric stored value counts as 0, as the details section shows it.
				double odometerInMiles;
				double.TryParse (vehicleOdometerInMiles, out odometerInMiles);
				currentVehicle.Odometer = Math.Round (AppHelper.ConvertMilesToKilometers (odometerInMiles), 1).ToString ();
				measurrmentAnotation = "(km)";
			}

			// The label and cells are refilled every time the page appears, so they always match
			// the current unit.
			odometerEntryCell.Label = odometerLabel + measurrmentAnotation;
			loadVehicleDetailsSection ();
		}

		private void loadSummarySection() {
			var customerCell = new TextCell_WithRightAlignText ("Customer", currentVehicle.CustomerName ,"#959599");
			summarySection.Add(customerCell);
		}

		private async void loadDeviceSection() {

			// Device cells are built only for a positive linked ID; otherwise the section keeps
			// its default title and stays empty.
			if (currentVehicle.LinkedDeviceID.HasValue) {
				if (currentVehicle.LinkedDeviceID.Value > 0) {
					deviceSection.Title = "DEVICE DETAILS";
					// The URL is the device endpoint base, then the ID, a slash and the session
					// token.
					string getDeviceUrl = Util.GetDeviceUrl + currentVehicle.LinkedDeviceID.Value + "/" + tokenId;
					try {
						// Stored in the field so that configureDevice can pass the same device on;
						// it stays unset until this fetch succeeds.
						currentDevice = await InstallerApiClient.GetClient().Get<Models.Device>(getDeviceUrl);
                        string serialNumber = currentDevice.SerialNumber.Trim();
                        string deviceModelName = AppHelper.GetDeviceModelName(currentDevice.DeviceTypeName.Trim());
						var modelTypeCell = new TextCell_WithRightAlignText ("Model", currentDevice.DeviceTypeName.Trim() ,"#959599");
                        // Shows at most the last 30 characters: a 36-character serial starts at
                        // index 6, while a shorter one shows whole because Math.Max keeps the
                        // start at 0.
                        var serialCell = new TextCell_WithRightAlignText ("Serial", serialNumber.Substring(Math.Max(0, serialNumber.Length - 30)) ,"#959599");
						deviceSection.Add(modelTypeCell);
						deviceSection.Add(serialCell);
                        // Guides are searched by the model name derived from the device type. The
                        // model and serial cells are already added by then, so a failed search
                        // leaves them shown.
                        List<DozukiGuideSearchResult> guides = await DozukiApiClient.SearchForGuides(deviceModelName);
                        // The guide cell is added only when the search finds at least one guide;
                        // the list is captured for the tap handler.
                        if (guides.Count > 0)
                        {
                            var guideCell = new TextCell_WithLeftAlignIcon { Text = "View Guide", ImageFileName = "GuideLine" };

                            guideCell.Tapped += (s, e) =>
                            {
                                Analytics.TrackEvent("User is viewing device guides from vehicle details page", null);
                                Navigation.PushAsync(new ListDeviceGuides(false ,guides));
                            };

                            deviceSection.Add(guideCell);
                        }
                    } catch (UnAuthorizedException) {
					} catch (DozukiRequestFailedException) { 
                        // Unauthorized errors end the load silently and a failed guide search is
                        // only logged, so the user sees no alert in either case.
                        Analytics.TrackEvent("(Error) Dozuki request failed on vehicle details page", null);
                    } catch (Exception exception) {
                        // Any other failure, such as a device reply with no serial or type to
                        // trim, is logged and shown as a generic error.
                        Analytics.TrackEvent("(Error) Setup Vehicle LoadSummary Exception: " + exception.Message, null);
                        DisplayAlert(AppResources.ErrorText, "An unexpected error occurred, please retry your request.", AppResources.OKText);
					}
				}
			}
		}

		private void loadActionsSection() {
			actionsSection.Title = "ACTIONS";
			// Action cells for a linked device need a positive ID. An ID whose value is zero or
			// less adds no action cells at all, and only a vehicle with no linked ID gets the
			// Install Device cell.
			if (currentVehicle.LinkedDeviceID.HasValue) {
				if (currentVehicle.LinkedDeviceID.Value > 0) {
                    string qaStatusDetail = "Status: ";
                    switch (currentVehicle.CurrentQAStatus)
                    {
                        case Enumerations.QAStatus.Passed:
                            qaStatusDetail += "Passed";
                            break;
                        case Enumerations.QAStatus.Failed:
                            qaStatusDetail += "Failed";
                            break;
                        case Enumerations.QAStatus.Open:
                            qaStatusDetail += "Open";
                            break;
                       // Any status other than Passed, Failed or Open shows as "None Attempted".
                       default:
                            qaStatusDetail += "None Attempted";
                            break;
                    }
                    var qaStatusCell = new TextCell_WithLeftAlignIcon { ImageFileName = "QAStatus", Text = "QA Status Report", Detail = qaStatusDetail};

					qaStatusCell.Tapped += (sender, e) =>{
						showQAReport();
					};

					actionsSection.Add (qaStatusCell);

					var newQACell = new TextCell_WithLeftAlignIcon { ImageFileName = "NewQA", Text = "Start New QA" };

					newQACell.Tapped += (sender, e) =>{
						startAdHocQA();
					};

					actionsSection.Add (newQACell);

					var cellInstallImages = new TextCell_WithLeftAlignIcon { ImageFileName = "Image", Text = "View Install Images"};

					cellInstallImages.Tapped += (sender, e) =>{
						showInstallImagesPage ();
					};

					actionsSection.Add (cellInstallImages);

					var changeDiagnosticsCell = new TextCell_WithLeftAlignIcon { ImageFileName = "Diagnostics", Text = "Change Diagnostics" };

					changeDiagnosticsCell.Tapped += (sender, e) =>{
						configureDevice();
					};

					actionsSection.Add (changeDiagnosticsCell);

					// The permission is kept as a string, and only the exact value "true" shows
					// the Uninstall cell.
					string userCanUnlink = Application.Current.Properties [Permission.CanUnlink.ToString()] as string;
			
					if (userCanUnlink == "true") {
						var unlickHardwareCell = new TextCell_WithLeftAlignIcon { ImageFileName = "Unlink", Text = "Uninstall" };

						unlickHardwareCell.Tapped += (sender, e) =>{
							UninstallHardware();
						};

						actionsSection.Add (unlickHardwareCell);
					}
				}
			} else {
					var linkCell = new TextCell_WithLeftAlignIcon { ImageFileName = "Link", Text = "Install Device" };

					linkCell.Tapped += (sender, e) =>{
						// Passes the vehicle so the dashboard can start an install for it.
						goToSelectDevice (currentVehicle);
					};

					actionsSection.Add (linkCell);
			}
		}

		private void goToSelectDevice(Models.Vehicle currentVehicle) {
            // Relies on this page being hosted in a NavigationPage whose parent is the Dashboard.
            var dashboard = (Parent as NavigationPage).Parent as Dashboard;
            dashboard.SwitchToInstallPage(currentVehicle);
		}

		private void loadVehicleDetailsSection() {
			// Values here are in the unit that OnAppearing chose. A null or non-numeric odometer
			// displays as 0 because TryParse leaves 0 on failure, and "12345.678" displays as
			// 12345.7.
			string odometer = this.currentVehicle.Odometer ?? "0";
			double odometerDouble = 0;
			if (double.TryParse (odometer, out odometerDouble)) {
				odometerDouble = Math.Round (odometerDouble, 1);
			}

			// Engine hours keep two decimals: "10.456" displays as 10.46, and null or non-numeric
			// text gives 0.
			string totalEngineHour = this.currentVehicle.TotalEngineHour ?? "0";
			double totalEngineHourDouble = 0;
			if (double.TryParse (totalEngineHour, out totalEngineHourDouble)) {
				totalEngineHourDouble = Math.Round (totalEngineHourDouble, 2);
			}

			tagEntryCell.Text = this.currentVehicle.Tag ?? "";
			vinEntryCell.Text = this.currentVehicle.Vin ?? "";
			odometerEntryCell.Text = odometerDouble.ToString ();
			totalEngineHourEntryCell.Text = totalEngineHourDouble.ToString ();
			yearEntryCell.Text = this.currentVehicle.Year ?? "";
			makeEntryCell.Text = this.currentVehicle.Make ?? "";
			modelEntryCell.Text = this.currentVehicle.Model ?? "";
			colorEntryCell.Text = this.currentVehicle.Color ?? "";

			// IndexOf returns -1 when FuelType matches no enum name, which leaves the picker
			// without a selection.
			fuelTypePicker.SelectedIndex = Array.IndexOf(fuelTypes, this.currentVehicle.FuelType);
		}


		private async void UpdateVehicleProperties() {

			// Each entry pairs a display name, the Vehicle property name, the cell text and the
			// format rule it must meet. Odometer, engine hour and year text is passed untrimmed.
			// The helper checks every entry and returns the failing ones, which are joined into
			// the alert text.
			List<JObject> dataAsJObject = new List<JObject> ();

			//TAG
			dataAsJObject.Add (AppHelper.SaveEntryCellDetailsAsJObject ("Vehicle Tag","Tag", tagEntryCell.Text.Trim (), Enumerations.DataType.Mixed));

			//VIN 
			dataAsJObject.Add (AppHelper.SaveEntryCellDetailsAsJObject ("Vehicle Vin","Vin", vinEntryCell.Text.Trim (), Enumerations.DataType.TextAndNumber));

			//ODOMETER
			dataAsJObject.Add (AppHelper.SaveEntryCellDetailsAsJObject ("Odometer","Odometer", odometerEntryCell.Text, Enumerations.DataType.NumberOnlyWithMaxLength));

			//TotalEngineHours
			dataAsJObject.Add (AppHelper.SaveEntryCellDetailsAsJObject ("Engine Hour","TotalEngineHour", totalEngineHourEntryCell.Text, Enumerations.DataType.NumberOnly));

			//YEAR
			dataAsJObject.Add (AppHelper.SaveEntryCellDetailsAsJObject ("Year","Year", yearEntryCell.Text, Enumerations.DataType.Year));

			//MAKE 
			dataAsJObject.Add (AppHelper.SaveEntryCellDetailsAsJObject ("Vehicle Make","Make",makeEntryCell.Text.Trim (), Enumerations.DataType.TextAndNumber));

			//MODEL
			dataAsJObject.Add (AppHelper.SaveEntryCellDetailsAsJObject ("Model","Model", modelEntryCell.Text.Trim (), Enumerations.DataType.Mixed));

			//COLOR
			dataAsJObject.Add (AppHelper.SaveEntryCellDetailsAsJObject ("Color","Color", colorEntryCell.Text.Trim (), Enumerations.DataType.TextOnly));


			//Validate And Verify
			List<string> invalidInputList = AppHelper.ValidateAndAssignVehicleProperties(currentVehicle, dataAsJObject);

			// Any invalid field stops the whole save: nothing is posted, and the user is told
			// which fields failed.
			if (invalidInputList.Count > 0) {
				string invalidFieldString = String.Join(", ",invalidInputList);
				Analytics.TrackEvent("Vehicle property entry cell has invalid format", null);
				DisplayAlert(AppResources.ErrorText, "Invalid input format for: \n" + invalidFieldString + "\n\n The vehicle details will not be updated.",AppResources.OKText);
			} else {
				// A blank odometer or blank engine hours are stored as "0", so a cleared cell
				// posts zero.
				if (currentVehicle.Odometer.Trim ().Length == 0) { 
					currentVehicle.Odometer = "0";
				}

				if (currentVehicle.TotalEngineHour.Trim ().Length == 0) { 
					currentVehicle.TotalEngineHour = "0";
				}

                //If user switches to metric measurment while this page is loaded
				if (Settings.MeasurementSettings == Enumerations.SettingOptions.Metric.ToString ()) {
					// Under the metric setting the cells hold kilometres, so the odometer is
					// converted back to miles before posting: 160.9 km becomes 100 miles after
					// rounding to one decimal.
					currentVehicle.Odometer = Math.Round(AppHelper.ConvertKilometersToMiles(double.Parse(currentVehicle.Odometer)), 1).ToString ();
				}

				// Remembered in miles before the post, so the next OnAppearing converts from the
				// edited value even if the post fails.
				vehicleOdometerInMiles = currentVehicle.Odometer;
				string url = Util.updateVehicleUrl + tokenId;
				try {
					// The whole vehicle is sent as JSON to the update URL ending with the session
					// token; an unauthorized reply is swallowed without an alert.
					await InstallerApiClient.GetClient().Post(url, new JsonContent<Vehicle>(currentVehicle));
				} catch (UnAuthorizedException) {
                } catch (Exception exception) {
                    Analytics.TrackEvent("(Error) Save Vehicle Details Setup Vehicle Exception: " + exception.Message, null);
                    DisplayAlert(AppResources.ErrorText, "An unexpected error occurred, please retry your request.", AppResources.OKText);
				}      
			}

		}

		/// <summary>
		/// Event-handler form of the save, running the same validation and post as leaving the
		/// page.
		/// </summary>
		private void vehiclePropertiesUpdated(object sender, EventArgs e) {
			UpdateVehicleProperties ();
		}

		async void showQAReport() {
			Analytics.TrackEvent("View QA Status Report", null);
			await Navigation.PushAsync (new QAReport (this.currentVehicle));
		}

		/// <summary>
		/// The QA report opens only after the server accepts the start request. Any failure other
		/// than unauthorized shows an alert and stays on this page.
		/// </summary>
		async void startAdHocQA() {
			try {
				Analytics.TrackEvent("Start New QA", null);
				await InstallerApiClient.GetClient().Post(Util.StartAdHocQA(this.currentVehicle.Id));
				await Navigation.PushAsync(new QAReport(currentVehicle));
			} catch (UnAuthorizedException) {
            } catch (Exception exception) {
                Analytics.TrackEvent("(Error) Start Adhoc QA Exception: " + exception.Message, null);
                DisplayAlert(AppResources.ErrorText, "An unexpected error occurred, please retry your request.", AppResources.OKText);
			}
		}

		async void showInstallImagesPage() {
			Analytics.TrackEvent("View Install Images", null);
            await Navigation.PushAsync(new InstallImagesPage(currentVehicle));
		}
			
		async void configureDevice() {
			try {
                    // currentDevice is set only once the fetch in loadDeviceSection has completed,
                    // so tapping before then passes no device.
                    await this.Navigation.PushAsync(new ConfigureDevice(currentDevice, currentVehicle, Enumerations.ScanPurpose.ChangeDiagnostics));
			} catch (Exception exception) {
                Analytics.TrackEvent("(Error) Start Adhoc QA Exception: " + exception.Message, null);
                DisplayAlert(AppResources.ErrorText, "An unexpected error occurred, please retry your request.", AppResources.OKText);
			}
		}
			
		async void updateDiagnostics() {
		}

		async void UninstallHardware() {
			
			// Nothing happens unless the user answers Yes.
			bool uninstallConfirmed = await DisplayAlert (AppResources.AlertText, AppResources.UninstallConfrmText, AppResources.YesText, AppResources.NoText);
			if (uninstallConfirmed) {
				// The session token and the user's JWT are read at tap time, and the user ID goes
				// into the URL as the performer.
				string tokenId = Application.Current.Properties [Enumerations.Properties.TokenId.ToString()] as string;
				JWTToken token =  Application.Current.Properties [Enumerations.Properties.Token.ToString()] as JWTToken;
				try {
				    Analytics.TrackEvent("UnInstall", null);
				    string unLinkVehicleUrl = Util.unlinkVehicleUrl + "/" + currentVehicle.Id + "/performedBy/" + token.UserId + "/" + tokenId;
					// Posts an empty body; the returned bool is not inspected.
					await InstallerApiClient.GetClient().Post<bool>(unLinkVehicleUrl, new StringContent(""));
				} catch (UnAuthorizedException) {
                } catch (Exception exception) {
                    Analytics.TrackEvent("(Error) Uninstall Exception: " + exception.Message, null);
                    DisplayAlert(AppResources.ErrorText, "An unexpected error occurred, please retry your request.", AppResources.OKText);
				}
                // Runs after the try block whatever its outcome, so the dashboard opens even when
                // the uninstall failed.
                await Navigation.PushModalAsync (new Dashboard ());
			}
		}

        public async void goBack (object sender, EventArgs args)
        {
            // Anonymous sessions are marked by the string "true". They lose their token and go to
            // the launch page instead of closing this modal.
            if (Application.Current.Properties [Enumerations.Properties.IsAnonymous.ToString()] as string == "true") {
                Application.Current.Properties [Enumerations.Properties.TokenId.ToString()] = null;
                await Navigation.PushModalAsync(AppLaunch.Instance);
            } else {
                await Navigation.PopModalAsync ();
            }
        }

        public async void validate_qr_setupVehicle(string guid){
            
        }

		private void fuelTypePicker_SelectedIndexChanged(object sender, EventArgs args) {
			// Same assignment as the handler attached in initalizePage.
			currentVehicle.FuelType = fuelTypePicker.Items[fuelTypePicker.SelectedIndex];
		}
	}
}
