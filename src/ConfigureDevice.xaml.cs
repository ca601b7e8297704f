/*
 * Collects a device, a vehicle, a diagnostic connection type and a set of inputs into one
 * ConfiguredDevice, then posts it to the installer API to link, swap or change diagnostics.
 * OnAppearing builds the page once. It fetches the model configuration if none was passed in, then
 * either links at once for plug-in devices or fills the device, vehicle, connection and input
 * sections. The page acts as the ICommand behind its own toolbar button: Execute checks the input
 * rule and then calls attemptLinkProcess. attemptLinkProcess looks up matching install types and
 * dispatches on scanPurpose to HandleNewInstall, HandleSwap or HandleChangeDiagnostics, each of
 * which pushes a modal TestHardware page on success. The linkInProgress flag and the spinner are
 * shared state, changed together through SetLinkInProgressIndicator.
 */
using System;
using Xamarin.Forms;
using BrameBex.Models;
using BrameBex.Utils;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows.Input;
using ZXing;
using BrameBex.resx;
using BrameBex.Controls;
using Microsoft.AppCenter.Analytics;
using static BrameBex.Enumerations;

namespace BrameBex
{
	public partial class ConfigureDevice : ContentPage, ICommand
	{
		/// <summary>
		/// Set to true only once the non-plug-in path has built its sections. This stops
		/// OnAppearing from rebuilding the page when it reappears after a pushed page is popped. It
		/// stays false on the plug-in and error paths, so those paths repeat the setup on the next
		/// appearance.
		/// </summary>
		private bool _loaded = false;
		/// <summary>
		/// The single object every handler edits. It is posted as-is to the install-type, link,
		/// swap and change-diagnostics endpoints.
		/// </summary>
		private ConfiguredDevice configuredDevice = new ConfiguredDevice();
		private TextCell serialNumberLabel;
		private TextCell modelLabel;
		private TextCell vehicleDetailsLabel;
		/// <summary>
		/// Chooses the toolbar title, which Handle method runs after a match, and whether tapping
		/// the vehicle row opens the selector.
		/// </summary>
		private ScanPurpose scanPurpose;
		/// <summary>
		/// Model capabilities. A constructor supplies it, or OnAppearing fetches it before any
		/// section is built. Where it is null, the connection list offers every option and
		/// MAX_INPUT_COUNT is the input limit.
		/// </summary>
		private ModelConfiguration _modelConfig;
		/// <summary>
		/// Input limit passed to ConfigureInput when there is no model configuration.
		/// </summary>
		private readonly int MAX_INPUT_COUNT = 7;
		/// <summary>
		/// Re-entry guard for attemptLinkProcess; it also disables the toolbar command through
		/// CanExecute.
		/// </summary>
		private bool linkInProgress = false;

		public ConfigureDevice()
		{
		}

		/// <summary>
		/// Sets only the scan purpose; the device and vehicle stay unset, so CanExecute returns
		/// false until both are assigned.
		/// </summary>
		public ConfigureDevice(string guid, ScanPurpose _scanPurpose)
		{
			scanPurpose = _scanPurpose;
		}

		public ConfigureDevice(Models.Device device, Vehicle veh, ScanPurpose _scanPurpose)
		{
			configuredDevice.SelectedDevice = device;
			configuredDevice.SelectedVehicle = veh;
			scanPurpose = _scanPurpose;
		}

		/// <summary>
		/// Passing the model configuration here lets OnAppearing skip fetching it from the server.
		/// </summary>
		public ConfigureDevice(Models.Device device, Vehicle veh, ModelConfiguration modelConfiguration, ScanPurpose _scanPurpose)
		{
			configuredDevice.SelectedDevice = device;
			configuredDevice.SelectedVehicle = veh;
			scanPurpose = _scanPurpose;
			_modelConfig = modelConfiguration;
		}

		/// <summary>
		/// Returning true marks the press as handled, so goBack does the single pop.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			goBack(null, null);
			return true;
		}

		public void goBack(object sender, EventArgs args)
		{
			Navigation.PopAsync();
		}

		/// <summary>
		/// The toolbar button is enabled only when both a device and a vehicle are set and no link
		/// is running. SelectVehicle_VehicleSelected raises CanExecuteChanged so the button
		/// re-checks this.
		/// </summary>
		public bool CanExecute(object param)
		{
			return configuredDevice.SelectedDevice != null && configuredDevice.SelectedVehicle != null && !linkInProgress;
		}

