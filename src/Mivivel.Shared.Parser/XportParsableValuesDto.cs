/*
 * Holds values decoded by XPortParserIcd13.Parse. Each reader fills only the properties for its
 * own command and leaves the rest at their defaults, so a caller must know which code produced an
 * instance.
 */
using System.Collections.Generic;

namespace Mivivel.Shared.Parser
{
    public class XportParsableValuesDto
    {
        public string SensorType { get; set; }

        /// <summary>
        /// Set by Parse204WritePassword with trailing '*' padding and whitespace removed.
        /// </summary>
        public string PasswordSysAdmin { get; set; }
        public string PasswordAdmin { get; set; }
        public string PasswordOrganist { get; set; }
        public string PasswordGæst { get; set; }

        /// <summary>
        /// Raw 16-bit values from command 200, built from byte pairs in Parse200WriteTemperature
        /// with no scaling applied.
        /// </summary>
        public ushort TemperaturSkib { get; set; }
		public ushort TemperaturKor { get; set; }
		public ushort TemperaturOrgel { get; set; }
		public ushort TemperaturVåbenhus { get; set; }
		public ushort TemperaturPlanovne { get; set; }
        public ushort TemperaturUde { get; set; }

        /// <summary>
        /// XPortParserIcd13 sets none of the signed variants.
        /// </summary>
        public short TemperaturSkibSigned { get; set; }
        public short TemperaturKorSigned { get; set; }
        public short TemperaturOrgelSigned { get; set; }
        public short TemperaturVåbenhusSigned { get; set; }
        public short TemperaturPlanovneSigned { get; set; }
        public short TemperaturUdeSigned { get; set; }

        public byte Fugtighed { get; set; }
        public byte RelativFugtighedUde { get; set; }
        public byte TermostatSkib { get; set; }
        public byte TermostatKor { get; set; }
        public byte TermostatOrgel { get; set; }
        public byte TermostatVåbenhus { get; set; }
        public byte TermostatGrundvarme { get; set; }
        /// <summary>
        /// Copied raw from command 201 in the order minutes, hours, day, month, year, without
        /// undoing the offsets Create101 applies when sending.
        /// </summary>
        public byte TidMinutter { get; set; }
        public byte TidTimer { get; set; }
        public byte TidMånedsdag { get; set; }
        public byte TidMåned { get; set; }
        public byte TidÅr { get; set; }

        public byte StatusByte { get; set; }
        public byte SystemModeRequest { get; set; }
        public byte DisplayRevision { get; set; }
        public byte SystemModeEnable { get; set; }
        public byte SystemMode { get; set; }

        /// <summary>
        /// Holds five records with Ids 0–4 after command 203, or four records with Ids 5–8 after
        /// command 206.
        /// </summary>
        public List<TimerData> TimerDataEntries { get; set; }

        /// <summary>
        /// Read from a 24-byte slot, with '*' turned into spaces and trailing spaces trimmed.
        /// </summary>
        public string KirkeNavn { get; set; }
        public byte HeatingTime { get; set; }
        /// <summary>
        /// Parse205WriteConfiguration sets this to 120 instead of reading it from the payload.
        /// </summary>
        public byte BufferTime { get; set; }
        public byte PulseCountHigh { get; set; }
        public byte PulseCountLow { get; set; }
        public byte PulseCountLow1 { get; set; }
        public byte PulseCountLow2 { get; set; }
        public byte PulseCountPlanovn { get; set; }
        public byte PulseHighTime { get; set; }
        public byte PulseLength { get; set; }
        public byte UseExternalCalendar { get; set; }
        public byte DisplayVersion { get; set; }

        public byte ControllerVersionMajor { get; set; }
        public byte ControllerVersionMinor { get; set; }

        public byte DisplayVersionMajor { get; set; }
        public byte DisplayVersionMinor { get; set; }
        
        /// <summary>
        /// Parse205WriteConfiguration sets this to the fixed text "Ukendt".
        /// </summary>
        public string ControllerType { get; set; }

        public byte Mode { get; set; }
        /// <summary>
        /// The internal setter means only code in this assembly can assign this and the other
        /// internal-set properties.
        /// </summary>
        public byte ControllerRevision { get; internal set; }
        public byte ControllerProtocolControllerXport { get; set; }
        public byte DisplayProtocolControllerDisplay { get; set; }
        public byte DisplayServices { get; internal set; }
        public byte SensorVersion { get; internal set; }
        public byte SensorRevision { get; internal set; }
        public byte SensorServices { get; internal set; }
        public byte VentilationEnabled { get; internal set; }
        public byte DisplaySelection { get; internal set; }
        public byte ControllerBase { get; set; }
        public byte ControllerProtocolControllerDisplay { get; set; }

        public string DisplayType { get; set; }
        public byte ControllerServices { get; internal set; }
        public byte ControllerVersion { get; internal set; }
    }
}
