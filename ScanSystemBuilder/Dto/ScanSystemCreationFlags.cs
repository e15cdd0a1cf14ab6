using System;

namespace ScanSystemBuilder.Dto
{
    /// <summary>
    /// What ScanSystemDto.CreatePinchot configures; no flag: raw profiles with the phase table from the items' Phase
    /// </summary>
    [Flags]
    public enum ScanSystemCreationFlags
    {
        /// <summary>Raw profiles with the head's exposure, no phase table</summary>
        ExcludeCalibrationFile = 1,
        NoPhaseTable = 2,
        /// <summary>Every head with its alignment</summary>
        EnableAllHeads = 4,
        /// <summary>Alignment, windows, masks, exposure and phase table</summary>
        All = 8
    }
}
