/*
 * Turns one server log line into a ServerLogEntry, or into null when the line does not match the
 * bracketed layout of level, timestamp with milliseconds, a further field and message text.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using RalveNia.Services;
using ScanSystemBuilder;
using ScanSystemBuilder.Dto;

namespace RalveNia.Workspaces.Diagnostics
{
    public static class ServerLogParser
    {
        /// <summary>
        /// Group 2 is greedy, so the timestamp runs up to the last colon that is followed by a
        /// digit, and the rest is the millisecond field.
        /// </summary>
        static readonly Regex splitter = new Regex(@"^\[(INFO|WARN|ERROR)\s*\]\[(.+\s.+):([0-9].+)\]\[(.+)\]\s+(.+)$");
		static readonly string pattern = "dd-MMM HH:mm:ss";
		static readonly DateTime epoch =DateTime.ParseExact("01-Jan 00:00:00", pattern, CultureInfo.InvariantCulture);

        public static ServerLogEntry? MakeEntry(int lineNumber, string line)
        {
            var match = splitter.Match(line);
            if (match.Success)
            {
                TimeSpan? time = TimeSpan.Zero;
                // Time is measured from the 01-Jan 00:00:00 epoch. A timestamp 2 days and 01:00:00
                // after it, with a millisecond field of 250, gives 2.01:00:00.250. If the date
                // part fails to parse, only the milliseconds remain, and a non-numeric millisecond
                // field makes int.Parse throw.
                if (DateTime.TryParseExact(match.Groups[2].Value, pattern, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime t))
                {
                    time = t - epoch;
                }
				
				var ms = int.Parse(match.Groups[3].Value);
				time += TimeSpan.FromMilliseconds(ms);
                return new ServerLogEntry(lineNumber, match.Groups[1].Value, time, match.Groups[5].Value, match.Groups[4].Value, line);
            }
            return null;
        }
    }
}
