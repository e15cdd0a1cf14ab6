/*
 * Declares environment queries for command-line arguments and options and for settings, config,
 * fixtures and help file locations, plus copying default fixtures.
 */
using System.Collections.Generic;
using RalveNia.Models;
using RalveNia.Services;

namespace RalveNia.Interfaces
{
    public interface IEnvironmentService
    {
        IEnumerable<string> GetCommandLineArguments();
        CommandLineOptions GetCommandLineOptions();
        string GetSettingsLocation();
        string GetConfigLocation();
        string GetFixturesLocation();
        string GetAppSettingsFile();
        string GetAppConfigFile();
        void CopyDefaultFixtures();
        string GetHelpFile();
    }
}
