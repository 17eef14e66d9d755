/*
 * Holds one log event; FileLogger serializes it whole to a JSON line, so each property name
 * becomes a key.
 */
using System;

namespace AppLogger
{
    public class LogItem
    {
        public string ModuleName { get; set; }

        public string BusinessID { get; set; }

        public string UserName { get; set; }

        public string MachineName { get; set; }

        public string EventName { get; set; }

        public DateTime EventTime { get; set; }

        public string EventType { get; set; }

        public string Logtext { get; set; }
    }
}
