/*
 * Vehicle record with identity, customer, link and install type fields, plus a Detail line built
 * from year, make and model.
 */
using System;

namespace BrameBex.Models
{
	public class Vehicle
	{
		public string Id { get; set; }

		public string Tag { get; set; }

		public string DeviceSerialNumber { get; set; }

		public string Vin { get; set; }

		public string Year { get; set; }

		public string Make { get; set; }

		public string Model { get; set; }

		public string Odometer { get; set; }

		public string TotalEngineHour { get; set; }

		public string License { get; set; }

		public string Color { get; set; }

		public string FuelType { get; set; }

		public string CustomerID { get; set; }

		public string Serial { get; set; }

		public long? LinkedDeviceID { get; set; }

		public long? HierarchyNodeID { get; set; }

		public string CustomerName { get; set; }

		public long? InstallTypeId { get; set; }

		public bool HasIgnition { get; set; }

		public bool Cancelled { get; set; }

		public string LinkedDate { get; set; }

		/// <summary>
		/// Appends each non-blank part trimmed, with a space after year and make. Year " Y ", a
		/// blank Make and Model "M" give "Y M", while a blank Model leaves a trailing space.
		/// </summary>
		public string Detail
		{
			get
			{
				var detail = "";
				if (!string.IsNullOrWhiteSpace(Year))
					detail = detail + Year.Trim() + " ";
				if (!string.IsNullOrWhiteSpace(Make))
					detail = detail + Make.Trim() + " ";
				if (!string.IsNullOrWhiteSpace(Model))
					detail += Model.Trim();
				return detail;
			}
		}

		// Used for display during setup/diagnostics
		public Enumerations.QAStatus CurrentQAStatus { get; set; } = Enumerations.QAStatus.Unknown;
	}
}
