/*
 * Drives the install flow end to end through the AppTest helpers. A tab's scanner leads to
 * SelectDevice, and Next or a device already on a vehicle leads to SelectVehicle. Use then opens
 * ConfigureDevice, and Link, Swap or Confirm ends on TestHardware before Done returns to the
 * Dashboard. The later tests also read back what the service stored, through Vehicle and Get. The
 * private helpers bundle the repeated steps, so each test names only the tab, serial, vehicle and
 * inputs that differ.
 */
using System;
using System.Linq;
using BrameBex.Host;
using BrameBex.Models;
using BrameBex.resx;
using Xamarin.Forms;
using Xunit;

namespace BrameBex.Tests
{
    public class InstallTests : AppTest
    {
        /// <summary>Signs in, opens the tab's scanner and scans the serial.</summary>
        static void ScanFromTab(int tab, string serial)
        {
            SignIn();
            Platform.SelectTab(tab);
            // Tab 1 sets the scanner up for a new install, and any other tab passed here sets it
            // up for a swap; the tests pass 1 and 2.
            Assert.Equal(tab == 1 ? Enumerations.ScanPurpose.NewInstall : Enumerations.ScanPurpose.Swap, Platform.ScannerPurpose);
            Assert.IsType<ListVehicles>(Shown);
            // The scan must be accepted and must reach SelectDevice, even for a short serial such
            // as "1234".
            Assert.True(Platform.Scan(serial));
            Assert.IsType<SelectDevice>(Shown);
        }

        /// <summary>
        /// Takes the first cell of the named table section as a ViewCell and returns the Picker
        /// inside it, reading it on the UI thread.
        /// </summary>
        static Picker PickerIn(string sectionName) => Platform.Invoke(() => (Picker)((ViewCell)Named<TableSection>(sectionName)[0]).View);

        /// <summary>
        /// Checks that opening the Input 1 page raised no alert, then picks the named input and
        /// adds it.
        /// </summary>
        static void AddInput(string name)
        {
            var alerts = Platform.Alerts.Count;
            Tap("Add Input");
            Assert.Equal(AppResources.Input + " 1", Shown.Title);
            Assert.Equal(alerts, Platform.Alerts.Count);
            Tap(name);
            Tap("Add");
        }

        /// <summary>
        /// Both executions of the command run in one UI-thread call, so the second runs before the
        /// page can pop; RunUntilIdle then lets the queued work finish.
        /// </summary>
        static void TapTwiceBeforeThePagePops(string toolbarText)
        {
            var item = (ToolbarItem)Find(toolbarText);
            Platform.Invoke(() => { item.Command.Execute(null); item.Command.Execute(null); });
            Platform.RunUntilIdle();
        }

        /// <summary>
        /// Only the start of the QA URL is checked, because it ends with the session token. Done
        /// must make the Dashboard the main page and leave the vehicle list showing.
        /// </summary>
        void AssertTestHardwareThenDashboard(string vehicleId)
        {
            Assert.IsType<TestHardware>(Shown);
            Assert.StartsWith($"{BaseUrl}/qa/{vehicleId}/sessionId/", ((UrlWebViewSource)Named<WebView>("qaWebView").Source).Url);
            Tap("Done");
            Assert.IsType<Dashboard>(Platform.Invoke(() => Application.Current.MainPage));
            Assert.IsType<ListVehicles>(Shown);
        }

        [Fact]
        public void TheDeviceSearchIgnoresShortSerialsAndRefusesUnknownAndInstalledDevices()
        {
            ScanFromTab(1, "TR4A0002");
            Assert.NotNull(Find("Model"));
            Assert.True(((ToolbarItem)Find("Next")).IsEnabled);

            var alerts = Platform.Alerts.Count;
            // A short serial, here padded with spaces, clears the device that was found and
            // disables Next without raising an alert.
            Type("serialNumberCell", " 1234 ");
            Assert.Null(Find("Model"));
            Assert.False(((ToolbarItem)Find("Next")).IsEnabled);
            Assert.Equal(alerts, Platform.Alerts.Count);

            Type("serialNumberCell", "NOSUCH99");
            Assert.Equal("Unable to find device please confirm the serial number and try again.", LastAlert);
            Type("serialNumberCell", "TR4A0001");
            Assert.StartsWith("Device is already Installed.", LastAlert);

            // Lower-case input still finds TR4A0006. That device already has a vehicle, so the
            // flow goes straight to SelectVehicle with CRANE-7 filled in.
            Type("serialNumberCell", "tr4a0006");
            Assert.IsType<SelectVehicle>(Shown);
            Assert.Equal("CRANE-7", Named<EntryCell>("vehicleVinTagCell").Text);
        }

