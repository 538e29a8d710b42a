/*
 * Plain data holder for one numbered entry with a start time, an end time and an enabled flag.
 */
using System;

namespace Mivivel.Shared.Parser
{
    public class ProgramEntry
    {
        public int Id { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool Enabled { get; set; }
    }
}
