/*
 * Holds one server-log tab per scan head, keyed by serial, as a Caliburn conductor with one active
 * tab. AddOrRefresh reuses or creates a tab, activates it and reloads its log, and CloseTab
 * removes one. TabControlVisible follows Items.Count and is announced again on every collection
 * change, including removals made from outside this class.
 */
using System.Linq;
using System.Windows;
using Autofac;
using Caliburn.Micro;
using JoeScan.Pinchot;
using RalveNia.Interfaces;
using ScanSystemBuilder.Dto;
using MessageBox = System.Windows.MessageBox;

namespace RalveNia.Workspaces.Diagnostics
{
    public class ServerLogCollectionViewModel : Conductor<ServerLogViewModel>.Collection.OneActive
    {
        private readonly MvvmDialogs.IDialogService dialogService;
        private readonly ISettings settings;
        public bool TabControlVisible => Items.Count > 0;

        public void AddOrRefresh(ScanHeadDto selectedHead)
        {
            // Serial is the key, so a second request for the same head refreshes its existing tab
            // instead of adding a duplicate.
            var tab = Items.FirstOrDefault(q => q.Serial == selectedHead.Serial);
            if (tab == null)
            {
                tab = new ServerLogViewModel(selectedHead,  dialogService, settings);
                Items.Add(tab);
            }
            tab.ActivateAsync();
            tab.RefreshServerLog();
            ActiveItem = tab;
            NotifyOfPropertyChange(() => TabControlVisible);
        }
        
        public void CloseTab(object o)
        {
            if (o is ServerLogViewModel tab)
            {
                Items.Remove(tab);
                NotifyOfPropertyChange(() => TabControlVisible);
            }
        }
        
        public ServerLogCollectionViewModel(MvvmDialogs.IDialogService dialogService, ISettings settings)
        {
            this.dialogService = dialogService;
            this.settings = settings;
            // Subscribing here covers changes made directly on Items by other classes, not just
            // the two methods above.
            Items.CollectionChanged += (_, _) => NotifyOfPropertyChange(() => TabControlVisible);
        }
    }
}
