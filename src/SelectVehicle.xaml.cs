/*
 * Lets an installer find a vehicle by tag or VIN, edit its details, save them back to the server
 * and hand the chosen vehicle to the page that opened it. A search yields zero, several or one
 * match: several fill a picker whose choice is read back from foundSearchedVehicles, and one is
 * checked against the scan purpose (linked for Swap, unlinked for NewInstall). The odometer is
 * kept in miles in vehicleOdometerInMiles and shown in kilometres when the setting is metric. It
 * is converted back to miles when details are saved on leaving the page. The page is its own
 * ICommand behind the "Use" toolbar item: CanExecute needs a loaded vehicle, and Execute raises
 * VehicleSelected with it.
 */
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using BrameBex.Controls;
using BrameBex.Models;
using BrameBex.Utils;
using Xamarin.Forms;

namespace BrameBex
{
    public partial class SelectVehicle : ContentPage, System.Windows.Input.ICommand
    {
        String vehicleOdometerInMiles;      //We always use Miles in database so this value is used to reassign back to vehicle class the japanese user changes
        /// <summary>
        /// Backing field for currentVehicle; set it through the property so the Use button is told
        /// to re-check CanExecute.
        /// </summary>
        Vehicle _currentVehicle;
        Models.Device _currentDevice;
        /// <summary>
        /// These cells are rebuilt on every loadVehicleDetailsSection call, and saveVehicleDetails
        /// reads the edited values back from whichever instances are current.
        /// </summary>
        EntryCell tagEntryCell, vinEntryCell, makeEntryCell, modelEntryCell, colorEntryCell;
        DoneEntry odometerEntryCell, totalEngineHourEntryCell, yearEntryCell;
        ViewCell fuelTypePickerViewCell;
        CustomPicker fuelTypePicker;
        /// <summary>
        /// Matches the order of vehiclePicker items, so the picker's SelectedIndex indexes straight
        /// into this list.
        /// </summary>
        List<Vehicle> foundSearchedVehicles = new List<Vehicle>();
        /// <summary>
        /// The fuel picker is filled in this order, so an index in the picker maps back to an enum
        /// name here.
        /// </summary>
        String[] fuelTypes = Enum.GetNames(typeof(Enumerations.FuelType));
        Enumerations.ScanPurpose _scanPurpose = Enumerations.ScanPurpose.NewInstall;
        /// <summary>
        /// Stops the not-found alert for the automatic search made by the device constructors; it
        /// is cleared when that search comes back empty.
        /// </summary>
        Boolean ignoreWarningOnLoad = false;
        Picker vehiclePicker;
        Vehicle currentVehicle
        {
            get { return _currentVehicle; }
            set
            {
                _currentVehicle = value;
                //When the item is tapped, send vehicle back to page that called this page
                if (CanExecuteChanged != null)
                {
                    // The toolbar item's Command is this page, so raising this makes Xamarin.Forms
                    // re-query CanExecute and enable or disable "Use".
                    CanExecuteChanged(this, null);
                }
            }
        }

        //If customer number is passed then they will automatically search and display the vehicle they are looking for
        //else they can use this page to load a random unlinked unit to swap to if they dont know the serial number
        public SelectVehicle(Vehicle vehicleData, Enumerations.ScanPurpose scanPurpose)
        {

            _scanPurpose = scanPurpose;
            // Goes through the property, which raises CanExecuteChanged even though the toolbar
            // item is only added later in initalizePage.
            currentVehicle = vehicleData;
            vehicleOdometerInMiles = currentVehicle.Odometer;
            if (_scanPurpose == Enumerations.ScanPurpose.Swap)
            {
                Analytics.TrackEvent("Trying to swap vehicle", null);
            }

            initalizePage();
            // Needs InitializeComponent from initalizePage first, because vehicleDetailsSection
            // comes from the XAML. OnAppearing rebuilds the section again with the unit conversion
            // applied.
            loadVehicleDetailsSection();
        }

