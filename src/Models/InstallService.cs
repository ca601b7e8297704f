/*
 * Record of a service action on an install: its type, time, performer Guid, serial number and
 * notes.
 */
using System;

namespace BrameBex.Models
{
	public class InstallService
	{
		public long InstallServiceId { get; set; }

		public long InstallId { get; set; }

		public int InstallServiceTypeId { get; set; }

		public string InstallServiceType { get; set; }

		public DateTime PerformedOn { get; set; }

		public Guid PerformedBy { get; set; }

		public string SerialNumber { get; set; }

		public string ServiceNotes { get; set; }
	}
}
