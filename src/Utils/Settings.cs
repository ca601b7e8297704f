/*
 * Stores the unit system choice in Application.Current.Properties under a fixed key.
 */
using Xamarin.Forms;

namespace BrameBex.Utils
{
	public static class Settings
	{
		const string MeasurementSettingsKey = "MeasurementSettings";

		/// <summary>
		/// "Imperial" or "Metric" (Enumerations.SettingOptions); Imperial until one is chosen.
		/// </summary>
		public static string MeasurementSettings
		{
			get
			{
				// A stored value that is not a string reads back as null.
				return Application.Current.Properties.ContainsKey(MeasurementSettingsKey)
					? Application.Current.Properties[MeasurementSettingsKey] as string
					: Enumerations.SettingOptions.Imperial.ToString();
			}
			set { Application.Current.Properties[MeasurementSettingsKey] = value; }
		}
	}
}
