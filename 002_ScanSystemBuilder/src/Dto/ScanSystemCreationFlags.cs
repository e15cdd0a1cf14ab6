using System;

namespace ScanSystemBuilder.Dto
{
    /// <summary>
    /// What <see cref="ScanSystemDto.CreatePinchot(System.Collections.Generic.IEnumerable{uint}, ScanSystemCreationFlags)"/>
    /// configures. None: raw profiles with the phase table.
    /// </summary>
    [Flags]
    public enum ScanSystemCreationFlags
    {
        /// <summary>Raw profiles, no phase table</summary>
        ExcludeCalibrationFile = 1,
        NoPhaseTable = 2,
        /// <summary>Every head with its alignment</summary>
        EnableAllHeads = 4,
        /// <summary>Alignment, windows, masks, exposure and phase table</summary>
        All = 8
    }
}
