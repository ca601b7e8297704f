/*
 * Per-TID diagnostic setting within an install type. It covers naming, visibility, digital on/off
 * labels and handling, the analog range and format, and condition ids.
 */
namespace BrameBex.Models
{
	public class InstallTypeDiagnosticParameter
	{
        public long Id { get; set; }
        public long InstallTypeId { get; set; }
        public int Tid { get; set; }
        public string GivenName { get; set; }
        public bool OverwriteName { get; set; }
        public bool ShowInHistory { get; set; }
        public bool ShowInList { get; set; }
        /// <summary>
        /// The digital labels default to "on" and "off", and the analog range to 0 through 1,
        /// whenever no other value is assigned.
        /// </summary>
        public string DigitalOnName { get; set; } = "on";
        public string DigitalOffName { get; set; } = "off";
        public bool DigitalOnlyWhileStopped { get; set; }
        public bool DigitalOffIfIgnOff { get; set; }
        public int DigitalHandling { get; set; }
        public bool DigitalIsProductive { get; set; }
        public double AnalogRangeLow { get; set; } = 0;
        public double AnalogRangeHigh { get; set; } = 1;
        public string AnalogFormat { get; set; }
        public int AnalogHandling { get; set; }
        public string ConditionYellowId { get; set; }
        public string ConditionRedId { get; set; }
        public string Name { get; set; }
        public bool DigitalInverted { get; set; }
	}
}