        //Overloaded constructor where a device object is passed in. This forces a search to occur. Used as a relink
        public SelectVehicle(Models.Device device, Enumerations.ScanPurpose scanPurpose)
        {

            // Runs before anything else here because vehicleVinTagCell only exists after
            // InitializeComponent.
            initalizePage();
            _currentDevice = device;
            ignoreWarningOnLoad = true;
            _scanPurpose = scanPurpose;
            if (_scanPurpose == Enumerations.ScanPurpose.Swap)
            {
                Analytics.TrackEvent("Trying to swap vehicle", null);
            }

            // The search text becomes "Veh " plus the serial number, and searchForVehicle
            // lowercases it. For serial AB12 the URL gets "veh ab12".
            vehicleVinTagCell.Text = "Veh " + device.SerialNumber;
            // searchForVehicle is async void and not awaited, so the constructor returns before
            // results arrive. Until a match is set, currentVehicle stays null and "Use" stays
            // disabled.
            searchForVehicle(vehicleVinTagCell.Text);
        }

        // Overloaded construction used for Swapped unlink routine
        public SelectVehicle(Models.Device device, Vehicle vehicle, Enumerations.ScanPurpose scanPurpose)
        {

            initalizePage();
            _currentDevice = device;
            // Unlike the device-only constructor, the vehicle is known up front, so details can be
            // shown without a search.
            currentVehicle = vehicle;
            ignoreWarningOnLoad = true;
            _scanPurpose = scanPurpose;
            if (_scanPurpose == Enumerations.ScanPurpose.Swap)
            {
                Analytics.TrackEvent("Trying to swap vehicle", null);
            }
            vehicleVinTagCell.Text = currentVehicle.Tag;
            // Taken before OnAppearing's showVehicleDetails, which may overwrite Odometer with a
            // kilometre value.
            vehicleOdometerInMiles = currentVehicle.Odometer;
            loadVehicleDetailsSection();
            
        }

        /// <summary>
        /// Raised only from Execute, carrying currentVehicle to whoever subscribed.
        /// </summary>
        public event EventHandler<Vehicle> VehicleSelected;
        public event EventHandler CanExecuteChanged;

