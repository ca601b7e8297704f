/*
 * Shows a searchable list of vehicles with pull-to-refresh and a Linked/Unlinked filter. On first
 * appearance it syncs the filter control to the display status. LoadVehicles then fetches that
 * status's list from the installer API, keeps it in `vehicles` and in a per-status cached copy,
 * and binds it to the list view. Typing filters the current `vehicles` in memory, while pressing
 * search queries the server and replaces `vehicles`. Switching the filter swaps in the matching
 * cache and triggers one extra load the first time. Refresh and filter-change handlers do nothing
 * until the first OnAppearing has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using BrameBex.Models;
using BrameBex.OBDELIA_Interfaces;
using BrameBex.Utils;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;

namespace BrameBex
{
    public partial class ListVehicles : ContentPage
    {
        /// <summary>
        /// `_appeared` becomes true once the first OnAppearing finishes. When hideLinkStatusFilter
        /// is true, the filter control is hidden on first appearance. loadedUnlinkList limits the
        /// filter handler's extra load to one, whichever segment triggers it.
        /// </summary>
        private bool _appeared, hideLinkStatusFilter, loadedUnlinkList;

        /// <summary>
        /// getFilterStatusString turns this into the status string sent to the server and compared
        /// to pick a cache; the filter handler sets it.
        /// </summary>
        private Enumerations.DisplayStatusType listDisplayStatus;

        /// <summary>
        /// Working list: local search filters it, and server search and LoadVehicles replace it.
        /// </summary>
        private List<Vehicle> vehicles = new List<Vehicle>();
        /// <summary>
        /// Last server result per status, replaced by LoadVehicles and read by
        /// useCachedVehicleList; an empty cache is never swapped in.
        /// </summary>
        private List<Vehicle> cachedLinkedVehicles = new List<Vehicle>();
        private List<Vehicle> cachedUnLinkedVehicles = new List<Vehicle>();
        public ListVehicles()
        {
            Util.SetCultureAndLanguage ();
            InitializeComponent();
            this.searchBar.Placeholder = resx.AppResources.SearchText;
            if (Xamarin.Forms.Device.OS == TargetPlatform.iOS)
            {
                // Item1 of the safe-area margins is used as top padding, and a reported 0 falls
                // back to 20.
                float topPadding = DependencyService.Get<ISafeMargins>().GetSafeAreaMargins().Item1;
                if (topPadding == 0)
                    topPadding = 20;
                this.Padding = new Thickness(0, topPadding, 0, 0);
            }

            // Each row binds Tag as its text and Detail as its detail line.
            DataTemplate dataTemplate = new DataTemplate(() =>
            {
                return new TextCell
                {
                    StyleId = "disclosure-indicator"
                };
            });

            dataTemplate.SetBinding(TextCell.TextProperty, "Tag");
            dataTemplate.SetBinding(TextCell.DetailProperty, "Detail");

            vehicleListView.ItemTemplate = dataTemplate;
            vehicleListView.ItemsSource = this.vehicles;
            this.vehicleListView.IsPullToRefreshEnabled = true;
            this.vehicleListView.Refreshing += RefreshList;
            this.searchBar.SearchButtonPressed += searchServerVehicles;
        }

        protected override void OnAppearing ()
        {
            base.OnAppearing ();


            // Rebinding a copy of the full `vehicles` list on every appearance drops any local
            // search filtering shown in the list, though the search text stays.
            vehicleListView.ItemsSource = this.vehicles.ToList ();

            if (!this._appeared) {
                    
                NavigationPage.SetHasNavigationBar (this, false);

                // `_appeared` is still false here, so any ValueChanged raised by setting the
                // filter is ignored by vehicleLinkFilter_ValueChanged.
                setLinkStatusFilter ();

                if (this.hideLinkStatusFilter)
                    vehicleLinkFilter.IsVisible = false;


                // LoadVehicles returns at its first await, so `_appeared` is set before the
                // fetched list arrives.
                this.LoadVehicles();
                this._appeared = true;
            }
        }

        public void VehicleSelected(object sender, ItemTappedEventArgs e) {
            this.Navigation.PushAsync(new SetUpVehicle((Vehicle)e.Item));
            // Clearing the selection right after the unawaited push removes the row highlight.
            vehicleListView.SelectedItem = null;
        }

        public void RefreshList(object sender, EventArgs e) {

            // Pull-to-refresh before the first load is ignored.
            if (!this._appeared) return;

            if (!string.IsNullOrEmpty(searchBar.Text)) {
                searchServerVehicles(sender, e);
            } else {
                this.LoadVehicles();
            }

            // Both calls above are async void, so the refresh indicator ends as soon as they
            // start, not when their data arrives.
            vehicleListView.EndRefresh();
        }

        /// <summary>
        /// Clears the search text and selects the segment matching listDisplayStatus; ShowAll or
        /// any other status leaves the selection unchanged.
        /// </summary>
        void setLinkStatusFilter() {
            if (vehicleLinkFilter.IsVisible) {
                this.searchBar.Text = "";

                if (listDisplayStatus == Enumerations.DisplayStatusType.ShowLinked) {
                    vehicleLinkFilter.SelectedValue = "Linked";
                } else if (listDisplayStatus == Enumerations.DisplayStatusType.ShowUnlinked) {
                    vehicleLinkFilter.SelectedValue = "Unlinked";
                }
            }
        }

        void OnSearchBarTextChanged(object sender, TextChangedEventArgs args) {

            // Filtering runs on every keystroke against `vehicles`, which after a server search
            // holds the server results.
            searchLocalVehicles();

            // Clearing the text restores a cache: "Unlinked" uses the unlinked one, and "Linked",
            // "All" and "" all use the linked one.
            if (string.IsNullOrEmpty(args.NewTextValue)) {
                string currentDisplayStatus = getFilterStatusString();
                if (currentDisplayStatus.Equals("Unlinked")) {
                    useCachedVehicleList(cachedUnLinkedVehicles);
                } else {
                    useCachedVehicleList(cachedLinkedVehicles);
                }
            }
        }

        void searchLocalVehicles() {

            // Empty text becomes "", which every value contains, so the whole list shows. Tag and
            // Id are null-coalesced, but Vin is lowercased directly.
            var searchBarText = string.IsNullOrEmpty(searchBar.Text) ? "" : searchBar.Text.ToLower();
            vehicleListView.ItemsSource = vehicles.Where(v => (v.Tag ?? "").ToLower().Contains(searchBarText) || v.Vin.ToLower().Contains(searchBarText) || (v.Id ?? "").ToLower().Contains(searchBarText)).ToList();
        }

        private async void searchServerVehicles(object sender, EventArgs ev) {

            // Empty search text makes this a no-op, including the spinner.
            if (!string.IsNullOrEmpty (searchBar.Text)) {

                loadingSpinner.IsRunning = true;
                loadingSpinner.IsVisible = true;

                try {
                    InstallerApiClient api = InstallerApiClient.GetClient ();

                    var findVehicleUrl = Util.FindVehiclesUrl (searchBar.Text.ToLower(), getFilterStatusString());

                    var newVehicles = await api.Get<List<Vehicle>> (findVehicleUrl);
                    // Sorts by Tag, falling back to Model when Tag is null; a vehicle with Tag
                    // null and Model "Van" sorts as "Van".
                    newVehicles = newVehicles.OrderBy(o=>o.Tag??o.Model).ToList();
                    // Results replace `vehicles` but not the caches, so clearing the search later
                    // goes back to the cached status list.
                    this.vehicles = newVehicles;

                    if (vehicles.Count == 0) {
                        DisplayAlert(resx.AppResources.Warning, "No matching vehicles found. Please retry your search..", resx.AppResources.OKText);
                    }

                    vehicleListView.ItemsSource = vehicles;
                } catch (UnAuthorizedException) {
                    // Do nothing
                } catch (Exception ex) {
                    Analytics.TrackEvent("(Error) Search Server Vehicles Failed: " + ex.Message);
                    DisplayAlert (resx.AppResources.ErrorText, "An unexpected error occurred, please retry your request.", resx.AppResources.OKText);
                }
                loadingSpinner.IsRunning = false;
                loadingSpinner.IsVisible = false;
            }
        }

        void vehicleLinkFilter_ValueChanged(object sender, EventArgs e) {
            if (this._appeared)
            {
                // Compared case-insensitively with "linked"; any other segment value is treated as
                // unlinked.
                if (((Controls.SegmentedControl)sender).SelectedValue.ToLower () == "linked") {
                    listDisplayStatus = Enumerations.DisplayStatusType.ShowLinked;
                    this.useCachedVehicleList(cachedLinkedVehicles);
                } else {
                    listDisplayStatus = Enumerations.DisplayStatusType.ShowUnlinked;
                    this.useCachedVehicleList(cachedUnLinkedVehicles);
                }


                // While a load is running, the extra load is skipped and the flag stays false, so
                // a later filter change can still trigger it.
                var needRefreshUnlinkList = (!loadedUnlinkList && !loadingSpinner.IsRunning);
                if (needRefreshUnlinkList)
                {
                    loadedUnlinkList = true;
                    this.LoadVehicles();
                }
            }
        }

        void useCachedVehicleList(List<Vehicle> cachedList) {
            // The swap is skipped with search text present or an empty cache, so the list keeps
            // whatever it showed; `vehicles` receives a copy of the cache.
            if (cachedList.Count != 0 && string.IsNullOrEmpty(searchBar.Text))
            {
                vehicles = cachedList.ToList();
                vehicleListView.ItemsSource = vehicles;
            }
        }

        /// <summary>
        /// Any status other than the three cases returns "".
        /// </summary>
        string getFilterStatusString() {
            var displayStatus = "";

            switch (listDisplayStatus) {
            case (Enumerations.DisplayStatusType.ShowLinked):
                displayStatus = "Linked";
                break;
            case (Enumerations.DisplayStatusType.ShowUnlinked):
                displayStatus = "Unlinked";
                break;
            case (Enumerations.DisplayStatusType.ShowAll):
                displayStatus = "All";
                break;
            }

            return displayStatus;
        }

        public async void LoadVehicles () {

            // During pull-to-refresh the old rows stay and the spinner stays hidden; otherwise the
            // list is cleared and the spinner shown.
            if (!this.vehicleListView.IsRefreshing) {
                loadingSpinner.IsRunning = true;
                loadingSpinner.IsVisible = true;
                this.vehicleListView.ItemsSource = new List<Vehicle>();
            }
            // Only the string "true" allows loading; sign-in stores every permission by its name.
            var canListInstalledVehicles = (App.Current.Properties[Permission.CanListVehicles.ToString()] as string);
            // The status is read before the await, so the result is cached under the status that
            // was requested even if the filter changes meanwhile.
            var vehicleStatus = this.getFilterStatusString();
            if (canListInstalledVehicles == "true") {
                try {

                    InstallerApiClient api = InstallerApiClient.GetClient ();
                    var getVehicleUrl = Util.GetVehiclesUrl (vehicleStatus);
                    var newVehicles = await api.Get<List<Vehicle>> (getVehicleUrl);

                    vehicles = newVehicles;

                    // Get the cached lists ready to use
                    if ("Unlinked".Equals (vehicleStatus)) {

                        // Only this copy is sorted, and the displayed `vehicles` keeps the server
                        // order. Null Ids come first, so Ids [null, "B", "A"] become [null, "A",
                        // "B"].
                        cachedUnLinkedVehicles = vehicles.ToList ();
                        cachedUnLinkedVehicles.Sort (
                            (Vehicle v1, Vehicle v2) => {

                                if (v1.Id == null && v2.Id == null) {
                                    return 0;
                                } else if (v1.Id == null) {
                                    return -1;
                                } else if (v2.Id == null) {
                                    return 1;
                                } else {
                                    return v1.Id.CompareTo (v2.Id);
                                }
                            }
                        );

                        // Setting the segment keeps the filter in step with what was loaded; "All"
                        // and "" fall into the Linked branch and cache.
                        vehicleLinkFilter.SelectedValue = "Unlinked";
                    } else {

                        cachedLinkedVehicles = vehicles.ToList ();
                        vehicleLinkFilter.SelectedValue = "Linked";
                    }

                    this.vehicleListView.ItemsSource = vehicles;

                    loadingSpinner.IsRunning = false;
                    loadingSpinner.IsVisible = false;

                } catch (System.Threading.Tasks.TaskCanceledException) {
                    loadingSpinner.IsRunning = false;
                    loadingSpinner.IsVisible = false;

                    Analytics.TrackEvent ("A task was canceled (timeout) when trying to filter Link/Unlink vehicles");

                } catch (UnAuthorizedException) {
                    loadingSpinner.IsRunning = false;
                    loadingSpinner.IsVisible = false;
                } catch (Exception ex) {
                    loadingSpinner.IsRunning = false;
                    loadingSpinner.IsVisible = false;

                    Analytics.TrackEvent ("(Error) Link/Unlink filter vehicles failed: " + ex.Message);
                    // Messages containing "400" get persistErrorMessage appended after a comma.
                    DisplayAlert (resx.AppResources.ErrorText, (ex.Message ?? "") + (ex.Message.Contains ("400") ? ", " + resx.AppResources.persistErrorMessage : ""), resx.AppResources.OKText);
                }
            } else {
                // Permission denial shows the description with an OK button and no title.
                DisplayAlert (null, resx.AppResources.PermissionDescText, resx.AppResources.OKText);
            }
        }

    }
}
