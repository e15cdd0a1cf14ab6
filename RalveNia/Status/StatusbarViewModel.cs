/*
 * Mirrors the latest scan-sync status of whichever scan system the manager currently holds, for
 * display in the status bar. On each model load the update handler moves from the old system's
 * event to the new one. Every update copies the serial number, time, encoder value and sync-input
 * state into properties, then refreshes all bindings.
 */
using Caliburn.Micro;
using JoeScan.Pinchot;
using RalveNia.Events;
using RalveNia.Models;
using System;

namespace RalveNia.Status
{
    public class StatusbarViewModel : Screen
    {
        public ScanSystemManager Manager { get; }

        public uint? ScanSyncSerial { get; private set; }

        public ulong? GlobalTime { get; private set; }

        public long? EncoderValue { get; private set; }

        public bool SyncInputHigh { get; private set; }

        public StatusbarViewModel(ScanSystemManager manager)
        {
            Manager = manager;
            manager.ModelLoaded += ManagerLoaded;
        }

        private void ManagerLoaded(object sender, ModelLoadedEventArgs e)
        {
            if (e.OldSystem is not null)
            {
                e.OldSystem.ScanSyncUpdateEvent -= ScanSyncReceiverOnScanSyncUpdate;
            }

            if (e.NewSystem is not null)
            {
                e.NewSystem.ScanSyncUpdateEvent += ScanSyncReceiverOnScanSyncUpdate;
            }
        }

        private void ScanSyncReceiverOnScanSyncUpdate(object sender, ScanSyncUpdateEvent e)
        {
            var data = e.Data;
            ScanSyncSerial = data.SerialNumber;
            // Integer division gives whole seconds and truncates: 2,999,999,999 ns becomes 2.
            GlobalTime = data.LastTimestampNs / 1_000_000_000;
            EncoderValue = data.EncoderValue;

            SyncInputHigh = data.Flags.HasFlag(EncoderFlags.SYNC_INPUT_HIGH);
            Refresh();
        }
    }
}
