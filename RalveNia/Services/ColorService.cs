/*
 * Picks display colors for alignable items: a per-instance table holds color overrides keyed by
 * head id, camera and laser, and static tables supply default colors per camera and per laser.
 * GetItemColor uses an override only for camera-driven items and otherwise falls back to the
 * defaults. The brush and OxyColor getters wrap that result for WPF and OxyPlot. SetItemColor,
 * ResetItemColor and ResetAllColors each raise ItemColorChanged afterwards so that listeners can
 * redraw.
 */
using RalveNia.Interfaces;
using JoeScan.Pinchot;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using ScanSystemBuilder;
using OxyPlot;

namespace RalveNia.Services;
public class ColorService : IItemColorService {

    /// <summary>
    /// Raised with EventArgs.Empty after every set, reset or clear, even when nothing in the table
    /// changed.
    /// </summary>
    public event EventHandler ItemColorChanged;

    /// <summary>
    /// Tuple keys compare by value, so a freshly created key finds an existing entry. The table
    /// starts with 24 entries: head ids 0 through 11, each with C1 and C2 under L1. Keys for other
    /// lasers exist only after SetItemColor adds them.
    /// </summary>
    private Dictionary<Tuple<uint, Camera, Laser>, Color> colors = new() {
        { Tuple.Create(0u, Camera.C1, Laser.L1), Color.FromRgb(227, 26, 28) },
        { Tuple.Create(0u, Camera.C2, Laser.L1), Color.FromRgb(251, 154, 153) },
        { Tuple.Create(1u, Camera.C1, Laser.L1), Color.FromRgb(31, 120, 180) },
        { Tuple.Create(1u, Camera.C2, Laser.L1), Color.FromRgb(166, 206, 227) },
        { Tuple.Create(2u, Camera.C1, Laser.L1), Color.FromRgb(51, 160, 44) },
        { Tuple.Create(2u, Camera.C2, Laser.L1), Color.FromRgb(178, 223, 138) },
        { Tuple.Create(3u, Camera.C1, Laser.L1), Color.FromRgb(255, 127, 0) },
        { Tuple.Create(3u, Camera.C2, Laser.L1), Color.FromRgb(253, 191, 111) },
        { Tuple.Create(4u, Camera.C1, Laser.L1), Color.FromRgb(106, 61, 154) },
        { Tuple.Create(4u, Camera.C2, Laser.L1), Color.FromRgb(202, 178, 214) },
        { Tuple.Create(5u, Camera.C1, Laser.L1), Color.FromRgb(177, 89, 40) },
        { Tuple.Create(5u, Camera.C2, Laser.L1), Color.FromRgb(255, 255, 153) },
        { Tuple.Create(6u, Camera.C1, Laser.L1), Color.FromRgb(255, 0, 0) },
        { Tuple.Create(6u, Camera.C2, Laser.L1), Color.FromRgb(255, 165, 0) },
        { Tuple.Create(7u, Camera.C1, Laser.L1), Color.FromRgb(215, 41, 240) },
        { Tuple.Create(7u, Camera.C2, Laser.L1), Color.FromRgb(106, 255, 0) },
        { Tuple.Create(8u, Camera.C1, Laser.L1), Color.FromRgb(20, 0, 255) },
        { Tuple.Create(8u, Camera.C2, Laser.L1), Color.FromRgb(228, 255, 0) },
        { Tuple.Create(9u, Camera.C1, Laser.L1), Color.FromRgb(113, 25, 36) },
        { Tuple.Create(9u, Camera.C2, Laser.L1), Color.FromRgb(122, 255, 0) },
        { Tuple.Create(10u, Camera.C1, Laser.L1), Color.FromRgb(0, 243, 255) },
        { Tuple.Create(10u, Camera.C2, Laser.L1), Color.FromRgb(159, 0, 255) },
        { Tuple.Create(11u, Camera.C1, Laser.L1), Color.FromRgb(204, 204, 204) },
        { Tuple.Create(11u, Camera.C2, Laser.L1), Color.FromRgb(0, 207, 53) },
    };

