/*
 * The preview refresh interval in milliseconds, 50 by default.
 */
using System.ComponentModel;

namespace RalveNia.Workspaces.Preview
{
    public interface IPreviewSettings
    {
        [DefaultValue(50)]
        int RefreshIntervalMs { get; }
    }
}