        void initalizePage()
        {
            // The page is built even without connectivity, since the constructors fill its cells;
            // the dashboard is then shown over it.
            Util.SetCultureAndLanguage();
            InitializeComponent();
            if (!Util.IsInternetAccessAvailable())
            {
                // Neither call is awaited, so the dashboard modal and the alert are started while
                // construction continues.
                Navigation.PushModalAsync(new Dashboard());
                DisplayAlert(resx.AppResources.Warning, resx.AppResources.CheckConnectivityMessage, resx.AppResources.OKText);
            }

            // Passing this as Command ties the button to CanExecute and Execute below.
            ToolbarItems.Add(new ToolbarItem { Text = "Use", Order = ToolbarItemOrder.Primary, Command = this });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (currentVehicle != null)
            {
                // Saving happens whenever the page disappears with a vehicle loaded, not only
                // after "Use".
                saveVehicleDetails();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so a measurement setting changed elsewhere is applied when
            // the user returns.
            showVehicleDetails();
        }

        /// <summary>
        /// Shows the vehicle with its odometer in the chosen units, from vehicleOdometerInMiles.
        /// </summary>
        void showVehicleDetails()
        {
            //Should never be false at this point
            if (currentVehicle != null)
            {
                // The displayed odometer is rebuilt from the miles value on every appearance. In
                // metric it is converted and rounded to one decimal, so a result of 160.934 shows
                // as 160.9. A null or non-numeric value counts as 0, as the details section
                // shows it.
                if (Settings.MeasurementSettings == Enumerations.SettingOptions.Imperial.ToString())
                {
                    currentVehicle.Odometer = vehicleOdometerInMiles;
                }
                else
                {
                    double odometerInMiles;
                    Double.TryParse(vehicleOdometerInMiles, out odometerInMiles);
                    currentVehicle.Odometer = Math.Round(AppHelper.ConvertMilesToKilometers(odometerInMiles), 1).ToString();
                }
                // Rebuilds all cells from currentVehicle, so text typed into a cell but not yet
                // saved is replaced.
                loadVehicleDetailsSection();
            }
        }

        void Handle_Completed(object sender, EventArgs e)
        {
            // Whitespace around the typed tag or VIN is dropped before searching.
            searchForVehicle(vehicleVinTagCell.Text.Trim());
        }

        async void searchForVehicle(String vinTag)
        {
            // Removes any picker left from an earlier multi-match search.
            vehicleListSection.Clear();

            try
            {
                string searchVehiclesUrl;
                // Without a device the search spans all vehicles; with one it is limited to that
                // device's CustomerID. NewInstall asks for "Unlinked" vehicles and any other
                // purpose asks for "Linked".
                if (_currentDevice == null)
                {
                    searchVehiclesUrl = Util.FindVehiclesUrl(vinTag.ToLower(),
                    _scanPurpose == Enumerations.ScanPurpose.NewInstall ? "Unlinked" : "Linked");
                }
                else
                {
                    //when there is a device
                    searchVehiclesUrl = Util.FindVehicleForDeviceCustomerUrl(vinTag.ToLower(), _scanPurpose == Enumerations.ScanPurpose.NewInstall ? "Unlinked" : "Linked", _currentDevice.CustomerID);
                }
               
                var foundVehicles = await InstallerApiClient.GetClient().Get<List<Vehicle>>(searchVehiclesUrl);
                // Kept so VehiclePicker_Unfocused can map the picked row back to a Vehicle.
                foundSearchedVehicles = foundVehicles;

                if (foundVehicles.Count == 0) 
					{
                    if (!ignoreWarningOnLoad)
                    {
                        Analytics.TrackEvent("(Error) Vehicle Search, Not Found", null);
                        DisplayAlert(resx.AppResources.ErrorText, "Vehicle Not Found. Recheck Tag / VIN Number", resx.AppResources.OKText);
                        
                    }
                    else
                    {
                        ignoreWarningOnLoad = false;
                        // Clears the generated "Veh <serial>" text so the user can type their own
                        // search.
                        vehicleVinTagCell.Text = "";
                    }
                    return;
                }
					else if (foundVehicles.Count > 1)
					{
						// Several matches: the tags are listed in a picker in the same order as
						// foundSearchedVehicles.
						Analytics.TrackEvent("(Warning) Vehicle Search, Multiple Units Found", null);
						DisplayAlert("Notice", "Multiple matching vehicles found. Please select one from the list provided or refine your search.", resx.AppResources.OKText);

						vehiclePicker = new Picker
						{
							Title = "Select Vehicle From List",
							HorizontalOptions = LayoutOptions.FillAndExpand,
						};

						foreach (Vehicle vehicle in foundVehicles)
						{
							vehiclePicker.Items.Add(vehicle.Tag);
						}

						// The choice is applied when the picker loses focus, after the user closes
						// it, not on each index change.
						vehiclePicker.Unfocused += VehiclePicker_Unfocused;
						vehicleListSection.Add(new ViewCell { View = vehiclePicker });
						// Focusing opens the picker straight away so the user can choose.
						vehiclePicker.Focus();
						return;
					}
					else
					{
					// One match: a null LinkedDeviceID counts as 0, meaning unlinked. For example,
					// LinkedDeviceID 57 under NewInstall is rejected as already linked, and null
					// under Swap is rejected as not linked.
					bool validVehicle = false;
                    string messageToUser = "";

                        if ((foundVehicles[0].LinkedDeviceID ?? 0) > 0 && _scanPurpose == Enumerations.ScanPurpose.NewInstall)
                        {
                            // vehicle is already linked. The installer should not see this vehicle if they are looking for linked, free vehicles
                            validVehicle = false;
                            Analytics.TrackEvent("(Error) Vehicle Search, New Install Vehicle Found but already linked.", null);
                            messageToUser = "Vehicle is already Linked. Please select another vehicle before continuing. ";
                        }
                        else if((foundVehicles[0].LinkedDeviceID ?? 0) <= 0 && _scanPurpose == Enumerations.ScanPurpose.Swap)
                        {
                            // vehicle found is not linked, but a swap needs a linked vehicle
                            Analytics.TrackEvent("(Error) Vehicle Search, Swap Vehicle Found but not already linked.", null);
                            messageToUser = "Vehicle is not already Linked. Please select another vehicle before continuing. ";
                            validVehicle = false;
                        }
                        else if ( ((foundVehicles[0].LinkedDeviceID ?? 0) > 0 && _scanPurpose == Enumerations.ScanPurpose.Swap) ||
                                    ((foundVehicles[0].LinkedDeviceID ?? 0) <= 0 && _scanPurpose == Enumerations.ScanPurpose.NewInstall))
                        {
                            validVehicle = true;
                        }

                        if (validVehicle)
                        {
                            Analytics.TrackEvent("Vehicle Search, Vehicle Found.", null);
                            // Setting the property raises CanExecuteChanged, which enables "Use".
                            currentVehicle = foundVehicles[0];
                            // Must be captured before showVehicleDetails, which replaces Odometer
                            // with the displayed value, possibly in kilometres.
                            vehicleOdometerInMiles = currentVehicle.Odometer;
                            showVehicleDetails();
                        }
                        else
                        {
                            DisplayAlert(resx.AppResources.ErrorText, messageToUser, resx.AppResources.OKText);
                        }
					}
            }
            catch (UnAuthorizedException)
            {
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("(Error) Vehicle Search, Exception " + e.Message, null);
                DisplayAlert(resx.AppResources.ErrorText, "An unexpected error occurred, please retry your request.", resx.AppResources.OKText);
            }
        }

        void VehiclePicker_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                // If nothing was chosen, SelectedIndex is -1 and the list indexer throws
                // ArgumentOutOfRangeException, which the catch turns into an alert.
                currentVehicle = foundSearchedVehicles[vehiclePicker.SelectedIndex];
                // Read before showVehicleDetails converts the odometer for display.
                vehicleOdometerInMiles = currentVehicle.Odometer;
                showVehicleDetails();
                // Shows the tag, or the VIN when the tag is blank or missing.
                vehicleVinTagCell.Text = (currentVehicle.Tag ?? "").Trim().Length > 0 ? currentVehicle.Tag.Trim() : currentVehicle.Vin.Trim();
                vehicleListSection.Clear();//once vehicle is chosen we clear the list of searched vehicles
            }
            catch (ArgumentOutOfRangeException)
            {
                DisplayAlert(resx.AppResources.ErrorText, "Please select a valid vehicle.", resx.AppResources.OKText);
            }
        }