		/// <summary>
		/// Called from Execute, from OnAppearing for plug-in devices, and from loadInputDetails
		/// when the model has neither inputs nor diagnostics. Being async void, callers cannot
		/// await it.
		/// </summary>
		public async void attemptLinkProcess(object sender, EventArgs args)
		{
			// A second call while one is running is dropped rather than queued.
			if (linkInProgress)
			{
				return;
			}

			SetLinkInProgressIndicator(true);
			var client = InstallerApiClient.GetClient();

			var inputsForConfiguredDevice = new List<Input>();

			// Only inputs with a positive TID are sent, and the filtered list replaces the
			// original. For example, inputs with TIDs 3, 0 and 5 leave just 3 and 5 on the device
			// for this and every later attempt.
			foreach (var input in configuredDevice.Inputs)
			{
				if (input.TID > 0)
				{
					inputsForConfiguredDevice.Add(input);
				}
			}

			configuredDevice.Inputs = inputsForConfiguredDevice;

			// Clears ShipDate on the shared device object, so it is serialized as null.
			configuredDevice.SelectedDevice.ShipDate = null;

			var routeUrl = Util.GetInstallTypeUrl();
			try
			{
				// The anonymous wrapper makes the request body an object with a configuredDevice
				// property around the data; the link and swap posts wrap their records the same
				// way.
				InstallTypeSearchResult installTypeResult = await client.Post<InstallTypeSearchResult>(routeUrl, new { configuredDevice });

				// Zero matches shows an alert and nothing is linked. Exactly one match is used
				// directly. Two or more are offered to the user through the SelectInstallType
				// page.
				if (installTypeResult.MatchingInstallTypes.Count == 0)
				{
					Analytics.TrackEvent("Missing Install Types Alert");
					await DisplayAlert(AppResources.ErrorText, AppResources.MissingInstallTypeError, AppResources.OKText);
				}
				else if (installTypeResult.MatchingInstallTypes.Count == 1)
				{
					if (scanPurpose == ScanPurpose.NewInstall)
					{
						Analytics.TrackEvent("Link Vehicle, New Install");
						await HandleNewInstall(installTypeResult.MatchingInstallTypes[0]);
					}
					else if (scanPurpose == ScanPurpose.Swap)
					{
						Analytics.TrackEvent("Link Vehicle, Swap");
						await HandleSwap(installTypeResult.MatchingInstallTypes[0]);
					}
					else if (scanPurpose == ScanPurpose.ChangeDiagnostics)
					{
						Analytics.TrackEvent("Link Vehicle, Change Diagnostics");
						await HandleChangeDiagnostics(installTypeResult.MatchingInstallTypes[0]);
					}
				}
				else
				{
					// Waits for the user to pick one of the matching install types; the chosen
					// record then goes through the same purpose dispatch as the single-match case.
					InstallTypeRecord rec = await OBDELIA_Controller.SelectInstallType.GetSelectedInstallTypeIdAsync(Navigation, installTypeResult.MatchingInstallTypes, this);
					if (scanPurpose == ScanPurpose.NewInstall)
					{
						Analytics.TrackEvent("Link Vehicle, New Install: Multiple Matching Install Types Found");
						await HandleNewInstall(rec);
					}
					else if (scanPurpose == ScanPurpose.Swap)
					{
						Analytics.TrackEvent("Link Vehicle, Swap: Multiple Matching Install Types Found");
						await HandleSwap(rec);
					}
					else if (scanPurpose == ScanPurpose.ChangeDiagnostics)
					{
						Analytics.TrackEvent("Link Vehicle, Change Diagnostics: Multiple Matching Install Types Found");
						await HandleChangeDiagnostics(rec);
					}
				}
			}
			catch (UnAuthorizedException)
			{
			}
			catch (Exception ex)
			{
				// Handles any failure, including non-HTTP exceptions that the Handle methods let
				// through. UnAuthorizedException above is caught with no alert at all.
				Analytics.TrackEvent("(Error) Link Vehicle Exception: " + ex.Message);
				await DisplayAlert(AppResources.ErrorText, "An unexpected error occurred, please retry your request.", AppResources.OKText);
			}

			// Reached on every path, including after an alert, so the flag and spinner are always
			// reset.
			SetLinkInProgressIndicator(false);
		}

