/*
 * Event data listing the scan heads added to and removed from a scan system in one change; the
 * sequences are stored as given, so lazy ones are enumerated by each reader.
 */
using System;
using System.Collections.Generic;
using ScanSystemBuilder.Dto;

namespace ScanSystemBuilder.Events
{
    public class ScanSystemModifiedEventArgs : EventArgs
    {
        public IEnumerable<ScanHeadDto> AddedHeads { get; }
        public IEnumerable<ScanHeadDto> RemovedHeads { get; }

        public ScanSystemModifiedEventArgs(
            IEnumerable<ScanHeadDto> addedHeads,
            IEnumerable<ScanHeadDto> removedHeads)
        {
            AddedHeads = addedHeads;
            RemovedHeads = removedHeads;
        }
    }
}
