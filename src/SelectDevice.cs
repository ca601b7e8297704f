/*
 * Lets an installer find a device by a typed or scanned serial number, shows its details and model
 * configuration, and then moves on to linking it with a vehicle. search calls searchForDevice,
 * which queries the installer API. A device linked to a unit is rejected if it appears in that
 * unit's install records; otherwise its vehicle is loaded and Execute runs at once. The page is
 * itself the ICommand behind the Next toolbar item, and CanExecute depends on foundDevice, so each
 * change to that field is followed by raising CanExecuteChanged. Execute pushes SelectVehicle, and
 * that page's VehicleSelected event leads on to ConfigureDevice.
 */
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using BrameBex.Controls;
using BrameBex.Events;
using BrameBex.Models;
using BrameBex.resx;
using BrameBex.Utils;
using Xamarin.Forms.Xaml;

using Xamarin.Forms;

namespace BrameBex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectDevice : ContentPage_WithLeftToolBarItem, ICommand
    {
        /// <summary>
        /// Set by searchForDevice and cleared by clearSelections or a rejected search; drives
        /// CanExecute and is passed on to SelectVehicle and ConfigureDevice.
        /// </summary>
        private BrameBex.Models.Device foundDevice;
        /// <summary>
        /// Vehicle the found device is already linked to; Execute uses it only when no vehicle was
        /// chosen beforehand.
        /// </summary>
        private Vehicle linkedVehicle;
        /// <summary>
        /// Vehicle chosen before the search, either passed to a constructor or received from the
        /// Dashboard message; in Execute it takes precedence over linkedVehicle.
        /// </summary>
        private Vehicle selectedVehicle;
        private Enumerations.ScanPurpose scanPurpose;

        /// <summary>
        /// Fetched per found device; loadDeviceDetails reads MaxNumInputs and DiagnosticCapable
        /// from it, and ConfigureDevice receives it.
        /// </summary>
        private ModelConfiguration _modelConfig;
        public event EventHandler CanExecuteChanged;

        public SelectDevice(Enumerations.ScanPurpose _scanPurpose)
        {
            Util.SetCultureAndLanguage();

            addToolBarItems();
            InitializeComponent();

            scanPurpose = _scanPurpose;

            //Callback from dashboard if someone selected a vehicle from the unlinked list
            MessagingCenter.Subscribe<Dashboard, Vehicle>(this, Enumerations.Event.UnLinkedVehicleSelected.ToString(), (sender, selectedVehicle) =>
           {
               // The lambda parameter shadows the field, so this.selectedVehicle is the stored
               // one. A different vehicle arriving while one is held pops the navigation stack to
               // root first; the first message, or one with the same Id, is simply stored.
               if(this.selectedVehicle != null && this.selectedVehicle.Id != selectedVehicle.Id)
               {
                   Navigation.PopToRootAsync();
               }
               this.selectedVehicle = selectedVehicle;
            });

        }

        public SelectDevice(Enumerations.ScanPurpose _scanPurpose, string searchValue, Vehicle selectedVehicle = null)
        {
            Util.SetCultureAndLanguage();

            addToolBarItems();
            InitializeComponent();
            scanPurpose = _scanPurpose;
            this.selectedVehicle = selectedVehicle;
            // A searchValue that parses as a Guid is ignored and the field stays empty. A null
            // value fails TryParse and sets the text to null, and search then does nothing.
            if (!Guid.TryParse(searchValue, out _))
            {
                serialNumberCell.Text = searchValue;
                search();
            }
        }

        //Used by creating a new vehicle to link
        public SelectDevice(Vehicle selectedVehicle)
        {
            Util.SetCultureAndLanguage();

            addToolBarItems();
            InitializeComponent();
            scanPurpose = Enumerations.ScanPurpose.NewInstall;
            this.selectedVehicle = selectedVehicle;
        }


        void addToolBarItems()
        {
            // Using the page itself as the Command ties the item's enabled state to CanExecute and
            // makes a tap call Execute.
            ToolbarItems.Add(new ToolbarItem
            {
                Text = "Next",
                Order = ToolbarItemOrder.Secondary,
                Command = this,
                Priority = 0
            });
        }

        /// <summary>
        /// The scan page is wrapped in a NavigationPage so its toolbar items appear while it is
        /// shown modally. Both handlers are attached before the push. A result closes the modal,
        /// puts the text into the serial field and runs search, so scanned values follow the same
        /// length rule as typed ones. Failures in building or pushing the page end in a generic
        /// alert.
        /// </summary>
        public async void openCamera(object sender, EventArgs e)
        {

            try
            {
                // Setting Scanning starts the camera as soon as the page exists;
                // PreparToolbarItems adds ReFocus and, on iOS, Close.
                ScanBarCodePage scanBarCodePage = new ScanBarCodePage() { Scanning = true };
                scanBarCodePage.PreparToolbarItems();
                NavigationPage scanBarCodeNavigationPage = new NavigationPage(scanBarCodePage);

                Analytics.TrackEvent("User opened scan barcode camera");

                scanBarCodePage.OnCloseScanPage += (senderClass, args) =>
                {
                    Navigation.PopModalAsync();

                };

                scanBarCodePage.OnScanResult += (senderClass, result) =>
                {
                    Navigation.PopModalAsync();

                    this.serialNumberCell.Text = result.Value;
                    search();
                    
                    Analytics.TrackEvent("User scanned successfully");

                };

                await Navigation.PushModalAsync(scanBarCodeNavigationPage);
            }
            catch (Exception ex)
            {
                Analytics.TrackEvent("(Error) Exception occured when open scan bar code camera" + ex.Message);
                await DisplayAlert("Error", "An unexpected error occured. Please try again later", "Ok");
            }
        }

        void searchButton_Clicked(object sender, EventArgs e)
        {
            search();
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();

        }

        private void search()
        {
            // After a successful load the section holds five cells, so earlier results, along with
            // foundDevice and linkedVehicle, are dropped before a new lookup.
            if (selectedDeviceDetailsTableSection.Count > 1)
            {
                clearSelections();
            }

            // Only trimmed input longer than four characters is looked up: "12345" searches, while
            // " 1234 " trims to four and does nothing.
            if (serialNumberCell.Text != null && serialNumberCell.Text.Trim().Length > 4)
                searchForDevice(serialNumberCell.Text.Trim());
        }

        private void clearSelections()
        {
            foundDevice = null;
            linkedVehicle = null;
            // foundDevice is already null here, so this notification makes the Next item disabled.
            CanExecuteChanged?.Invoke(this, null);

            deviceGuideTableSection.Clear();
            selectedDeviceDetailsTableSection.Clear();
        }

        /// <summary>
        /// Declared async void, so search returns before the lookup finishes, and every failure has
        /// to be handled inside this method.
        /// </summary>
        private async void searchForDevice(string serialNumber)
        {
            var installerId = Application.Current.Properties[Enumerations.Properties.TokenId.ToString()] as string;

            Analytics.TrackEvent("Search for device");
           
            try
            {
                // The request path is the device search base, then the serial number, then the
                // installer id taken from the TokenId property.
                var url = Util.getDeviceSearchUrl + "/" + serialNumber + "/" + installerId;

                var client = InstallerApiClient.GetClient();
                foundDevice = await client.Get<Models.Device>(url);

                // A positive LinkedUnitID means the device already belongs to a unit; null or zero
                // takes the unlinked path below.
                if (foundDevice.LinkedUnitID != null && foundDevice.LinkedUnitID > 0)
                {
                    url = Util.getVehicleInstallRecords + $"/{foundDevice.LinkedUnitID}/{installerId}";

                    var devices = await client.Get<IEnumerable<InstallService>>(url);

                    foreach (var device in devices)
                    {
                        //the device that was found under this vehicle is part of an install service, so don't allow the user to select it, they might want to uninstall it first.
                        if (device.SerialNumber.ToLower() == foundDevice.SerialNumber.ToLower())
                        {
                            // The serial numbers are compared case-insensitively through ToLower.
                            // The alert is not awaited, so clearing and returning happen while it
                            // is still showing.
                            DisplayAlert(AppResources.ErrorText, "Device is already Installed. Please select another device or uninstall this one before continuing.", AppResources.OKText);
                            foundDevice = null;
                            clearSelections();
                            Analytics.TrackEvent("(Error) Search for device: Linked Device Found");
                            return;
                        }
                    }

                    url = Util.GetVehicleUrl + $"/{foundDevice.LinkedUnitID}/{installerId}";
                    linkedVehicle = await client.Get<Vehicle>(url);

                    Analytics.TrackEvent("Search for device: Linked but not installed device found");

                    _modelConfig = await AppHelper.GetModelConfigurations(foundDevice.Id);
                    loadDeviceDetails();
                    // Execute is called directly here, bypassing CanExecute, which returns false
                    // for a linked device. A linked but not installed device therefore goes
                    // straight to SelectVehicle, with linkedVehicle unless a vehicle was already
                    // selected. loadDeviceDetails is not awaited, so guide loading may still be
                    // running.
                    this.Execute(null);
                    return;
                }

                Analytics.TrackEvent("Search for device: Unlinked device found");

                // For an unlinked device, the CanExecuteChanged raised inside loadDeviceDetails is
                // what enables Next.
                _modelConfig = await AppHelper.GetModelConfigurations(foundDevice.Id);
                loadDeviceDetails();
            }
            catch (UnAuthorizedException) { }
            catch (HttpRequestException ex)
            {
                // Only HTTP failures tell the user anything; unauthorized errors are ignored, and
                // cancellations and other exceptions are only tracked.
                Analytics.TrackEvent("(Error) Search For Device Failed Exception: " + ex.Message);
                DisplayAlert(AppResources.ErrorText, "Unable to find device please confirm the serial number and try again.", AppResources.OKText);
            }
            catch (TaskCanceledException)
            {
                Analytics.TrackEvent("A task was canceled (timeout) when trying to search for a device");

            }
            catch(Exception ex)
            {
                Analytics.TrackEvent("An error occurred when trying to search for a device " + ex.Message);
            }           
        }

        void ScanBarcodeCell_Tapped(object sender, EventArgs e)
        {            
        }

        void getInformationLabel_Tapped()
        {

        }

        /// <summary>
        /// Clears any old details, then adds three cells built from foundDevice and two built from
        /// _modelConfig. A null DeviceTypeName, serial number or _modelConfig throws, and the catch
        /// below turns that into a generic alert.
        /// </summary>
        private async void loadDeviceDetails()
        {
            try
            {
                if (selectedDeviceDetailsTableSection.Count > 1)
                {
                    selectedDeviceDetailsTableSection.Clear();
                }
                var deviceTypeCell = new TextCell()
                {
                    Text = "Type",
                    Detail = foundDevice.DeviceType.ToString(),
                    DetailColor = Color.FromHex("#959599"),
                    StyleId = "detail1"
                };
                var deviceTypeNameCell = new TextCell()
                {
                    Text = "Model",
                    Detail = foundDevice.DeviceTypeName.ToString(),
                    DetailColor = Color.FromHex("#959599"),
                    StyleId = "detail1"
                };
                // This local shadows the page's serialNumberCell entry field inside this method
                // only.
                var serialNumberCell = new TextCell()
                {
                    Text = "Serial",
                    Detail = foundDevice.SerialNumber.ToString(),
                    DetailColor = Color.FromHex("#959599"),
                    StyleId = "detail1"
                };
                selectedDeviceDetailsTableSection.Add(deviceTypeCell);
                selectedDeviceDetailsTableSection.Add(deviceTypeNameCell);
                selectedDeviceDetailsTableSection.Add(serialNumberCell);

                var deviceMaxInputsCell = new TextCell()
                {
                    Text = AppResources.MaximumInputsText,
                    StyleId = "detail1",
                    Detail = _modelConfig.MaxNumInputs.ToString(),
                };
                var deviceDiagnosticCapableCell = new TextCell()
                {
                    Text = AppResources.DiagnosticsCapableText,
                    StyleId = "detail1",
                    Detail = _modelConfig.DiagnosticCapable.ToString(),
                };
                selectedDeviceDetailsTableSection.Add(deviceMaxInputsCell);
                selectedDeviceDetailsTableSection.Add(deviceDiagnosticCapableCell);


                //Handle to fire can execute event off of search.
                CanExecuteChanged?.Invoke(this, null);

                // Guides are fetched after the details are shown and Next has been notified, so a
                // failed guide lookup leaves the device still selectable.
                await GetDeviceGuides(foundDevice.DeviceTypeName);

            }
            catch (Exception ex)
            {
                Analytics.TrackEvent("(Error) Load Device Details in Select Device Exception: " + ex.Message);
                DisplayAlert(AppResources.ErrorText, "An error occurred, please try again.\nIf the problem persists, contact support.", AppResources.OKText);

            }

        }

        /// <summary>
        /// Skipped for a null or empty type name. It searches for guides by the model name
        /// AppHelper derives, adds a single cell only when at least one guide is returned, and only
        /// logs failures.
        /// </summary>
        private async Task GetDeviceGuides(string deviceTypeName)
        {

            if (!string.IsNullOrEmpty(deviceTypeName))
            {

                try
                {
                    var guides = await DozukiApiClient.SearchForGuides(AppHelper.GetDeviceModelName(deviceTypeName));
                    if (guides.Count > 0)
                    {

                        var viewDeviceGuideCell = new TextCell_WithLeftAlignIcon()
                        {
                            Text = "View Device Guides",
                            ImageFileName = "GuideLine"
                        };
                        viewDeviceGuideCell.Tapped += (s, e) =>
                        {
                            Analytics.TrackEvent("User is viewing device guides from Install page");
                            
                            // The tap handler captures this search's guides list, so the list it
                            // opens is the one found here.
                            Navigation.PushAsync(new ListDeviceGuides(false, guides));
                        };

                        deviceGuideTableSection.Add(viewDeviceGuideCell);

                    }
                }
                catch (DozukiRequestFailedException ex)
                {
                    Analytics.TrackEvent("Failed request when trying to get Dozuki guides" + ex.Message);
                    return;
                }
                catch(Exception ex)
                {
                    Analytics.TrackEvent("Exception occurred when trying to get Dozuki guides" + ex.Message);

                }



            }
        }

        /// <summary>
        /// Example: no found device gives false; LinkedUnitID null or 0 gives true; a LinkedUnitID
        /// of 42 gives false.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            if (foundDevice != null)
            {

                // Next is enabled only for a found device that the search treats as unlinked:
                // a LinkedUnitID that is null or zero.
                return (foundDevice.LinkedUnitID ?? 0) <= 0;
            }
            return false;
        }

        public void Execute(object parameter)
        {
            try
            {
                SelectVehicle selectVehiclePage;
                // Order of choice: a preselected vehicle first, then the vehicle the device is
                // linked to, then no vehicle.
                if (selectedVehicle != null)
                {
                    Analytics.TrackEvent("User is attempting to Link with a selected vehicle from Unlinked list");

                    selectVehiclePage = new SelectVehicle(foundDevice, selectedVehicle, scanPurpose);
                }
                else
                {
                    Analytics.TrackEvent("User is attempting to Link with Install tab");

                    selectVehiclePage = new SelectVehicle(foundDevice, scanPurpose);

                    // The page built without a vehicle is replaced when a linked vehicle exists.
                    if (linkedVehicle != null)
                    {
                        selectVehiclePage = new SelectVehicle(foundDevice, linkedVehicle, scanPurpose);
                    }
                }
                // Choosing a vehicle continues to ConfigureDevice. Errors from building or pushing
                // the page are caught below and shown as a generic alert.
                selectVehiclePage.VehicleSelected += SelectVehicle_VehicleSelected;
                Navigation.PushAsync(selectVehiclePage);
            }
            catch(Exception ex)
            {
                Analytics.TrackEvent("(Error) Exception occured when trying to move to Select Vehicle: " + ex.Message);
                DisplayAlert(AppResources.ErrorText, "An error occurred, please try again.\nIf the problem persists, contact support.", AppResources.OKText);
            }

        }

        private void SelectVehicle_VehicleSelected(object sender, Vehicle e)
        {
            // Reads foundDevice and _modelConfig at the moment of selection, so a search started
            // in between would change what is passed on.
            Navigation.PushAsync(new ConfigureDevice(foundDevice, e, _modelConfig, scanPurpose));
        }
    }
}