        void loadVehicleDetailsSection()
        {
            vehicleDetailsSection.Title = "VEHICLE DETAILS";
            // Cleared first so repeated calls do not stack duplicate rows.
            vehicleDetailsSection.Clear();

            // A null odometer shows as 0. A parsed value is rounded to one decimal, so "12345.678"
            // shows as 12345.7. A non-numeric string also shows 0, because TryParse sets the out
            // value to 0 on failure.
            String vehicleOdometer = currentVehicle.Odometer ?? "0";
            double vehicleOdometerDouble = 0;

            if (Double.TryParse(vehicleOdometer, out vehicleOdometerDouble))
            {
                vehicleOdometerDouble = Math.Round(vehicleOdometerDouble, 1);
            }

            // Engine hours follow the same null, parse and rounding rules as the odometer.
            String totalEngineHour = currentVehicle.TotalEngineHour ?? "0";
            double totalEngineHourDouble = 0;

            if (Double.TryParse(totalEngineHour, out totalEngineHourDouble))
            {
                totalEngineHourDouble = Math.Round(totalEngineHourDouble, 1);
            }

            // Tag and VIN are shown but disabled, so the user cannot edit them here. They are
            // still sent back through saveVehicleDetails.
            tagEntryCell = new EntryCell
            {
                Text = currentVehicle.Tag ?? "",
                Label = "Tag/Name",
                Placeholder = "Tag/Name",
                HorizontalTextAlignment = TextAlignment.End,
                IsEnabled = false,
            };

            vinEntryCell = new EntryCell
            {
                Text = currentVehicle.Vin ?? "",
                Label = "Vin",
                Placeholder = "VIN",
                HorizontalTextAlignment = TextAlignment.End,
                IsEnabled = false,
            };

            // DoneEntry cells are used for the numeric fields; their Text is read back in
            // saveVehicleDetails.
            odometerEntryCell = new DoneEntry
            {
                Keyboard = Keyboard.Numeric,
                Text = vehicleOdometerDouble.ToString(),
                Label = "Odometer",
                Placeholder = "ex: 123456....",
                HorizontalTextAlignment = TextAlignment.End,
            };

            totalEngineHourEntryCell = new DoneEntry
            {
                Keyboard = Keyboard.Numeric,
                Text = totalEngineHourDouble.ToString(),
                Label = "Total Engine Hours",
                Placeholder = "ex: 123456....",
                HorizontalTextAlignment = TextAlignment.End,
            };

            yearEntryCell = new DoneEntry
            {
                Keyboard = Keyboard.Numeric,
                Text = currentVehicle.Year ?? "",
                Label = "Year",
                Placeholder = "ex: 2016....",
                HorizontalTextAlignment = TextAlignment.End,
            };

            makeEntryCell = new EntryCell
            {
                Text = currentVehicle.Make ?? "",
                Label = "Make",
                Placeholder = "ex: Ford....",
                HorizontalTextAlignment = TextAlignment.End,
            };

            modelEntryCell = new EntryCell
            {
                Text = currentVehicle.Model ?? "",
                Label = "Model",
                Placeholder = "ex: F250....",
                HorizontalTextAlignment = TextAlignment.End,
            };

            colorEntryCell = new EntryCell
            {
                Text = currentVehicle.Color ?? "",
                Label = "Color",
                Placeholder = "ex: White....",
                HorizontalTextAlignment = TextAlignment.End,
            };

            fuelTypePicker = new CustomPicker
            {
                Title = "Tap to select",
                HorizontalOptions = LayoutOptions.EndAndExpand,
            };

            foreach (String fuelType in fuelTypes)
            {
                fuelTypePicker.Items.Add(fuelType);
            }
            // Array.IndexOf returns -1 when FuelType is null or not an enum name, which leaves the
            // picker with no selection.
            fuelTypePicker.SelectedIndex = Array.IndexOf(fuelTypes, currentVehicle.FuelType);
            // Subscribed after the initial SelectedIndex is set, so only user changes write back.
            // The fuel type goes straight into currentVehicle and bypasses the validation in
            // saveVehicleDetails.
            fuelTypePicker.SelectedIndexChanged += (sender, args) =>
            {
                currentVehicle.FuelType = fuelTypePicker.Items[fuelTypePicker.SelectedIndex];
            };

            fuelTypePickerViewCell = new ViewCell
            {
                View = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(15,5,15,5),
                    Children =
                    {
                        new Label
                        {
                            Text = "Fuel Type",
                            VerticalTextAlignment = TextAlignment.Center,
                        },
                        fuelTypePicker
                    }
                }
            };

