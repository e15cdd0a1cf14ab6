/*
 * Workspace for editing the exclusion mask of each alignable item over a live camera preview. Each
 * item has a working ExclusionMaskDto kept in a cache, so edits survive switching items until Save
 * or Revert. Canvas edits arrive through MasksEdited, are copied into ActiveMask and pushed to the
 * preview. Activating the workspace builds a temporary scan system for the preview, and
 * deactivating it stops, disconnects and disposes that system.
 */
using Autofac;
using Caliburn.Micro;
using JoeScan.Pinchot;
using RalveNia.Helpers;
using RalveNia.Interfaces;
using RalveNia.Services;
using NLog;
using ScanSystemBuilder;
using ScanSystemBuilder.Dto;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalveNia.Workspaces.ExclusionMasks
{
	public class ExclusionMaskEditorViewModel : WorkspaceBase
	{
		public override string Id => "ExclusionMasks";
		public override string WorkspaceName => "Masks";
		public override string WorkspaceIcon => char.ConvertFromUtf32(984420);
		public override int RequestedToolbarIndex => 3;


		public CanvasOverlayViewModel CanvasOverlay { get; }

		public LiveVideoViewModel CameraPreview { get; }

		/// <summary>
		/// Reference check only. Assigning a new mask object reloads the canvas, and Refresh then
		/// re-notifies CanSave, CanRevert and HasUnsavedChanges.
		/// </summary>
		public ExclusionMaskDto ActiveMask
		{
			get => activeMask;
			set
			{
				if (ReferenceEquals(value, activeMask))
				{
					return;
				}

				activeMask = value;
				Logger.Debug($"ActiveMask Changed: copying {activeMask?.MaskRects?.Count} rects to CanvasOverlay");
				CanvasOverlay.SetMaskRects(activeMask?.MaskRects);

				Refresh();
			}
		}

		/// <summary>
		/// Compares the item's stored mask with the working mask; it is false when no item is
		/// active.
		/// </summary>
		public bool HasUnsavedChanges => ActiveItem == null ? false : !ActiveItem.Mask.Equals(ActiveMask);

		public bool CanSave => HasUnsavedChanges;

		public bool CanRevert => CanSave;

		/// <summary>
		/// Working masks keyed by item. The handler added in the constructor clears it whenever a
		/// model loads, because cached masks belong to the previous model's items.
		/// </summary>
		private readonly Dictionary<AlignableItem, ExclusionMaskDto> cache = new Dictionary<AlignableItem, ExclusionMaskDto>();
		private ExclusionMaskDto activeMask;
		private JoeScan.Pinchot.ScanSystem tempSystem;

		public ExclusionMaskEditorViewModel(CanvasOverlayViewModel canvasOverlay, LiveVideoViewModel cameraPreview)
		{
			this.CanvasOverlay = canvasOverlay;
			this.CanvasOverlay.MasksEdited += this.CanvasOverlayOnMasksEdited;
			this.CameraPreview = cameraPreview;

			Logger.Info("Exclusion Mask Editor View Model Created");
			manager.ModelLoaded += (sender, args) => { cache.Clear(); };
		}

		protected override void NewItemActivated()
		{
			// When no item is active or the workspace is inactive, the preview mask is cleared and
			// nothing is loaded.
			if(ActiveItem == null || IsActive == false)
			{
				Logger.Debug("No ActiveItem or Workspace not active, not activating new item");
				CameraPreview.ExclusionMask = null;
				return;
			}
			Logger.Debug("Activated new AlignableItem (" + ActiveItem.Title + ") in Exclusion Mask Editor");

			if (!cache.ContainsKey(ActiveItem))
			{
				Logger.Debug("Not found in Cache. Creating new ExclusionMaskDto for " + ActiveItem.Title);
				// The working mask is built from the item's stored Mask only on a cache miss, so
				// earlier unsaved edits are kept.
				cache[ActiveItem] = new ExclusionMaskDto(ActiveItem.Mask);
			}
			this.ActiveMask = cache[ActiveItem];
			CameraPreview.ExclusionMask = ActiveMask;

			NotifyOfPropertyChange(() => HasUnsavedChanges);
			NotifyOfPropertyChange(() => CanSave);
			NotifyOfPropertyChange(() => CanRevert);

			CameraPreview.CurrentItem = ActiveItem;
		}



		protected override void WorkspaceActivated()
		{
			Logger.Info("Exclusion Mask Workspace Activated");

			// The preview system is created with NoPhaseTable, and only when a model exists;
			// otherwise the preview gets null.
			tempSystem = HasModel ? manager.Model.CreatePinchot(ScanSystemCreationFlags.NoPhaseTable) : null;
			CameraPreview.CurrentSystem = tempSystem;

			if (ActiveItem == null)
			{
				ActiveItem = Model?.AlignableItems.FirstOrDefault();
			}

			CameraPreview.Start();

			Refresh();
		}


		protected override void WorkspaceDeactivated()
		{
			Logger.Info("Exclusion Mask Workspace Deactivated");
			CameraPreview.CurrentSystem = null;
			// Order matters: scanning stops before disconnect, and disposal comes last.
			if (tempSystem != null)
			{
				if (tempSystem.IsConnected)
				{
					if (tempSystem.IsScanning)
					{
						tempSystem.StopScanning();
					}
					tempSystem.Disconnect();
				}
				tempSystem.Dispose();
				tempSystem = null;
			}
		}

		public void Save()
		{
			ActiveItem.Mask.SetRects(ActiveMask.MaskRects);
			// Dropping the cache entry makes NewItemActivated rebuild the working mask from the
			// just-saved Mask, so HasUnsavedChanges becomes false.
			cache.Remove(ActiveItem);
			NewItemActivated();

			NotifyOfPropertyChange(() => HasUnsavedChanges);
			NotifyOfPropertyChange(() => CanSave);
			NotifyOfPropertyChange(() => CanRevert);
		}

		public void Revert()
		{
			// Discards the working mask; NewItemActivated then rebuilds it from the stored Mask
			// and reloads the canvas.
			cache.Remove(ActiveItem);
			NewItemActivated();
		}

		public void DeleteSelected()
		{
			CanvasOverlay.DeleteSelected();
		}

		public void DeleteAll()
		{
			CanvasOverlay.DeleteAll();
		}

		private void CanvasOverlayOnMasksEdited(object sender, EventArgs e)
		{
			Logger.Debug($"MasksEdited Event Received, copying {CanvasOverlay.GetMaskRects().Count()} rects to ActiveMask");
			// Rects are taken from the canvas each time an edit is reported, so ActiveMask always
			// matches what is drawn.
			ActiveMask.SetRects(CanvasOverlay.GetMaskRects());
			CameraPreview.ExclusionMask = ActiveMask;
			Refresh();
		}

	}


	public class ExclusionMaskModule : Autofac.Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			// Single instance, so the cache and the temporary system outlive separate activations.
			builder
				.RegisterType<ExclusionMaskEditorViewModel>()
				.As<IWorkspace>()
				.SingleInstance();
		}
	}
}
