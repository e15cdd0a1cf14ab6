/*
 * Holds parsed command-line values; strings default to empty, ScanSystem to null.
 */
namespace RalveNia.Services;
public class CommandLineOptions {
    public string? ScanSystem { get; set; } = null;
    public string HelpText { get; set; } = "";
    public string ParseErrorText { get; set; } = "";
}
