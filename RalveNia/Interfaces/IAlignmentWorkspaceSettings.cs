/*
 * Declares top and left settings whose defaults, 10 and 1224, exist only as DefaultValue attribute
 * metadata.
 */
using System.ComponentModel;
using RalveNia.Models;

namespace RalveNia.Interfaces
{
    public interface IAlignmentWorkspaceSettings
    {
        [DefaultValue(10)]
        int HelpWindowTop { get; set; }
        [DefaultValue(1224)]
        int HelpWindowLeft { get; set; }
    }
}
