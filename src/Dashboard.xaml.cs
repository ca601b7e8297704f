/*
 * Builds the app's main tabbed screen from four navigation tabs: a vehicle list, new install, swap
 * and more. The install and swap tabs act as launchers. Selecting one jumps back to the list and
 * opens the QR scanner for that purpose. SwitchToInstallPage instead moves to the install tab with
 * a chosen vehicle and broadcasts that vehicle. An expired-token message from InstallerApiClient
 * clears app data and returns to AppLaunch.
 */
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using BrameBex.Models;
using BrameBex.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrameBex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Dashboard : TabbedPage
    {
        public Page ListVehicles;
        public Page NewInstall;
        public Page More;
        public Page Swap;
        // The vehicle that SwitchToInstallPage was given, for the scan that follows.
        public Vehicle SelectedVehicle;

        public Dashboard()
        {
            // Runs before the resource lookups below, so tab titles follow the chosen culture.
            Util.SetCultureAndLanguage();

            InitializeComponent();

            Effects.Add(Effect.Resolve("Xamarin.TabbedPageLimit"));
            ListVehicles = new NavigationPage(new ListVehicles())
            {
                Title = resx.AppResources.List,
                Icon = "Vehicles.png"
            };
            NewInstall = new NavigationPage(new SelectDevice(Enumerations.ScanPurpose.NewInstall))
            {
                Title = resx.AppResources.NewInstallTab,
                Icon = "Install.png"
            };
            Swap= new NavigationPage(new SelectDevice(Enumerations.ScanPurpose.Swap))
            {
                Title = resx.AppResources.swapLabelText,
                Icon = "Swap.png"
            };
            More = new NavigationPage(new More())
            {
                Title= resx.AppResources.MoreTab,
                Icon = "More.png"
            };
            
            // The order of these adds is the tab order shown to the user.
            Children.Add(ListVehicles);
            Children.Add(NewInstall);
            Children.Add(Swap);
            Children.Add(More);

            // On token expiry, stored data is deleted and the timeout flag is set before AppLaunch
            // replaces the whole tabbed page, so the flag is already set when it appears.
            MessagingCenter.Subscribe<InstallerApiClient>(this, Enumerations.Event.TokenExpired.ToString(), (sender) => 
            {
                Analytics.TrackEvent("Token expired. Log out the user", null);
                AppHelper.DeleteAppData();
                AppLaunch.Instance.DisplayTimeOutMessage = true;

                App.Current.MainPage = AppLaunch.Instance;
            });
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
		}


		// Open the QR code scanner when the install or swap tab is selected
		public async void OnCurrentPageChanged(object o, EventArgs e)
        {
            // A tab chosen by hand carries no vehicle.
            SelectedVehicle = null;
            // if new install page
            if (CurrentPage == NewInstall)
            {
                // Returning to the list first keeps this tab from staying visible. The scanner
                // then opens with the matching purpose.
                CurrentPage = ListVehicles;
                DependencyService.Get<OpenScanItInterface>().OpenScanner(Enumerations.CameraScanType.QRCode, Enumerations.ScanPurpose.NewInstall);
            }
            else if(CurrentPage == Swap)
            {
                CurrentPage = ListVehicles;
                DependencyService.Get<OpenScanItInterface>().OpenScanner(Enumerations.CameraScanType.QRCode, Enumerations.ScanPurpose.Swap);
            }
        }
        
        public void SwitchToInstallPage(Vehicle selectedVehicle)
        {
            CurrentPage = NewInstall;
            // Set after the tab switch, so a reset made while the page changes does not clear it.
            SelectedVehicle = selectedVehicle;


            // Subscribers to UnLinkedVehicleSelected receive this Dashboard as sender and the
            // vehicle as argument.
            MessagingCenter.Send(this, Enumerations.Event.UnLinkedVehicleSelected.ToString(), selectedVehicle);
        }

    }

}