        [Fact]
        public void TheScanBarcodeCellFillsTheSerialAndSearches()
        {
            // The four-digit serial finds no device, so the barcode cell scans the real one; the
            // result fills both the entry and the Serial detail.
            ScanFromTab(1, "1234");
            Tap("Scan Barcode");
            Assert.IsType<ScanBarCodePage>(Shown);
            Assert.True(Platform.Scan("TR4A0002"));
            Assert.IsType<SelectDevice>(Shown);
            Assert.Equal("TR4A0002", Named<EntryCell>("serialNumberCell").Text);
            Assert.Equal("TR4A0002", ((TextCell)Find("Serial")).Detail);
        }

        [Fact]
        public void SelectVehicleOffersAPickerRefusesLinkedVehiclesAndSavesOnLeaving()
        {
            ScanFromTab(1, "TR4A0002");
            Tap("Next");
            Assert.IsType<SelectVehicle>(Shown);
            // The field starts with the vehicle found for this device.
            Assert.Equal("Veh TR4A0002", Named<EntryCell>("vehicleVinTagCell").Text);

            // The first empty result after the device's own search only clears the field.
            Type("vehicleVinTagCell", "truck-101");
            Assert.Equal("", Named<EntryCell>("vehicleVinTagCell").Text);
            // Only the second identical search raises the not-found alert.
            Type("vehicleVinTagCell", "truck-101");
            Assert.Equal("Vehicle Not Found. Recheck Tag / VIN Number", LastAlert);

            Type("vehicleVinTagCell", "2os0van");
            // A partial VIN fills the picker with several matches, and index 3 picks the one with
            // this full VIN.
            Platform.Pick(PickerIn("vehicleListSection"), 3);
            Assert.Equal("2OS0VAN0000001007", Named<EntryCell>("vehicleVinTagCell").Text);

            Type("vehicleVinTagCell", "van-20");
            // Several tag matches raise an alert and refill the picker, and index 1 picks VAN-202.
            Assert.StartsWith("Multiple matching vehicles found.", LastAlert);
            Platform.Pick(PickerIn("vehicleListSection"), 1);
            Assert.Equal("VAN-202", Named<EntryCell>("vehicleVinTagCell").Text);

            // The odometer cell is found by its label. The save happens as Use leaves the page, so
            // the stored value is polled with Eventually.
            var odometer = Platform.Invoke(() => Named<TableSection>("vehicleDetailsSection").OfType<EntryCell>().Single(c => c.Label == "Odometer"));
            Platform.Type(odometer, "19000");
            Tap("Use");
            Assert.IsType<ConfigureDevice>(Shown);
            Eventually(() => Vehicle("1006").Odometer == "19000");
        }

        [Fact]
        public void AVehicleFoundForTheDeviceShowsKilometresAndKeepsItsMiles()
        {
            static string Odometer() => Platform.Invoke(() => Named<TableSection>("vehicleDetailsSection").OfType<EntryCell>().Single(c => c.Label == "Odometer").Text);
            SignIn();
            Platform.SelectTab(3);
            // Index 1 of the units picker on tab 3 switches the display to kilometres for the rest
            // of the test.
            Platform.Pick(Named<Picker>("unitsPicker"), 1);
            Platform.SelectTab(1);
            Platform.Scan("TR4A0006");
            Assert.Equal("CRANE-7", Named<EntryCell>("vehicleVinTagCell").Text);
            Assert.Equal("0", Odometer());

            // A device searched after one that is assigned to a vehicle does not take that vehicle.
            Platform.Back();
            Type("serialNumberCell", "TR4A0002");
            Tap("Next");
            Assert.Equal("Veh TR4A0002", Named<EntryCell>("vehicleVinTagCell").Text);
            // 9050 miles show as 9050 × 1.609344 = 14564.5632, rounded to 14564.6. After Use the
            // vehicle still stores 9050 miles.
            Assert.Equal(Math.Round(9050 * 1.609344, 1).ToString(), Odometer());
            Tap("Use");
            Eventually(() => Vehicle("1004").Odometer == "9050");
        }

        [Fact]
        public void InstallDeviceOnAnUnlinkedVehicleInstallsOnThatVehicle()
        {
            SignIn();
            Tap("Unlinked");
            Tap("VAN-201");
            Tap("Install Device");
            Assert.True(Platform.Scan("TR4A0002"));
            Tap("Next");
            // Starting from an unlinked vehicle's Install Device button, the field holds that
            // vehicle, not the device's own "Veh TR4A0002".
            Assert.Equal("VAN-201", Named<EntryCell>("vehicleVinTagCell").Text);
            Tap("Use");
            Tap("Link");
            AssertTestHardwareThenDashboard("1003");
            Assert.Equal(102, Vehicle("1003").LinkedDeviceID);
        }

