/*
 * Keeps the list of alignment fixtures the editor can use. The list is filled once at
 * construction: the default fixtures are copied into the fixtures folder, then every JSON file
 * found there is read.
 */
using Caliburn.Micro;
using System.IO;
using System.Linq;
using System;
using RalveNia.AutoAlign;
using RalveNia.Interfaces;

namespace RalveNia.Models
{
  public class FixtureManager
  {
    private readonly IEnvironmentService environmentService;

    public IObservableCollection<AlignmentFixture> Fixtures { get; } = new BindableCollection<AlignmentFixture>();

    public FixtureManager(IEnvironmentService environmentService)
    {
      this.environmentService = environmentService;
      environmentService.CopyDefaultFixtures();
      this.LoadExistingFixtures();
    }

    /// <summary>
    /// Returns the first fixture whose name matches exactly, or null when none does. With duplicate
    /// names, the file loaded earlier wins.
    /// </summary>
    public AlignmentFixture GetFixture(string name)
    {
      return this.Fixtures.FirstOrDefault(q => q.Name == name);
    }

    private void LoadExistingFixtures()
    {

      string fixturesPath = this.environmentService.GetFixturesLocation();

      if (Directory.Exists(fixturesPath))
      {
        var files = Directory.EnumerateFiles(fixturesPath, "*.json");
        foreach (string file in files)
        {
          // A file that fails to parse or yields null is skipped, so one bad file does not stop
          // the others from loading.
          try
          {
            var fixture = AlignmentFixture.DeserializeFromJsonFile(file);
            if (fixture != null)
            {
              this.Fixtures.Add(fixture);
            }
          }
          catch (Exception)
          {
            // ignored
          }
        }
      }
    }
  }
}
