/*
 * Application settings whose defaults come from DefaultValue: the warn and error thresholds as
 * text with a unit, such as "0.020 in", and whether the startup dialog shows.
 */
using System.ComponentModel;

namespace RalveNia.Interfaces
{
    public interface IRalveNiaConfiguration
    {
        [DefaultValue("0.020 in")]
        string AlignmentWarnThreshold { get; }
        [DefaultValue("0.040 in")]
        string AlignmentErrorThreshold { get; }
        [DefaultValue(true)]
        bool ShowStartupDialog { get; }
    }
}
