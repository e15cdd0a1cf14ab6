/*
 * Shared base for editor workspaces. Each is a Caliburn.Micro screen tied to the single
 * ScanSystemManager that tracks one active alignable item. The model state properties are computed
 * from the manager and re-announced whenever it loads a model. Item navigation wraps around the
 * model's item list and always goes through the overridable SetActiveItem.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using RalveNia.Controls;
using RalveNia.Interfaces;
using RalveNia.Models;
using ScanSystemBuilder;
using ScanSystemBuilder.Dto;

namespace RalveNia.Workspaces
{
    public abstract class WorkspaceBase : Screen, IWorkspace, IChild
    {
        protected ScanSystemManager manager;
        private AlignableItem activeItem;

        public abstract string Id { get; }

        public abstract string WorkspaceName { get; }

        public abstract string WorkspaceIcon { get; }

        public PlotToolsViewModel PlotTools { get; }

        protected NLog.ILogger Logger { get; }

        public virtual int RequestedToolbarIndex { get; } = 10;

        /// <summary>
        /// These act as Caliburn.Micro guard properties for the navigation methods of matching
        /// name, and setting them raises no change notification.
        /// </summary>
        public bool CanGoToPreviousAlignableItem { get; set; } = true;

        public bool CanGoToNextAlignableItem { get; set; } = true;

        protected WorkspaceBase()
        {
            manager = IoC.Get<ScanSystemManager>();
            PlotTools = IoC.Get<PlotToolsViewModel>();
            if (Logger == null)
            {
                Logger = NLog.LogManager.GetCurrentClassLogger();
            }

            // The four model properties below have no setters, so this handler is what tells
            // bindings they changed after a load.
            manager.ModelLoaded += (s, e) =>
            {
                NotifyOfPropertyChange(nameof(Model));
                NotifyOfPropertyChange(nameof(HasModel));
                NotifyOfPropertyChange(nameof(ModelIsEmpty));
                NotifyOfPropertyChange(nameof(ModelHasChanges));
            };
            Activated += (sender, args) => { WorkspaceActivated(); return Task.CompletedTask; };
            // Deactivation work runs on a thread-pool task that is not awaited, so overrides must
            // marshal any UI access and may still be running when the next activation starts.
            Deactivated += (sender, args) => Task.Run(WorkspaceDeactivated);
        }

        public ScanSystemDto Model => manager.Model;

        public bool HasModel => manager.Model != null;

        public bool ModelIsEmpty => HasModel && Model.AlignableItems.Count == 0;

        public bool ModelHasChanges => HasModel && Model.HasChanges;

        public void Show()
        {
            ((IConductor)Parent).ActivateItemAsync(this);
        }

        protected virtual void WorkspaceActivated()
        {
        }

        protected virtual void WorkspaceDeactivated()
        {
        }

        public virtual void SetActiveItem(AlignableItem item)
        {
            ActiveItem = item;
        }

        public void GoToPreviousAlignableItem()
        {
            if (HasModel && ActiveItem != null && !ModelIsEmpty)
            {
                var index = Model.AlignableItems.IndexOf(ActiveItem);
                // At the first item, or when IndexOf gives -1 for an item not in the list, this
                // wraps to the last item. With 3 items, index 0 goes to index 2.
                if (index >= 1)
                {
                    SetActiveItem(Model.AlignableItems[index - 1]);
                    return;
                }

                SetActiveItem(Model.AlignableItems[Model.AlignableItems.Count - 1]);
            }
        }

        public void GoToNextAlignableItem()
        {
            if (HasModel && ActiveItem != null && !ModelIsEmpty)
            {
                var index = Model.AlignableItems.IndexOf(ActiveItem);
                // Wraps from the last item to the first; an item not in the list gives -1 and so
                // moves to index 0.
                if (index < Model.AlignableItems.Count - 1)
                {
                    SetActiveItem(Model.AlignableItems[index + 1]);
                    return;
                }

                SetActiveItem(Model.AlignableItems[0]);
            }
        }

        protected virtual void NewItemActivated()
        {
        }

        protected virtual void ItemDeactivated(AlignableItem item)
        {
        }

        public AlignableItem ActiveItem
        {
            get => activeItem;
            set
            {
                if (Equals(value, activeItem))
                {
                    return;
                }

                // The hook receives the outgoing item, which may be null, before the field
                // changes. NewItemActivated runs after the notification and reads the new item.
                ItemDeactivated(activeItem);
                activeItem = value;
                NotifyOfPropertyChange(() => ActiveItem);
                NewItemActivated();
            }
        }
    }
}
