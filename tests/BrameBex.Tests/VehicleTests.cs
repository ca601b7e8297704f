/*
 * Exercises the vehicle list and detail pages, units, offline behaviour, QA and image links,
 * uninstall, device guides and password change through the AppTest helpers. Rows reads the list's
 * bound vehicles and sorts their tags, so the checks do not depend on display order. Detail edits
 * are saved when the page is left and confirmed through Vehicle, with Eventually polling where the
 * save finishes later. Offline wraps the registered ILocalize so that connectivity checks fail,
 * and its test restores the original in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrameBex.Host;
using BrameBex.Models;
using BrameBex.resx;
using Xamarin.Forms;
using Xunit;

namespace BrameBex.Tests
{
    public class VehicleTests : AppTest
    {
        /// <summary>
        /// Reads the ItemsSource on the UI thread; OrderBy puts a null tag first.
        /// </summary>
        static string[] Rows() => Platform.Invoke(() =>
            ((IEnumerable<Vehicle>)Named<ListView>("vehicleListView").ItemsSource).Select(v => v.Tag).OrderBy(t => t).ToArray());

        [Fact]
        public void TheListFiltersLinkedAndUnlinkedAndSearches()
        {
            SignIn();
            Assert.Equal(new[] { "BUS-11", "BUS-13", "TRUCK-101", "TRUCK-102" }, Rows());
            Tap("Unlinked");
            // The unlinked list includes one vehicle with no tag, which sorts first.
            Assert.Equal(new[] { null, "BUS-12", "CRANE-7", "VAN-201", "VAN-202", "Veh TR4A0002" }, Rows());

            // Setting Text filters at once, and "van-20" matches the upper-case tags.
            Platform.Invoke(() => Named<SearchBar>("searchBar").Text = "van-20");
            Assert.Equal(new[] { "VAN-201", "VAN-202" }, Rows());
            Platform.Invoke(() => Named<SearchBar>("searchBar").Text = "");
            Assert.Equal(6, Rows().Length);

            Type("searchBar", "crane");
            Assert.Equal(new[] { "CRANE-7" }, Rows());
            // A term with no match raises the no-match alert.
            Type("searchBar", "nothing-like-this");
            Assert.Equal("No matching vehicles found. Please retry your search..", LastAlert);

            Platform.Invoke(() => Named<SearchBar>("searchBar").Text = "");
            Tap("Linked");
            Assert.Equal(4, Rows().Length);
        }

        [Fact]
        public void WithoutTheListPermissionTheListAlerts()
        {
            // The helper user lacks the list permission, so the list alerts and stays empty.
            SignIn("helper", "helper123");
            Assert.Equal(AppResources.PermissionDescText, LastAlert);
            Assert.Empty(Rows());
            // Each permission is stored under its own name.
            Assert.Equal("true", Property(Permission.RequiredImageCount.ToString()));
            Assert.Equal("false", Property("CanSubmitBetaFeedback"));
        }

        [Fact]
        public void DetailsAreSavedOnLeavingUnlessAFieldIsInvalid()
        {
            SignIn();
            Tap("TRUCK-101");
            Assert.Equal("DEVICE DETAILS", Named<TableSection>("deviceSection").Title);
            Type("colorEntryCell", "Dark Red");
            // Colour and fuel type are saved together when Back leaves the page; fuel index 1 is
            // Diesel.
            Platform.Invoke(() => Named<Picker>("fuelTypePicker").SelectedIndex = 1);
            Platform.Back();
            Eventually(() => Vehicle("1001").Color == "Dark Red" && Vehicle("1001").FuelType == "Diesel");

            Tap("TRUCK-101");
            Platform.Invoke(() => Named<EntryCell>("makeEntryCell").Text = "Volvo");
            // A non-numeric year alerts as soon as it is typed and again on Back. Neither that
            // year nor the Make change from the same visit is saved.
            Type("yearEntryCell", "20x6");
            Assert.StartsWith("Invalid input format for: \nYear", LastAlert);
            Platform.Back();
            Assert.StartsWith("Invalid input format for: \nYear", LastAlert);
            Assert.Equal("Harrow", Vehicle("1001").Make);
            Assert.Equal("2019", Vehicle("1001").Year);

            // A save that the service refuses after the page has gone is reported.
            Tap("TRUCK-101");
            // The URL changes only after the page has loaded, so only the save on Back goes to
            // /gone.
            Environment.SetEnvironmentVariable("BRAMEBEX_BASE_URL", BaseUrl + "/gone");
            Platform.Back();
            Assert.Equal("An unexpected error occurred, please retry your request.", LastAlert);
        }

        [Fact]
        public void MetricShowsKilometresAndSavesMiles()
        {
            SignIn();
            Platform.SelectTab(3);
            Platform.Pick(Named<Picker>("unitsPicker"), 1);
            Platform.SelectTab(0);

            Tap("TRUCK-101");
            var odometer = Named<EntryCell>("odometerEntryCell");
            Assert.Equal("Odometer (km)", odometer.Label);
            // 48210 miles show as 48210 × 1.609344 = 77586.47, rounded to 77586.5. Typing 1609.3
            // km gives 1609.3 / 1.609344 ≈ 999.97, which is stored as 1000 miles.
            Assert.Equal(Math.Round(48210 * 1.609344, 1).ToString(), odometer.Text);
            Platform.Type(odometer, "1609.3");
            Platform.Back();
            Eventually(() => Vehicle("1001").Odometer == "1000");

            Tap("Unlinked");
            Tap("CRANE-7");
            Assert.Equal("0", Named<EntryCell>("odometerEntryCell").Text);
        }

        [Fact]
        public void WithoutConnectivityEachPageIsBuiltAndTheDashboardCoversIt()
        {
            SignIn();
            var online = Platform.Invoke(() => DependencyService.Get<ILocalize>());
            // The original ILocalize is kept so that finally can register it again, since the
            // DependencyService registration outlives this test.
            Platform.Invoke(() => DependencyService.RegisterSingleton<ILocalize>(new Offline(online)));
            try
            {
                Tap("TRUCK-101");
                // The detail page opens under a Dashboard modal. The first Back dismisses it with
                // the connectivity alert and shows the built detail page with its mile label.
                Assert.IsType<Dashboard>(Platform.Invoke(() => Application.Current.NavigationProxy.ModalStack.Last()));
                Platform.Back();
                Assert.Equal(AppResources.CheckConnectivityMessage, LastAlert);
                Assert.Equal("Odometer (mi)", Named<EntryCell>("odometerEntryCell").Label);
                Platform.Back();

                Platform.SelectTab(3);
                Tap(AppResources.ChangePasswordText);
                Platform.Back();
                // ChangePassword behaves the same way: after Back, the page and its Change button
                // are there.
                Assert.IsType<ChangePassword>(Shown);
                Assert.NotNull(Find("Change"));
                Platform.Back();

                Platform.SelectTab(1);
                Platform.Scan("TR4A0002");
                Tap("Next");
                Platform.Back();
                Assert.Equal("Veh TR4A0002", Named<EntryCell>("vehicleVinTagCell").Text);
            }
            finally
            {
                Platform.Invoke(() => DependencyService.RegisterSingleton(online));
            }
        }

        class Offline : ILocalize
        {
            readonly ILocalize online;
            public Offline(ILocalize online) { this.online = online; }
            public string GetCurrent() => online.GetCurrent();
            public System.Globalization.CultureInfo GetCurrentCultureInfo() => online.GetCurrentCultureInfo();
            public void SetLocale() => online.SetLocale();
            /// <summary>
            /// Every other call is forwarded, and only the connectivity check is forced to false.
            /// </summary>
            public bool IsInternetConnectivity() => false;
        }

        [Fact]
        public void QAReportNewQAImagesAndUninstall()
        {
            SignIn();
            var token = (string)Property("TokenId");
            Tap("TRUCK-101");
            Tap("QA Status Report");
            // The QA URL is built from the base URL, the vehicle id and the sign-in token.
            Assert.Equal($"{BaseUrl}/qa/1001/sessionId/{token}", ((UrlWebViewSource)Named<WebView>("qaWebView").Source).Url);
            Platform.Back();

            Tap("Start New QA");
            Assert.IsType<QAReport>(Shown);
            Assert.Equal(Enumerations.QAStatus.Open, Vehicle("1001").CurrentQAStatus);
            Platform.Back();

            Tap("View Install Images");
            Assert.Equal($"{BaseUrl}/images/1001/sessionId/{token}", ((UrlWebViewSource)Named<WebView>("webView").Source).Url);
            Platform.Back();

            // Each queued answer replies to the next confirmation: false keeps device 101, while
            // true unlinks it and returns to the Dashboard.
            Platform.AlertAnswers.Enqueue(false);
            Tap("Uninstall");
            Assert.Equal(101, Vehicle("1001").LinkedDeviceID);
            Platform.AlertAnswers.Enqueue(true);
            Tap("Uninstall");
            Assert.Null(Vehicle("1001").LinkedDeviceID);
            Assert.IsType<Dashboard>(Platform.Invoke(() => Application.Current.NavigationProxy.ModalStack.Last()));

            Platform.SelectTab(1);
            // The freed device can be scanned for a new install again.
            Assert.True(Platform.Scan("TR4A0002"));
            Assert.IsType<SelectDevice>(Shown);
            Assert.Equal("TR4A0002", ((TextCell)Find("Serial")).Detail);
        }

        [Fact]
        public void AVehicleWithoutAnInstallHasNoQAReportAndUninstallNeedsThePermission()
        {
            SignIn();
            // With CanUnlink set to "false", Uninstall is hidden but Change Diagnostics stays.
            // BUS-13 has no install record, so the QA report alerts.
            Platform.Invoke(() => Application.Current.Properties[Permission.CanUnlink.ToString()] = "false");
            Tap("BUS-13");
            Assert.NotNull(Find("Change Diagnostics"));
            Assert.Null(Find("Uninstall"));
            Tap("QA Status Report");
            Assert.Equal("An install record for this vehicle doesn't exist.", LastAlert);
        }

        [Fact]
        public void TheDeviceGuidesOpenTheirPages()
        {
            SignIn();
            Tap("TRUCK-101");
            Tap("View Guide");
            // Both guides are bound with the TR-400 subject, and tapping a title opens that
            // guide's Url.
            var guides = Platform.Invoke(() => ((IEnumerable<DozukiGuideSearchResult>)Named<ListView>("guideListView").ItemsSource).ToList());
            Assert.Equal(2, guides.Count);
            Assert.All(guides, g => Assert.Equal("TR-400", g.Subject));
            Tap(guides[1].Title);
            Assert.Equal(guides[1].Url, Platform.OpenedUris.Last().ToString());
        }

        [Fact]
        public void ChangePasswordChecksTheNewPasswordsAndSavesTheAcceptedOne()
        {
            SignIn();
            Platform.SelectTab(3);
            Tap(AppResources.ChangePasswordText);
            Type("newPassword", "fresh-one");
            Type("confirmPassword", "fresh-two");
            // A mismatched confirmation alerts and clears the new password.
            Assert.Equal(AppResources.confirmPasswordErrorText, LastAlert);
            Assert.Equal("", Named<EntryCell>("newPassword").Text);

            Type("currentPassword", "wrong");
            Type("newPassword", "fresh-one");
            Type("confirmPassword", "fresh-one");
            Tap("Change");
            // A wrong current password fails the change.
            Assert.Equal(AppResources.PasswordUpdateFailText, LastAlert);

            Type("currentPassword", "install123");
            Type("newPassword", "fresh-one");
            Type("confirmPassword", "fresh-one");
            Tap("Change");
            Assert.Equal(AppResources.PasswordUpdateSuccessText, LastAlert);
            // The accepted password is also written to the DBManager store, and the app returns to
            // More.
            Assert.Equal("fresh-one", Database.DBManager.SavedUserPassword);
            Assert.IsType<More>(Shown);
        }
    }
}