		public void SetLinkInProgressIndicator(bool status)
		{
			// The flag and the spinner always move together, so a visible spinner means a link is
			// running.
			linkInProgress = status;
			loadingSpinner.IsVisible = status;
			loadingSpinner.IsRunning = status;
		}

		/// <summary>
		/// Posts the configured device plus the chosen install type to the link endpoint and
		/// expects a long service id back. Only HttpRequestException is handled here; other
		/// exceptions reach the general catch in attemptLinkProcess.
		/// </summary>
		public async System.Threading.Tasks.Task HandleNewInstall(InstallTypeRecord installType)
		{
			var client = InstallerApiClient.GetClient();
			var link = new LinkRecord()
			{
				ConfiguredDevice = configuredDevice,
				InstallType = installType
			};
			try
			{
				var returnedServiceID = await client.Post<long>(Util.LinkUrl, new { link });
				loadTestHardwarePage(returnedServiceID);
			}
			catch (UnAuthorizedException)
			{
			}
			catch (HttpRequestException ex)
			{
				Analytics.TrackEvent("(Error) Linking New Install Failed Exception: " + ex.ToString());
				await DisplayAlert(AppResources.ErrorText, "Linking Failed. Please confirm the vehicle and device you are linking are not already linked and retry your request", AppResources.OKText);
			}
		}

		/// <summary>
		/// Same flow as HandleNewInstall but against the change-diagnostics endpoint, with its own
		/// alert text.
		/// </summary>
		public async System.Threading.Tasks.Task HandleChangeDiagnostics(InstallTypeRecord installType)
		{
			var client = InstallerApiClient.GetClient();
			var link = new LinkRecord()
			{
				ConfiguredDevice = configuredDevice,
				InstallType = installType
			};
			try
			{
				var returnedServiceID = await client.Post<long>(Util.ChangeDiagnosticsUrl, new { link });
				loadTestHardwarePage(returnedServiceID);
			}
			catch (UnAuthorizedException)
			{
			}
			catch (HttpRequestException ex)
			{
				Analytics.TrackEvent("(Error) Change Diagnostics Failed Exception: " + ex.ToString());
				await DisplayAlert(AppResources.ErrorText, "Change Diagnostics Failed. ", AppResources.OKText);
			}
		}

		/// <summary>
		/// Wraps TestHardware in a NavigationPage so its Done toolbar item shows when pushed
		/// modally. Done calls page.doneButtonClicked with this page as sender. As async void, the
		/// Handle methods return as soon as the push starts.
		/// </summary>
		private async void loadTestHardwarePage(long serviceID)
		{
			TestHardware page = new TestHardware(configuredDevice.SelectedVehicle);
			page.ToolbarItems.Add(new ToolbarItem
			{
				Text = "Done",
				Command = new Command(() => page.doneButtonClicked(this, new EventArgs())),
			});
			page.Title = "Test Hardware";
			loadingSpinner.IsVisible = false;
			loadingSpinner.IsRunning = false;
			NavigationPage nav = new NavigationPage(page);
			await Navigation.PushModalAsync(nav);
		}

		/// <summary>
		/// The old device id comes from the vehicle's LinkedDeviceID. Building the record inside
		/// the try means a failure reading it falls into the general catch and shows the swap
		/// alert.
		/// </summary>
		public async System.Threading.Tasks.Task HandleSwap(InstallTypeRecord installType)
		{
			var client = InstallerApiClient.GetClient();

			try
			{
				SwapRecord swapRecord = new SwapRecord()
				{
					OldDeviceId = configuredDevice.SelectedVehicle.LinkedDeviceID.Value,
					ConfiguredDevice = configuredDevice,
					InstallType = installType
				};
				var returnedSwapServiceId = await client.Post<long>(Util.SwapUrl, new { swapRecord });
				loadTestHardwarePage(returnedSwapServiceId);
			}
			catch (UnAuthorizedException)
			{
			}
			catch (Exception ex)
			{
				Analytics.TrackEvent("(Error) Linking Swap Failed Exception: " + ex.ToString());
				await DisplayAlert("Error", "Swap Failed. Please confirm the vehicle is currently linked to a device and the new device is not linked to another vehicle.", AppResources.OKText);
			}
		}

