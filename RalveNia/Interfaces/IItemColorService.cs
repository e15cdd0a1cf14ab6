/*
 * Assigns each alignable item a color, in both WPF and OxyPlot form, and offers an event for color
 * changes.
 */
using System;
using System.Windows.Media;
using OxyPlot;
using ScanSystemBuilder;

namespace RalveNia.Interfaces
{
    public interface IItemColorService
    {
        event EventHandler ItemColorChanged;
        Color GetItemColor(AlignableItem item);
        void SetItemColor(AlignableItem item, Color color);
        OxyColor GetItemOxyColor(AlignableItem item);
    }
}
