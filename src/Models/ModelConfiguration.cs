/*
 * Input limit and capability flags: diagnostics, plug-in form, AutoTap variants, and OBD-II and
 * J1939 support.
 */
namespace BrameBex.Models
{
	public class ModelConfiguration
	{
		public int MaxNumInputs { get; set; }
		public bool DiagnosticCapable { get; set; }
		public bool IsPlugInDevice { get; set; }
		public bool AutoTapCapable { get; set; }
		public bool LightDutyAutoTapCapable { get; set; }
        public bool HeavyDutyAutoTapCapable { get; set; }
		public bool OBDIICapable { get; set; }
		public bool J1939Capable { get; set; }
	}
}