		protected override async void OnAppearing()
		{
			if (!_loaded)
			{
				// InitializeComponent runs here rather than in a constructor, so loadingSpinner
				// and the table sections do not exist until the first appearance. Nothing may
				// touch them before this point.
				base.OnAppearing();
				Util.SetCultureAndLanguage();
				this.InitializeComponent();

				//Disable this view until the display is ready
				loadingSpinner.IsVisible = true;
				loadingSpinner.IsRunning = true;

				string execButtonTitle = "";
				// Any other purpose leaves the toolbar button with an empty title.
				switch (scanPurpose)
				{
					case ScanPurpose.NewInstall:
						execButtonTitle = "Link";
						break;
					case ScanPurpose.Swap:
						execButtonTitle = "Swap";
						break;
					case ScanPurpose.ChangeDiagnostics:
						execButtonTitle = "Confirm";
						break;
				}

				// Command = this ties the button to this page's CanExecute and Execute.
				ToolbarItems.Add(new ToolbarItem
				{
					Text = execButtonTitle,
					Order = ToolbarItemOrder.Primary,
					Command = this
				});
				try
				{
					if (_modelConfig == null)
					{
						// Fetched by the selected device's Id when no constructor supplied it.
						_modelConfig = await BrameBex.Utils.AppHelper.GetModelConfigurations(configuredDevice.SelectedDevice.Id);
					}
					if (_modelConfig.IsPlugInDevice)
					{
						//If IsPlugInDevice - DiagnosticType is set to Direct and attempt to link process happens.
						configuredDevice.DiagnosticType = BrameBex.Enumerations.DiagnosticConnectionType.Direct;
						// Plug-in devices skip the form entirely: the connection is forced to
						// Direct and linking starts with no inputs and no vehicle or section UI.
						attemptLinkProcess(null, null);
					}
					else
					{
						// loadDeviceDetails is not awaited, so the guide lookup can finish after
						// _loaded is set and the spinner is hidden.
						loadDeviceDetails();
						displayVehicleDetails();
						_loaded = true;
						loadingSpinner.IsVisible = false;
						loadingSpinner.IsRunning = false;
					}
				}
				catch (Exception ex)
				{
					Analytics.TrackEvent("Exception occured at ConfigureDevice OnAppearing " + ex.Message);
					loadingSpinner.IsVisible = false;
					loadingSpinner.IsRunning = false;
					DisplayAlert(AppResources.ErrorText, "Unexpected error occurred. Please try again. If problem persists, contact support.", AppResources.OKText);
				}
			}
		}

		/// <summary>
		/// Adds serial number and model cells, then searches Dozuki for guides by the model name
		/// derived from the trimmed DeviceTypeName. A guide cell is added only when at least one
		/// guide is found. Lookup failures are only logged, so the page works without guides.
		/// </summary>
		private async void loadDeviceDetails()
		{

			//Add serial number
			serialNumberLabel = new TextCell
			{
				Text = "Serial Number",
				StyleId = "detail1",
				Detail = configuredDevice.SelectedDevice.SerialNumber.ToString()
			};

			//Add model
			modelLabel = new TextCell
			{
				Text = "Model",
				StyleId = "detail1",
				Detail = configuredDevice.SelectedDevice.DeviceTypeName.ToString()
			};

			DeviceDetailsSection.Title = "DEVICE DETAILS";
			DeviceDetailsSection.Add(serialNumberLabel);
			DeviceDetailsSection.Add(modelLabel);

			// Add Dozuki guides if any
			try
			{
				var guideList = await DozukiApiClient.SearchForGuides(AppHelper.GetDeviceModelName(configuredDevice.SelectedDevice.DeviceTypeName.Trim()));

				if (guideList.Count > 0)
				{
					var textCell = new TextCell_WithLeftAlignIcon
					{
						Text = "View Device Guides",
						ImageFileName = "GuideLine",
					};
					textCell.Tapped += (object sender, EventArgs e) =>
					{
						Analytics.TrackEvent("User is viewing device guides from Install page");
						Navigation.PushAsync(new ListDeviceGuides(false, guideList));
					};
					DeviceDetailsSection.Add(textCell);
				}
			}
			catch(DozukiRequestFailedException ex)
			{
				Analytics.TrackEvent("Failed request when trying to get Dozuki guides" + ex.Message);
			}
			catch (Exception ex)
			{
				Analytics.TrackEvent("Exception occurred when trying to get Dozuki guides" + ex.Message);
			}
		}

