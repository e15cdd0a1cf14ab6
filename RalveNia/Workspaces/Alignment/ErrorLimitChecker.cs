/*
 * Grades an alignment fit error as Ok, Warn, Error or Unknown against two length thresholds from
 * configuration, and maps that grade to a display brush. Both thresholds are parsed once in the
 * constructor and fall back to 0.020 in and 0.040 in when parsing throws. The model, whose units
 * decide how a raw error value is read, is captured on every model load, so grading yields Unknown
 * until the first load.
 */
using Caliburn.Micro;
using JoeScan.Pinchot;
using RalveNia.Events;
using RalveNia.Helpers;
using RalveNia.Interfaces;
using RalveNia.Models;
using ScanSystemBuilder;
using ScanSystemBuilder.Dto;
using System;
using System.Windows.Controls;
using System.Windows.Media;
using RalveNia.AutoAlign;
using RalveNia.Workspaces.Alignment;
using ToastNotifications.Core;
using UnitsNet;
using Brushes = System.Windows.Media.Brushes;
using ComboBox = System.Windows.Controls.ComboBox;
using NLog;
using Point = System.Windows.Point;
using ScanSystem = ScanSystemBuilder.Dto.ScanSystemDto;
using Units = UnitsNet.Units;

namespace RalveNia.Workspaces.Alignment;

public class ErrorLimitChecker
{
    /// <summary>
    /// Both thresholds are compared in millimetres, so the configured strings may use any length
    /// unit the parser accepts, such as "0.020 in".
    /// </summary>
    private IQuantity WarnThreshold { get; init; }
    private IQuantity ErrorThreshold { get; init; }

    public IRalveNiaConfiguration Settings { get; }

    public ILogger Logger { get; }

    public enum AlignmentQuality
    {
        Unknown = 0,
        Ok,
        Warn,
        Error
    }

    public ErrorLimitChecker(ScanSystemManager manager, IRalveNiaConfiguration settings, ILogger logger)
    {
        Settings = settings;
        Logger = logger;
        try
        {
            WarnThreshold = Quantity.Parse(typeof(Length), Settings.AlignmentWarnThreshold);
        }
        catch (Exception _)
        {
            Logger.Error($"Failed to parse setting AlignmentWarnThreshold ({Settings.AlignmentWarnThreshold}). Using default of 20/1000\" ");
            WarnThreshold = Quantity.Parse(typeof(Length), "0.020 in");
        }

        try
        {
            ErrorThreshold = Quantity.Parse(typeof(Length), Settings.AlignmentErrorThreshold);
        }
        catch (Exception _)
        {
            Logger.Error($"Failed to parse setting AlignmentErrorThreshold ({Settings.AlignmentErrorThreshold}). Using default of 40/1000\" ");
            ErrorThreshold = Quantity.Parse(typeof(Length), "0.040 in");
        }
        // The model field is assigned only here, on each model load.
        manager.ModelLoaded += (_, _) => model = manager.Model;
    }

    private ScanSystemDto? model;

    public AlignmentQuality CheckErrorLimit(double? val)
    {
        if (val is not null)
        {
            // This 1000-inch starting length remains only if the model's units match none of the
            // cases below.
            IQuantity errorLength = Length.FromInches(1000);

            if (double.IsNaN(val.Value)) return AlignmentQuality.Unknown;
            if (model is null) return AlignmentQuality.Unknown;
            switch (model.Units)
            {
            case ScanSystemUnits.INCHES:
                errorLength = Length.FromInches(val.Value);
                break;
            case ScanSystemUnits.MILLIMETERS:
                errorLength = Length.FromMillimeters(val.Value);
                break;
            case ScanSystemUnits.Unknown:
                return AlignmentQuality.Unknown;
            }

            // Example with default thresholds and inch units: 0.03 becomes 0.762 mm, above Warn's
            // 0.508 mm but not Error's 1.016 mm, so the result is Warn.
            if (errorLength.ToUnit(Units.LengthUnit.Millimeter).Value > ErrorThreshold.ToUnit(Units.LengthUnit.Millimeter).Value) return AlignmentQuality.Error;
            if (errorLength.ToUnit(Units.LengthUnit.Millimeter).Value > WarnThreshold.ToUnit(Units.LengthUnit.Millimeter).Value) return AlignmentQuality.Warn;
            // An error of about zero is checked last and graded Unknown rather than Ok, so a zero
            // value gets no colour.
            if (((double)errorLength.ToUnit(Units.LengthUnit.Millimeter).Value).ApproximatelyEquals(0)) return AlignmentQuality.Unknown;
            return AlignmentQuality.Ok;
        }

        return AlignmentQuality.Unknown;
    }

    public SolidColorBrush? AlignmentQualityToColor(double? val)
    {
        var errorQuality = CheckErrorLimit(val);
        // Unknown yields null, so no colour is supplied.
        return errorQuality switch
        {
            AlignmentQuality.Ok => new SolidColorBrush(Colors.GreenYellow),
            AlignmentQuality.Warn => new SolidColorBrush(Colors.Orange),
            AlignmentQuality.Error => new SolidColorBrush(Colors.Red),
            AlignmentQuality.Unknown => null,
            _ => null
        };
    }
}
