/*
 * Carries the scan system before and after a load. Either can be null; for example, a null
 * NewSystem is treated as an unload.
 */
using System;
using ScanSystemBuilder.Dto;

namespace RalveNia.Events
{
    public class ModelLoadedEventArgs : EventArgs
    {
        public ScanSystemDto? OldSystem { get; }
        public ScanSystemDto? NewSystem { get; }

        public ModelLoadedEventArgs(ScanSystemDto? oldSystem, ScanSystemDto? newSystem)
        {
            OldSystem = oldSystem;
            NewSystem = newSystem;
        }
    }
}
