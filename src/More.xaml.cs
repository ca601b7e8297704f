/*
 * The settings page: a picker for imperial or metric units that reads and writes
 * Settings.MeasurementSettings by option name, and a link to change the password.
 */
using System;
using BrameBex.Utils;
using Xamarin.Forms;

namespace BrameBex
{
	public partial class More : ContentPage
	{
		/// <summary>
		/// The picker items and the saved value both use these names, so a name maps to its picker
		/// index and back.
		/// </summary>
		string[] measurementOptions = Enum.GetNames(typeof(Enumerations.SettingOptions));

		public More()
		{
			Util.SetCultureAndLanguage();
			InitializeComponent();

			foreach (var option in measurementOptions)
			{
				unitsPicker.Items.Add(option);
			}
			unitsPicker.SelectedIndex = Array.IndexOf(measurementOptions, Settings.MeasurementSettings);
		}

		void unitsPicker_SelectedIndexChanged(object sender, EventArgs e)
		{
			Settings.MeasurementSettings = measurementOptions[unitsPicker.SelectedIndex];
		}

		async void changePassword_Tapped(object sender, EventArgs e)
		{
			await Navigation.PushAsync(new ChangePassword());
		}
	}
}