		/// <summary>
		/// With a vehicle, its row shows Tag, or Vin when Tag is null, and the connection and input
		/// sections are built. The connection cells must exist before
		/// selectDiagnosticsConnectionType walks them.
		/// </summary>
		private void displayVehicleDetails()
		{
			//Add Vehicle Details
			if (configuredDevice.SelectedVehicle != null)
			{
				vehicleDetailsLabel = new TextCell
				{ //the display label to be updated
					Text = "Vehicle",
					Detail = configuredDevice.SelectedVehicle.Tag ?? configuredDevice.SelectedVehicle.Vin,
					StyleId = "detail-disclosure-indicator detail1"
				};
				vehicleDetailsLabel.Tapped += VehicleDetailsLabel_Tapped;
				selectVehicleTableSection.Add(vehicleDetailsLabel);
				loadDiagnosticsConnectionDetails();
				loadInputDetails();
				selectDiagnosticsConnectionType();
			}
			else
			{
				// Without a vehicle, the row shows Not Selected and the selector opens at once.
				// The other sections are built later by SelectVehicle_VehicleSelected.
				vehicleDetailsLabel = new TextCell
				{ //the display label to be updated
					Text = "Vehicle",
					Detail = "Not Selected",
					StyleId = "disclosure-indicator"
				};
				selectVehicleTableSection.Add(vehicleDetailsLabel);
				vehicleDetailsLabel.Tapped += VehicleDetailsLabel_Tapped;
				VehicleDetailsLabel_Tapped(null, null); //all entries need the vehicle to be selected first, this triggers that vehicle selector
			}
		}

		public void VehicleDetailsLabel_Tapped(object sender, EventArgs args)
		{
			// Changing diagnostics keeps the current vehicle, so taps, including the automatic
			// call from displayVehicleDetails, do nothing.
			if (scanPurpose == ScanPurpose.ChangeDiagnostics) { return; }
			SelectVehicle page;
			// The selector is seeded with the current vehicle if one exists, otherwise with the
			// device.
			if (configuredDevice.SelectedVehicle == null)
				page = new SelectVehicle(configuredDevice.SelectedDevice, scanPurpose);
			else
				page = new SelectVehicle(configuredDevice.SelectedVehicle, scanPurpose);

			page.VehicleSelected += SelectVehicle_VehicleSelected;
			Navigation.PushAsync(page);
		}

		private void SelectVehicle_VehicleSelected(object sender, Vehicle vehicle)
		{
			// A null vehicle is ignored and leaves the selector open.
			if (vehicle != null)
			{
				configuredDevice.SelectedVehicle = vehicle;
				vehicleDetailsLabel.Detail = configuredDevice.SelectedVehicle.Tag ?? configuredDevice.SelectedVehicle.Vin;
				Navigation.PopAsync();
				loadDiagnosticsConnectionDetails();
				selectDiagnosticsConnectionType();
				loadInputDetails();
				// Tells the toolbar item to re-run CanExecute now that a vehicle is set.
				CanExecuteChanged?.Invoke(this, null);
			}
		}

		/// <summary>
		/// Sets checkmarks from the stored DiagnosticType. Both AutoTap variants map to the single
		/// Autotap cell, so AutoTap_HDVDS checks only Diagnostics_Autotap. Every cell in the
		/// section is assumed to be a TextCell_WithRightAlignImage.
		/// </summary>
		private void selectDiagnosticsConnectionType()
		{
			foreach (var item in diagnosticsSelectionLayout)
			{
				var cell = (TextCell_WithRightAlignImage)item;

				bool isSelectedType = configuredDevice.DiagnosticType == DiagnosticConnectionType.None && cell.Name == "Diagnostics_None";
				isSelectedType |= configuredDevice.DiagnosticType == DiagnosticConnectionType.Direct && cell.Name == "Diagnostics_Direct";
				isSelectedType |= (configuredDevice.DiagnosticType == DiagnosticConnectionType.AutoTap_HDVDS || configuredDevice.DiagnosticType == DiagnosticConnectionType.AutoTap_LDVDS) && cell.Name == "Diagnostics_Autotap";
				if (isSelectedType)
				{
					cell.ImageType = AccessoryType.Checkmark;
				}
				else
				{
					cell.ImageType = AccessoryType.None;
				}
			}
		}

