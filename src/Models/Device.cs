/*
 * Device record with identity, SIM, customer and shipping fields, plus a display line.
 */
using System;

namespace BrameBex.Models
{
	public class Device
	{
		public string Id { get; set; }

		public string DeviceTypeName { get; set; }

		public char DeviceType { get; set; }

		public string SerialNumber { get; set; }

		public int CustomerID { get; set; }

		public int DeviceTypeID { get; set; }

		public string Sim { get; set; }

		public DateTime? ShipDate { get; set; }

		public string IMEI { get; set; }

		public string MDN { get; set; }

		public uint? LinkedUnitID { get; set; }

		public string DeviceSubtypeUUID { get; set; }

		/// <summary>
		/// Status is Linked when LinkedUnitID has a value; serial S, customer 7 and no link give
		/// "Unlinked Device -  ESN: S - Customer: 7".
		/// </summary>
		public string DisplayText
		{
			get
			{
				string status = this.LinkedUnitID != null ? "Linked" : "Unlinked";
				return $"{status} Device -  ESN: {this.SerialNumber} - Customer: {this.CustomerID}";
			}
		}
	}
}