        [Fact]
        public void ConfiguringAutotapAndAnInputLinksTheDevice()
        {
            ScanFromTab(1, "TR4A0002");
            Tap("Next");
            Tap("Use");
            Assert.NotNull(Find(AppResources.None + " (Will Not Report Diagnostics)"));
            Tap(AppResources.Autotap + " (External Streamer)");
            Tap(AppResources.HDVDS + " (Heavy Duty Vehcile)");
            Tap("Add Input");
            Tap("PTO");
            // Even with Add tapped twice, Input 1 must end up set to PTO.
            TapTwiceBeforeThePagePops("Add");
            Assert.Equal("PTO", ((TextCell)Find(AppResources.Input + " 1")).Detail);

            Tap("Link");
            AssertTestHardwareThenDashboard("1004");
            var vehicle = Vehicle("1004");
            Assert.Equal(102, vehicle.LinkedDeviceID);
            // Autotap with HDVDS and a PTO input results in install type 15.
            Assert.Equal(15, vehicle.InstallTypeId);
        }

        [Fact]
        public void LinkingAlertsWhenNoInstallTypeMatchesAndOffersAPickerForSeveral()
        {
            ScanFromTab(1, "TR4A0002");
            Tap("Next");
            Tap("Use");
            // An input named Pony matches no install type, so Link alerts and the vehicle stays
            // unlinked.
            AddInput("Pony");
            Tap("Link");
            Assert.Equal(AppResources.MissingInstallTypeError, LastAlert);
            Assert.Null(Vehicle("1004").LinkedDeviceID);

            // With Input 1 changed to Boom and PTO added, two install types fit, so Link offers a
            // picker of both.
            Tap(AppResources.Input + " 1");
            Tap("Boom");
            Tap("Save");
            AddInput("PTO");
            Tap("Link");
            var picker = Named<Picker>("picker");
            Assert.Equal(new[] { "Bucket truck, PTO and boom", "Crane truck, PTO and boom" }, picker.Items);
            // Index 1 picks the crane truck type, which is stored as install type 14.
            Platform.Pick(picker, 1);
            TapTwiceBeforeThePagePops("Done");
            AssertTestHardwareThenDashboard("1004");
            Assert.Equal(14, Vehicle("1004").InstallTypeId);
        }

        [Fact]
        public void SwapReplacesTheVehiclesDevice()
        {
            ScanFromTab(2, "TR4A0008");
            Tap("Next");
            // A swap scan leaves the vehicle field empty. After Swap, device 108 is on vehicle
            // 2001 and the old device 107 has no unit.
            Assert.Equal("", Named<EntryCell>("vehicleVinTagCell").Text);
            Type("vehicleVinTagCell", "bus-11");
            Tap("Use");
            Tap(AppResources.Direct + " (OBDII / 1939)");
            Tap("Swap");

            AssertTestHardwareThenDashboard("2001");
            Assert.Equal(108, Vehicle("2001").LinkedDeviceID);
            Assert.Null(Get<Models.Device>("/api/device/107").LinkedUnitID);
        }

        [Fact]
        public void ChangeDiagnosticsKeepsTheVehicleAndSetsItsInstallType()
        {
            SignIn();
            Tap("TRUCK-101");
            Tap("Change Diagnostics");
            Assert.IsType<ConfigureDevice>(Shown);
            // Confirm takes the place of Link here. The device stays 101, the install type becomes
            // 11, and the newest install record is typed Change Diagnostics.
            Tap("Confirm");

            AssertTestHardwareThenDashboard("1001");
            var vehicle = Vehicle("1001");
            Assert.Equal(101, vehicle.LinkedDeviceID);
            Assert.Equal(11, vehicle.InstallTypeId);
            Assert.Equal("Change Diagnostics", Get<Models.InstallService[]>("/api/vehicle/installRecords/1001").Last().InstallServiceType);
        }

        [Fact]
        public void APlugInDeviceLinksAtOnce()
        {
            // This device skips ConfigureDevice: after Use the flow reaches TestHardware directly.
            ScanFromTab(1, "PT10C004");
            Tap("Next");
            Type("vehicleVinTagCell", "van-201");
            Tap("Use");

            AssertTestHardwareThenDashboard("1003");
            Assert.Equal(104, Vehicle("1003").LinkedDeviceID);
        }
    }
}