    /// <summary>
    /// Static, so all instances share it; the NONE entry is the fallback for any laser missing from
    /// the table.
    /// </summary>
    private static Dictionary<Laser, Color> laserColors = new() {
        { Laser.L1, (Color)ColorConverter.ConvertFromString("#e41a1c") },
        { Laser.L2, (Color)ColorConverter.ConvertFromString("#377eb8") },
        { Laser.L3, (Color)ColorConverter.ConvertFromString("#4daf4a") },
        { Laser.L4, (Color)ColorConverter.ConvertFromString("#984ea3") },
        { Laser.L5, (Color)ColorConverter.ConvertFromString("#ff7f00") },
        { Laser.L6, (Color)ColorConverter.ConvertFromString("#ffff33") },
        { Laser.L7, (Color)ColorConverter.ConvertFromString("#a65628") },
        { Laser.L8, (Color)ColorConverter.ConvertFromString("#f781bf") },
        { Laser.NONE, (Color)ColorConverter.ConvertFromString("#999999") },
    };

    /// <summary>
    /// Static fallback table per camera; the NONE entry is returned for any camera missing from it.
    /// </summary>
    private static Dictionary<Camera, Color> cameraColors = new() {
        { Camera.C1, Colors.Red },
        { Camera.C2, Colors.Orange },
        { Camera.NONE, Colors.White }
    };

    /// <summary>
    /// Adds or replaces the override even for items that are not camera driven, although
    /// GetItemColor never reads it for those items.
    /// </summary>
    public void SetItemColor(AlignableItem item, Color color) {
        colors[Tuple.Create(item.Head.Id, item.Camera, item.Laser)] = color;

        OnItemColorChanged();
    }

    /// <summary>
    /// For example, a camera-driven item on head 12 with C1 has no seeded key, so it gets the C1
    /// default, Colors.Red.
    /// </summary>
    public Color GetItemColor(AlignableItem item) {
        if (item.IsCameraDriven &&
            colors.ContainsKey(Tuple.Create(item.Head.Id, item.Camera, item.Laser))) {
            return colors[Tuple.Create(item.Head.Id, item.Camera, item.Laser)];
        }

        return GetItemDefaultColor(item);
    }

    public OxyColor GetItemOxyColor(AlignableItem item) {
        // Calls GetItemColor once for each channel; the channels match as long as the table does
        // not change between the calls.
        return OxyColor.FromArgb(GetItemColor(item).A, GetItemColor(item).R, GetItemColor(item).G, GetItemColor(item).B);
    }

    public SolidColorBrush GetItemBrush(AlignableItem item) {
        return new (GetItemColor(item));
    }

    public SolidColorBrush GetItemDefaultBrush(AlignableItem item) {
        return new(GetItemDefaultColor(item));
    }
    
    /// <summary>
    /// A camera-driven item gets its camera default even when that camera is NONE, which gives
    /// White.
    /// </summary>
    public Color GetItemDefaultColor(AlignableItem item) {
        if (!item.IsCameraDriven) {
            return GetDefaultColor(item.Laser);
        }

        return GetDefaultColor(item.Camera);
    }

    /// <summary>
    /// Chooses by camera rather than by IsCameraDriven: (NONE, L2) gives the L2 default, while (C1,
    /// any laser) gives Red.
    /// </summary>
    public Color GetItemDefaultColor(Camera camera, Laser laser) {
        if (camera != Camera.NONE) {
            return GetDefaultColor(camera);
        }
        return GetDefaultColor(laser);
    }

    public void ResetItemColor(AlignableItem item) {
        // Only an existing key is overwritten; its entry stays in the table and now holds the
        // default, and a missing key is not added.
        if (colors.ContainsKey(Tuple.Create(item.Head.Id, item.Camera, item.Laser))) {
            colors[Tuple.Create(item.Head.Id, item.Camera, item.Laser)] = GetItemDefaultColor(item);
            
        }
        OnItemColorChanged();
    }

    public void ResetAllColors() {
        // Also removes the seeded entries, which are not restored, so every item shows its default
        // until SetItemColor is called again.
        colors.Clear();
        OnItemColorChanged();
    }

    public Color GetDefaultColor(Laser l) {
        if (!laserColors.ContainsKey(l)) {
            return laserColors[Laser.NONE];
        }

        return laserColors[l];
    }

    public SolidColorBrush GetDefaultBrush(Laser l) {
        return new(GetDefaultColor(l));
    }

    public Color GetDefaultColor(Camera c) {
        if (!cameraColors.ContainsKey(c)) {
            return cameraColors[Camera.NONE];
        }

        return cameraColors[c];
    }

    public SolidColorBrush GetDefaultBrush(Camera c) {
        return new(GetDefaultColor(c));
    }

    public bool DarkMode { get; set; } = false;
    /// <summary>
    /// The null-conditional call skips raising the event when there are no subscribers.
    /// </summary>
    protected virtual void OnItemColorChanged() {
        ItemColorChanged?.Invoke(this, EventArgs.Empty);
    }
}
