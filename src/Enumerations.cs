namespace BrameBex
{
	public static class Enumerations
	{
		public enum ScanPurpose
		{
			NewInstall,
			Swap,
			ChangeDiagnostics
		}

		/// <summary>
		/// Keys of the values kept in Application.Current.Properties.
		/// </summary>
		public enum Properties
		{
			TokenId,
			Token,
			IsAnonymous,
			Selectedlanguage
		}

		public enum AccessoryType
		{
			None,
			Checkmark,
			DisclosureIndicator,
			DetailDisclosureButton
		}

		public enum DataType
		{
			Mixed,
			TextAndNumber,
			TextOnly,
			NumberOnly,
			NumberOnlyWithMaxLength,
			Year
		}

		public enum DisplayStatusType
		{
			ShowLinked,
			ShowUnlinked,
			ShowAll
		}

		public enum QAStatus
		{
			Unknown,
			Passed,
			Failed,
			Open
		}

		public enum SettingOptions
		{
			Imperial,
			Metric
		}

		public enum CameraScanType
		{
			QRCode
		}

		public enum Event
		{
			TokenExpired,
			UnLinkedVehicleSelected
		}

		public enum DiagnosticConnectionType
		{
			None,
			Direct,
			AutoTap_LDVDS,
			AutoTap_HDVDS
		}

		/// <summary>
		/// The names are the fuel picker's items and the value stored on the vehicle.
		/// </summary>
		public enum FuelType
		{
			Gasoline,
			Diesel,
			Electric,
			Hybrid,
			CNG,
			Propane
		}
	}
}
