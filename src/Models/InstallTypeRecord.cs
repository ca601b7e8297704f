/*
 * Install type with its digital inputs, device parameters and diagnostic parameters, all in lists
 * that start empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace BrameBex.Models
{
	public class InstallTypeRecord
	{
		public long InstallTypeId { get; set; }

		public string Name { get; set; }

        /// <summary>
        /// Lists input TIDs and parameter Ids one per line and leaves diagnostics out; Id 5, Name
        /// N, TIDs 1 and 2 and no parameters give "5 - N\nInputs:\n1\n2\nParameters:\n".
        /// </summary>
        public string DisplayText
        {
			get
			{
				var digitalInputs = string.Join("\n", DigitalInputs.Select(p => p.TID));
				var deviceParams = string.Join("\n", DeviceParameters.Select(p => p.Id));
				var lines = new List<string>
				{
					$"{InstallTypeId} - {Name}",
					"Inputs:",
					digitalInputs ?? "",
					"Parameters:",
					deviceParams ?? ""
				};
				return string.Join("\n", lines);
			}
		}

        public IList<InstallTypeDeviceInput> DigitalInputs { get; set; } = new List<InstallTypeDeviceInput>();

		public IList<InstallTypeDeviceParameter> DeviceParameters { get; set; } = new List<InstallTypeDeviceParameter>();

		public IList<InstallTypeDiagnosticParameter> DiagnosticParameters { get; set; } = new List<InstallTypeDiagnosticParameter>();
	}
}
