/*
 * Modal page that lets the user pick an install type and hands it back to an awaiting caller.
 * GetSelectedInstallTypeIdAsync builds the page, remembers the ConfigureDevice page in a static
 * field, adds toolbar items, shows the page and awaits its TaskCompletionSource. The picker lists
 * install type names; choosing one fills the diagnostic section and sets selected, which Done then
 * uses to complete the task. Done and cancel both set the ConfigureDevice link-in-progress
 * indicator before closing the page. A separate selector picks a narrow or wide template from the
 * main page width.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

using BrameBex.Models;
using BrameBex.resx;
using BrameBex.Events;
using BrameBex.Controls;

namespace BrameBex.OBDELIA_Controller
{
	public partial class SelectInstallType : ContentPage_WithLeftToolBarItem
	{

		private BrameBex.Models.InstallTypeRecord selected;
		/// <summary>
		/// Static, so each call to GetSelectedInstallTypeIdAsync overwrites it; it must be set
		/// before Done or cancel runs.
		/// </summary>
		private static ConfigureDevice configureDevicePage;

		private SelectInstallType(IList<InstallTypeRecord> installTypes)
		{
			InstallTypes = new ObservableCollection<InstallTypeRecord>(installTypes);
			// Comes before initializeInstallTypePicker because it creates the picker and
			// diagnosticSection that this method uses.
			InitializeComponent();
			initializeInstallTypePicker();
			BindingContext = this;
		}

		public ObservableCollection<InstallTypeRecord> InstallTypes { get; set; }

        public TaskCompletionSource<InstallTypeRecord> TaskCompletionSource { get; set; } = new TaskCompletionSource<InstallTypeRecord>();

        private void initializeInstallTypePicker()
		{
			foreach (var item in InstallTypes)
			{
				picker.Items.Add(item.Name);
			}
			picker.SelectedIndexChanged += (sender, args) =>
			{
				// Empty
				diagnosticSection.Clear();
				diagnosticSection.Title = "";
				// Matches by name, so when names repeat the first record wins.
				var selectedInstallType = InstallTypes.Where((x) => x.Name.Equals(picker.Items[picker.SelectedIndex])).FirstOrDefault();

				if (selectedInstallType.DiagnosticParameters.Any())
				{
					diagnosticSection.Title = "Diagnostic Input:";
					foreach (var diagnostic in selectedInstallType.DiagnosticParameters)
					{
						var diagnosticCell = new TextCell { Text = diagnostic.Name, TextColor = Color.Gray, IsEnabled = false };
						diagnosticSection.Add(diagnosticCell);
					}
				}
				else {
					diagnosticSection.Title = "This device has no diagnostic input.";
				}

				selected = selectedInstallType;
			};
		}

		/// <summary>
		/// Returning true stops the default back navigation, since CancelAndExit already pops the
		/// page.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			CancelAndExit();
			return true;
		}

		public void OnItemTapped(object sender, ItemTappedEventArgs args)
		{
			var installTypeRecord = (InstallTypeRecord)args.Item;
			// SetResult throws if the task is already complete, unlike the TrySetResult that Done
			// uses.
			TaskCompletionSource.SetResult(installTypeRecord);
		}

		public void DoneButtonClicked()
		{
			if (selected != null)
			{
				TaskCompletionSource.TrySetResult(selected);
				configureDevicePage.SetLinkInProgressIndicator(true);
				this.Navigation.PopModalAsync();
			}
			else {
				this.DisplayAlert(AppResources.ErrorText, AppResources.InstallTypeSelectRequireError, AppResources.OKText);
			}
		}

		private void CancelAndExit()
		{
			configureDevicePage.SetLinkInProgressIndicator(false);
			this.Navigation.PopModalAsync();
		}

		public static async Task<InstallTypeRecord> GetSelectedInstallTypeIdAsync(INavigation navigation, IList<InstallTypeRecord> installTypes, ConfigureDevice configureDevice)
		{
			var page = new SelectInstallType(installTypes);
			configureDevicePage = configureDevice;
			page.ToolbarItems.Add(new ToolbarItem { Text = "Done", Order = ToolbarItemOrder.Primary, Priority = 0, Command = new Command(() => page.DoneButtonClicked()) });

			if (Xamarin.Forms.Device.OS == TargetPlatform.iOS)
			{
				page.ToolbarItems.Add(new ToolbarItem { Text = "Cancel", Priority = 1, Command = new Command(() => page.CancelAndExit()) });
			}

			// Wrapped in a NavigationPage so the toolbar items have a bar to show in.
			await navigation.PushModalAsync(new NavigationPage(page));
			return await page.TaskCompletionSource.Task;
		}
	}

	public class WidthResponsiveVehicleTemplateSelector : DataTemplateSelector
	{
		public DataTemplate NarrowTemplate { get; set; }
		public DataTemplate WideTemplate { get; set; }

		const double WIDE_WIDTH = 480.0;

		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			// Uses the main page width, not the container's; a width of 400 gives NarrowTemplate
			// and 480 gives WideTemplate.
			if (App.Current.MainPage.Width < WIDE_WIDTH)
			{
				return NarrowTemplate;
			}
			else
			{
				return WideTemplate;
			}
		}
	}
}
