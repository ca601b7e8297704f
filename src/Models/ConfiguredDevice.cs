/*
 * Device setup state: the chosen vehicle and device, per-input settings, and the diagnostic
 * connection type, which defaults to None. Device here is the model type, not
 * Xamarin.Forms.Device.
 */
using System.Collections.Generic;

namespace BrameBex.Models
{
	public class ConfiguredDevice
	{
		public List<Input> Inputs { get; set; } = new List<Input>();

		public Vehicle SelectedVehicle { get; set; }

		public Device SelectedDevice { get; set; }

		public Enumerations.DiagnosticConnectionType DiagnosticType { get; set; } = Enumerations.DiagnosticConnectionType.None;
	}

	public class Input
	{
		public int InputNumber { get; set; }

		public string Name { get; set; }

		public bool Inverted { get; set; }

        public int TID { get; set; }
	}
}
