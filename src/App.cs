/*
 * Builds the app: opens the local SQLite database, shows the shared sign-in page, and lets other
 * code switch MainPage between that page and a new Dashboard. It also routes codes from the
 * platform scanner to a SelectDevice page pushed inside the topmost Dashboard.
 */
using System;
using System.IO;
using System.Linq;
using BrameBex.Database;
using SQLite;
using Xamarin.Forms;

namespace BrameBex
{
	public class App : Application
	{
		/// <summary>
		/// Hides Application.Current with a typed version, so callers such as AppLaunch can call
		/// ShowDashboard directly.
		/// </summary>
		public static new App Current
		{
			get { return (App)Application.Current; }
		}

		public App()
		{
			// The Create option makes the folder if it does not exist yet, so the database file
			// can be opened on first launch.
			var dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
			// The object is not kept here; the other code reaches the database through DBManager's
			// static members.
			new DBManager(new SQLiteConnection(Path.Combine(dataFolder, "BrameBex.db3")));

			MainPage = AppLaunch.Instance;
		}

		public void ShowLoginPage()
		{
			MainPage = AppLaunch.Instance;
		}

		public void ShowDashboard()
		{
			MainPage = new Dashboard();
		}

		/// <summary>
		/// The platform's scanner (OpenScanItInterface.OpenScanner) hands the scanned code here,
		/// with the purpose it was opened for.
		/// </summary>
		public void ReceiveScanResult(Enumerations.ScanPurpose scanPurpose, string code)
		{
			// A Dashboard shown modally wins over one set as MainPage; with neither, the scanned
			// code is dropped.
			var dashboard = MainPage.Navigation.ModalStack.OfType<Dashboard>().LastOrDefault()
				?? MainPage as Dashboard;
			if (dashboard != null)
			{
				// Only a new install carries the selected vehicle; Swap and ChangeDiagnostics pass
				// null.
				var vehicle = scanPurpose == Enumerations.ScanPurpose.NewInstall ? dashboard.SelectedVehicle : null;
				dashboard.CurrentPage.Navigation.PushAsync(new SelectDevice(scanPurpose, code, vehicle));
			}
		}
	}
}