		/// <summary>
		/// Rebuilds the connection list from scratch. For a model that cannot report diagnostics,
		/// the type is forced to None and the section keeps its title but no cells. Otherwise
		/// Autotap, Direct and None are added in that order, each only when supported, and None is
		/// always added.
		/// </summary>
		private void loadDiagnosticsConnectionDetails()
		{
			diagnosticsSelectionLayout.Title = "DEVICE / VEHICLE CONNECTION";
			diagnosticsSelectionLayout.Clear();

			if (_modelConfig != null)
			{
				if (!_modelConfig.DiagnosticCapable)
				{
					configuredDevice.DiagnosticType = DiagnosticConnectionType.None;
					return;
				}
			}

			//Add the none option
			var diagnosticsNone = new TextCell_WithRightAlignImage("Diagnostics_None", AppResources.None + " (Will Not Report Diagnostics)", AccessoryType.Checkmark);

			//Add Autotap option
			var diagnosticsAutotap = new TextCell_WithRightAlignImage("Diagnostics_Autotap", AppResources.Autotap + " (External Streamer)", AccessoryType.None);

			//Add Direct Option
			var diagnosticsDirect = new TextCell_WithRightAlignImage("Diagnostics_Direct", AppResources.Direct + " (OBDII / 1939)", AccessoryType.None);

			if (_modelConfig == null || _modelConfig.AutoTapCapable)
			{
				diagnosticsAutotap.Tapped += diagnosticConnectionType_Tapped;
				diagnosticsSelectionLayout.Add(diagnosticsAutotap);
			}
			else //If Autotap is not supported, hide autotap selector
			{
				// An unsupported Autotap also removes the streamer section from the table, not
				// just its cells.
				configureDeviceTableView.Root.Remove(diagnosticsStreamerSection);
			}

			if (_modelConfig == null || _modelConfig.OBDIICapable || _modelConfig.J1939Capable)
			{
				diagnosticsDirect.Tapped += diagnosticConnectionType_Tapped;
				diagnosticsSelectionLayout.Add(diagnosticsDirect);
			}

			diagnosticsNone.Tapped += diagnosticConnectionType_Tapped;
			diagnosticsSelectionLayout.Add(diagnosticsNone);
		}

		/// <summary>
		/// Clears every checkmark and checks the tapped cell, then maps its name to a
		/// DiagnosticType. selectDiagnosticsConnectionType at the end re-syncs the checkmarks with
		/// the stored type.
		/// </summary>
		private void diagnosticConnectionType_Tapped(object sender, EventArgs e)
		{
			foreach (var item in diagnosticsSelectionLayout)
			{ //clear all selections
				var cell = (TextCell_WithRightAlignImage)item;
				cell.ImageType = AccessoryType.None;
			}

			var txtCell = (TextCell_WithRightAlignImage)sender;
			txtCell.ImageType = AccessoryType.Checkmark;

			switch (txtCell.Name.ToLower())
			{
				case "diagnostics_autotap":
					if (_modelConfig != null)
					{
						// A model with both duty types defaults to LDVDS and shows the streamer
						// section to pick. A model with one duty type uses it directly. A model
						// with neither leaves the type unchanged, and the final sync moves the
						// checkmark back.
						if (_modelConfig.LightDutyAutoTapCapable && _modelConfig.HeavyDutyAutoTapCapable)
						{
							this.configuredDevice.DiagnosticType = DiagnosticConnectionType.AutoTap_LDVDS;
							showDiagnosticsStreamerSection();
						}
						else if (_modelConfig.LightDutyAutoTapCapable && !_modelConfig.HeavyDutyAutoTapCapable)
						{
							this.configuredDevice.DiagnosticType = DiagnosticConnectionType.AutoTap_LDVDS;
						}
						else if (!_modelConfig.LightDutyAutoTapCapable && _modelConfig.HeavyDutyAutoTapCapable)
						{
							this.configuredDevice.DiagnosticType = DiagnosticConnectionType.AutoTap_HDVDS;
						}
					}
					else
					{
						showDiagnosticsStreamerSection();
					}
					loadInputDetails();
					break;
				case "diagnostics_direct":
					hideDiagnosticsStreamerSection();
					loadInputDetails();
					this.configuredDevice.DiagnosticType = DiagnosticConnectionType.Direct;
					break;
				case "diagnostics_none":
					hideDiagnosticsStreamerSection();
					this.configuredDevice.DiagnosticType = DiagnosticConnectionType.None;
					break;
			}
			selectDiagnosticsConnectionType();

			// Stores the tapped cell's text in the app-wide Properties dictionary under this key.
			Application.Current.Properties["configureWizard_DiagnosticConnection"] = txtCell.Text;
		}

