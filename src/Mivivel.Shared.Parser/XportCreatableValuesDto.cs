/*
 * Holds the caller's input for building outgoing frames in XPortParserIcd13; a numeric suffix on a
 * field names the command code whose builder reads it.
 */
using System;
using System.Collections.Generic;

namespace Mivivel.Shared.Parser
{
    public class XportCreatableValuesDto
    {
        /// <summary>
        /// Decimal text such as "21,5", turned into tenths by Convert.
        /// </summary>
        public string TermostatSkib100;
        public string TermostatKor100;
        public string TermostatOrgel100;
        public string TermostatVåbenhus100;
        public string TermostatGrundvarme100;

        public string TidMinutter101;
        public string TidTimer101;
        public DateTime? SelectedDate101;

        public byte StatusByte102;
        /// <summary>
        /// Sorted by Id; Create103 sends the first five and Create106 sends the next four.
        /// </summary>
        public List<TimerData> TimerEntries { get; set; }
        public string PasswordSysAdmin104;
        public string PasswordAdmin104;
        public string PasswordOrganist104;
        public string PasswordGæst104;
        public string Kirkenavn105;

        public byte HeatingTime;
        public byte BufferTime;

        public byte PulseCountHigh;
        public byte PulseCountLow;
        public byte PulseCountLow1;
        public byte PulseCountLow2;
        public byte PulseCountPlanovn;
        public byte PulseLength;
        public byte PulseHighTime;

        public byte UseExternalCalendar;
        
        public byte VentilationEnabled;
        public byte DisplaySelection;

        public byte AppletVersionMajor;
        public byte AppletVersionMinor;
    }
}
