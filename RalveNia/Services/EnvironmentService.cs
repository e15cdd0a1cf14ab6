/*
 * Answers questions about the process environment: parsed command-line options, a per-user
 * settings folder, a machine-wide config folder, files inside them, and a privilege level taken
 * from an environment variable. The folder getters create a missing directory; when creation
 * throws or fails they return the relative path ".\\", so callers always get a path, though it may
 * be the working directory. CopyDefaultFixtures fills the fixtures folder from embedded JSON
 * resources and leaves files that already exist untouched.
 */
using RalveNia.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using RalveNia.Enums;
using System.IO;
using System.Reflection;
using Fclp;
using System.Diagnostics;

namespace RalveNia.Services;
public class EnvironmentService : IEnvironmentService {
    public IEnumerable<string> GetCommandLineArguments() {
        return Environment.GetCommandLineArgs();
    }

    /// <summary>
    /// Returns null when the only argument is the executable path. Otherwise it returns options
    /// even if parsing failed, with ParseErrorText filled in. -s or --scansystem sets ScanSystem,
    /// and ? or help passes its text to HelpText through the callback.
    /// </summary>
    public CommandLineOptions? GetCommandLineOptions() {
        var options = new CommandLineOptions();
        var args = Environment.GetCommandLineArgs();
        if (args.Length > 1) {
            var p = new FluentCommandLineParser();
            p.Setup<string>('s', "scansystem")
                .Callback(q => options.ScanSystem = q)
                .WithDescription("The ScanSystem to be loaded.");
            
            p.SetupHelp("?", "help")
                .Callback(text => options.HelpText = text);

            p.HelpOption
                .ShowHelp(p.Options);

            var result = p.Parse(args);
            if (result.HasErrors) {
                options.ParseErrorText = result.ErrorText;
            }
            return options;
        }

        return null;
    }

    /// <summary>
    /// The per-user local application data folder. An existing path is returned as is; otherwise it
    /// is created, and if creation throws or the directory still does not exist, ".\\" is returned.
    /// </summary>
    public string GetSettingsLocation() {
        string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JoeScan", "RalveNia");
        if (Directory.Exists(path)) {
            return path;
        }
        else {
            try {
                DirectoryInfo info = Directory.CreateDirectory(path);
                if (info.Exists) {
                    return info.FullName;
                }
            }
            catch (Exception) {
            }
        }

        return ".\\";
    }

    /// <summary>
    /// The machine-wide application data folder, shared by all users; it falls back to ".\\" in the
    /// same way as the settings folder.
    /// </summary>
    public string GetConfigLocation() {
        string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "JoeScan", "RalveNia");
        if (Directory.Exists(path)) {
            return path;
        }
        else {
            try {
                DirectoryInfo info = Directory.CreateDirectory(path);
                if (info.Exists) {
                    return info.FullName;
                }
            }
            catch (Exception) {
            }
        }

        return ".\\";
    }

    /// <summary>
    /// Only the folder is ensured here; the file itself may not exist yet.
    /// </summary>
    public string GetAppConfigFile() {
        return Path.Combine(GetConfigLocation(), "config.json");
    }

    /// <summary>
    /// Nested under the settings folder, so if that fell back to ".\\" this becomes ".\\fixtures".
    /// </summary>
    public string GetFixturesLocation() {
        string path = Path.Combine(GetSettingsLocation(), "fixtures");
        if (Directory.Exists(path)) {
            return path;
        }
        else {
            try {
                DirectoryInfo info = Directory.CreateDirectory(path);
                if (info.Exists) {
                    return info.FullName;
                }
            }
            catch (Exception) {
            }
        }

        return ".\\";
    }

    public string GetAppSettingsFile() {
        return Path.Combine(GetSettingsLocation(), "settings.json");
    }


    /// <summary>
    /// Only resource names ending in ".json" are copied. The fixed prefix is stripped to form the
    /// file name, so a name made of the prefix plus "x.json" becomes "x.json". Names without the
    /// prefix are kept whole.
    /// </summary>
    public void CopyDefaultFixtures() {
        var assembly = Assembly.GetExecutingAssembly();
        var resourceNames = assembly.GetManifestResourceNames();

        foreach (var resourceName in resourceNames.Where(q => q.EndsWith(".json"))) {
            var defaultName = resourceName.Replace("RalveNia.Assets.default_fixtures.", "");
            var fileName = Path.Combine(GetFixturesLocation(), defaultName);
            // Existing files are skipped, so files already in the folder stay as they are; a
            // failed write is ignored and the loop goes on.
            if (!File.Exists(fileName)) {
                try {
                    WriteResourceToFile(resourceName, fileName);
                }
                catch (Exception) {
                }
            }
        }
    }

    /// <summary>
    /// Points to documentation/index.html next to the executable, or returns an empty string when
    /// the main module is unavailable.
    /// </summary>
    public string GetHelpFile() {
        var executableLocation = Process.GetCurrentProcess().MainModule?.FileName;
        if (executableLocation != null) {
            return Path.Combine(Path.GetDirectoryName(executableLocation) ?? string.Empty, "documentation", "index.html");
        }
        return string.Empty;
    }

    private void WriteResourceToFile(string resourceName, string fileName) {
        using (var resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName)) {
            // FileMode.Create replaces any existing file. A missing resource makes the dereference
            // throw, and CopyDefaultFixtures catches that exception.
            using (var file = new FileStream(fileName, FileMode.Create, FileAccess.Write)) {
                resource!.CopyTo(file);
            }
        }
    }

    /// <summary>
    /// Read fresh on each access. The value is upper-cased before comparing, so matching ignores
    /// case; a variable that is unset, empty or unrecognised gives None.
    /// </summary>
    public static ApplicationPrivilegeLevel GetPrivilegeLevel {
        get {
            var value = Environment.GetEnvironmentVariable("RALVENIA_MODE");
            if (!string.IsNullOrEmpty(value)) {
                if (value.ToUpperInvariant() == "VENDOR") {
                    return ApplicationPrivilegeLevel.Vendor;
                }
                else if (value.ToUpperInvariant() == "JOESCAN") {
                    return ApplicationPrivilegeLevel.JoeScan;
                }
            }

            return ApplicationPrivilegeLevel.None;
        }
    }
}
