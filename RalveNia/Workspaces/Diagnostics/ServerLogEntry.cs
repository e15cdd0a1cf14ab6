/*
 * Holds one parsed server log line, and flags the row as an error or a warning by an exact match
 * on its level text.
 */
using System;

namespace RalveNia.Workspaces.Diagnostics
{
    public record ServerLogEntry(int LineNumber, string Level, TimeSpan? ServerTime, string Text, string Location, string Line)
    {
        private string Line { get; } = Line;

        public bool HighlightError => Level == "ERROR";
        public bool HighlightWarning => Level == "WARN";
    }
}