            // The cells are added in this order, which is the order they appear in the details
            // section.
            vehicleDetailsSection.Add(new List<Cell>
            {
                tagEntryCell,
                vinEntryCell,
                odometerEntryCell,
                totalEngineHourEntryCell,
                yearEntryCell,
                makeEntryCell,
                modelEntryCell,
                colorEntryCell,
                fuelTypePickerViewCell,
            });

        }

        async void saveVehicleDetails()
        {
            // Each entry pairs a label, a Vehicle property name, the cell text and a DataType for
            // validation. Fuel type is absent because its picker already writes to currentVehicle.
            var vehicleProperties = new List<JObject>();
            vehicleProperties.Add(AppHelper.SaveEntryCellDetailsAsJObject("Vehicle Tag", "Tag", tagEntryCell.Text.Trim(), Enumerations.DataType.Mixed));
            vehicleProperties.Add(AppHelper.SaveEntryCellDetailsAsJObject("Vehicle Vin", "Vin", vinEntryCell.Text.Trim(), Enumerations.DataType.TextAndNumber));
            vehicleProperties.Add(AppHelper.SaveEntryCellDetailsAsJObject("Odometer", "Odometer", odometerEntryCell.Text, Enumerations.DataType.NumberOnlyWithMaxLength));
            vehicleProperties.Add(AppHelper.SaveEntryCellDetailsAsJObject("Engine Hour", "TotalEngineHour", totalEngineHourEntryCell.Text, Enumerations.DataType.NumberOnly));
            vehicleProperties.Add(AppHelper.SaveEntryCellDetailsAsJObject("Year", "Year", yearEntryCell.Text, Enumerations.DataType.Year));
            vehicleProperties.Add(AppHelper.SaveEntryCellDetailsAsJObject("Vehicle Make", "Make", makeEntryCell.Text.Trim(), Enumerations.DataType.TextAndNumber));
            vehicleProperties.Add(AppHelper.SaveEntryCellDetailsAsJObject("Model", "Model", modelEntryCell.Text.Trim(), Enumerations.DataType.Mixed));
            vehicleProperties.Add(AppHelper.SaveEntryCellDetailsAsJObject("Color", "Color", colorEntryCell.Text.Trim(), Enumerations.DataType.TextOnly));

            // Validation and assignment to currentVehicle happen in one call. Any returned message
            // stops the save before conversion or upload.
            var invalidEntryCellMessages = AppHelper.ValidateAndAssignVehicleProperties(currentVehicle, vehicleProperties);
            if (invalidEntryCellMessages.Count != 0)
            {
                // Messages are joined with ", " to list every invalid field in one alert.
                String messages = String.Join(", ", invalidEntryCellMessages);
                Analytics.TrackEvent("Vehicle property entry cell has invalid format", null);
                DisplayAlert(resx.AppResources.ErrorText, "Invalid input format for: \n" + messages + "\n\n The vehicle details will not be updated.", resx.AppResources.OKText);
                return;
            }

            //Zero out the odometer if nothing is entered
            if (currentVehicle.Odometer.Trim().Length == 0)
            {
                currentVehicle.Odometer = "0";
            }

            if (currentVehicle.TotalEngineHour.Trim().Length == 0)
            {
                // Blank engine hours are stored as "0", like the odometer.
                currentVehicle.TotalEngineHour = "0";
            }

            //If the user is using metric, convert odometer back to miles on save
            //We also need the odometer saved in miles at this point to save to the controller as the controller speaks in miles.
            if (Settings.MeasurementSettings == Enumerations.SettingOptions.Metric.ToString())
            {
                // Converts the displayed kilometres back to miles, rounded to one decimal. A
                // converted value of 99.98 is stored as "100", since Math.Round gives 100.0.
                currentVehicle.Odometer = Math.Round(AppHelper.ConvertKilometersToMiles(Double.Parse(currentVehicle.Odometer)), 1).ToString();
            }

            //update vehicleOdometerInMiles as this is what is used if the user swaps measurements. This must be in Miles
            //so that we can properly convert onetime logic as we convert back and forth
            vehicleOdometerInMiles = currentVehicle.Odometer;

            // The saved session token is read from the app's Properties and appended to the update
            // URL.
            String savedToken = Application.Current.Properties[Enumerations.Properties.TokenId.ToString()] as String;

            try
            {
                // Posts the whole currentVehicle as JSON, including the fuel type set by the
                // picker.
                await InstallerApiClient.GetClient().Post(Util.updateVehicleUrl + savedToken,
                              new JsonContent<Vehicle>(currentVehicle));
            }
            catch (UnAuthorizedException)
            {
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("(Error) Save Vehicle Details Select Vehicle Exception: " + e.Message, null);
                DisplayAlert(resx.AppResources.ErrorText, "An unexpected error occurred, please retry your request.", resx.AppResources.OKText);
            }
        }

        #region xamarin ICommand implementation
        public bool CanExecute(object parameter)
        {
            // "Use" is enabled only while a vehicle is loaded. The currentVehicle setter raises
            // CanExecuteChanged so this is re-queried.
            return currentVehicle != null;
        }

        public void Execute(object parameter)
        {
            // Execute does not call CanExecute itself. It relies on the toolbar item staying
            // disabled while currentVehicle is null.
            if (VehicleSelected != null)
            {
                VehicleSelected(this, currentVehicle);
            }
        }
        #endregion
    }
}