		/// <summary>
		/// Builds streamer options for each supported duty type plus a None option, and checks the
		/// one matching the current type. The cells are rebuilt on every call, so each cell gets
		/// exactly one tap handler.
		/// </summary>
		private void showDiagnosticsStreamerSection()
		{
			var cells = new List<TextCell_WithRightAlignImage>();

			if (_modelConfig.LightDutyAutoTapCapable)
			{
				cells.Add(new TextCell_WithRightAlignImage("Streamer_LDVDS", AppResources.LDVDS + " (Light Duty Vehicle)", AccessoryType.None));
			}

			if (_modelConfig.HeavyDutyAutoTapCapable)
			{
				cells.Add(new TextCell_WithRightAlignImage("Streamer_HDVDS", AppResources.HDVDS + " (Heavy Duty Vehcile)", AccessoryType.None));
			}

			cells.Add(new TextCell_WithRightAlignImage("Streamer_None", AppResources.None + " (Remove Autotap)", AccessoryType.None));

			diagnosticsStreamerSection.Clear();
			diagnosticsStreamerSection.Title = "DIAGNOSTICS STREAMER";

			foreach (var cell in cells)
			{
				if (cell.Name.Equals("Streamer_LDVDS") && configuredDevice.DiagnosticType == DiagnosticConnectionType.AutoTap_LDVDS)
				{
					cell.ImageType = AccessoryType.Checkmark;
				}
				else if (cell.Name.Equals("Streamer_HDVDS") && configuredDevice.DiagnosticType == DiagnosticConnectionType.AutoTap_HDVDS)
				{
					cell.ImageType = AccessoryType.Checkmark;
				}
				cell.Tapped += onDiagnosticsStreamerTapped;
				diagnosticsStreamerSection.Add(cell);
			}
		}

		/// <summary>
		/// None resets the type to None and hides the section; the final sync then moves the main
		/// checkmark to the None cell. LDVDS and HDVDS only switch the variant, so the Autotap cell
		/// stays checked.
		/// </summary>
		private void onDiagnosticsStreamerTapped(object sender, EventArgs e)
		{
			foreach (var item in diagnosticsStreamerSection)
			{ //clear all selections
				var cell = (TextCell_WithRightAlignImage)item;
				cell.ImageType = AccessoryType.None;
			}

			var txtCell = (TextCell_WithRightAlignImage)sender;
			txtCell.ImageType = AccessoryType.Checkmark;

			switch (txtCell.Name.ToLower())
			{
				case "streamer_none":
					configuredDevice.DiagnosticType = DiagnosticConnectionType.None;
					hideDiagnosticsStreamerSection();
					break;
				case "streamer_ldvds":
					configuredDevice.DiagnosticType = DiagnosticConnectionType.AutoTap_LDVDS;
					break;
				case "streamer_hdvds":
					configuredDevice.DiagnosticType = DiagnosticConnectionType.AutoTap_HDVDS;
					break;
			}

			selectDiagnosticsConnectionType();
		}

		/// <summary>
		/// Empties the section but leaves it in the table, unlike the Root.Remove in
		/// loadDiagnosticsConnectionDetails.
		/// </summary>
		private void hideDiagnosticsStreamerSection()
		{
			diagnosticsStreamerSection.Clear();
			diagnosticsStreamerSection.Title = "";
		}

		/// <summary>
		/// Clears the configured inputs as well as their cells.
		/// </summary>
		private void hideInputDetailsSection()
		{
			configuredDevice.Inputs.Clear();
			inputsSelectionLayout.Clear();
			inputsSelectionLayout.Title = "";
		}

		private void addInputSelector()
		{
			//Add Add New Input entry
			var addNewInput = new TextCell
			{ //label to open popover with settings
				Text = "Add Input",
				StyleId = "disclosure-indicator" //style such that entry looks tapable
			};
			// Opens ConfigureInput with the model's input limit, or MAX_INPUT_COUNT without a
			// configuration. A result with a TID of zero or less is discarded rather than added.
			addNewInput.Tapped += async (s, e) =>
			{
				var page = new ConfigureInput(_modelConfig == null ? MAX_INPUT_COUNT : _modelConfig.MaxNumInputs);
				var input = await ConfigureInput.GetDeviceInputAsync(Navigation, page);
				if (input.TID > 0)
				{
					configuredDevice.Inputs.Add(input);
				}
				loadInputDetails();

			};
			inputsSelectionLayout.Add(addNewInput);
		}

		private void addInput(Input input)
		{
			//Add Inputs  Entries
			string inputNumberString = AppResources.Input + " " + input.InputNumber.ToString();

			//Add function model popover to show a list of functions to select from
			var cell = new TextCell
			{
				Text = inputNumberString,
				Detail = input.Name + (input.Inverted ? "(Inverted)" : ""),
				StyleId = "disclosure-indicator" //style such that entry looks tapable
			};
			// Edits the input in ConfigureInput and updates this cell, then rebuilds every cell
			// from configuredDevice.Inputs.
			cell.Tapped += async (s, e) =>
			{
				int maxInput = _modelConfig == null ? MAX_INPUT_COUNT : _modelConfig.MaxNumInputs;
				var page = new ConfigureInput(input, maxInput);
				input = await ConfigureInput.GetDeviceInputAsync(Navigation, page);
				cell.Text = inputNumberString;
				cell.Detail = input.Name + (input.Inverted ? "(Inverted)" : "");

				loadInputDetails();
			};
			inputsSelectionLayout.Add(cell);
		}

		/// <summary>
		/// Rebuilds the input section: one cell per input with a positive TID, and the Add Input
		/// cell always last.
		/// </summary>
		private async void loadInputDetails()
		{
			inputsSelectionLayout.Clear();

			if (_modelConfig.MaxNumInputs > 0)
			{
				inputsSelectionLayout.Title = "INPUTS / EXTERNAL SENSORS";

				if (configuredDevice.Inputs.Count == 0)
				{
					addInputSelector();
				}
				else
				{
					foreach (var input in configuredDevice.Inputs)
					{
						if (input.TID > 0)
						{
							addInput(input);
						}
					}
					addInputSelector();
				}
			}

			// A model with no inputs loses the section. If it also cannot report diagnostics,
			// there is nothing left to configure, so linking starts immediately.
			if (_modelConfig.MaxNumInputs == 0)
			{
				configureDeviceTableView.Root.Remove(inputsSelectionLayout);
				if (!_modelConfig.DiagnosticCapable)
				{
					attemptLinkProcess(null, null);
				}
			}
		}

		public event EventHandler CanExecuteChanged;

		/// <summary>
		/// Autotap needs at least one input when the model allows inputs. For example,
		/// AutoTap_LDVDS with 0 inputs and MaxNumInputs 4 shows an alert and does not link, while
		/// Direct with 0 inputs goes ahead.
		/// </summary>
		public void Execute(object parameter)
		{
			if (isAutotapSelected() && configuredDevice.Inputs.Count == 0 && _modelConfig.MaxNumInputs != 0)
			{
				DisplayAlert(AppResources.ErrorText, "Input selection is required.", AppResources.OKText);
				return;
			}
			attemptLinkProcess(null, null);
		}

		/// <summary>
		/// True for either AutoTap variant.
		/// </summary>
		private bool isAutotapSelected()
		{
			return this.configuredDevice.DiagnosticType == DiagnosticConnectionType.AutoTap_HDVDS || this.configuredDevice.DiagnosticType == DiagnosticConnectionType.AutoTap_LDVDS;
		}
	}
}
