/*
 * Holds the currently loaded scan system model and notifies both bindings and ModelLoaded
 * subscribers when it is replaced or cleared.
 */
using Caliburn.Micro;
using RalveNia.Events;
using ScanSystemBuilder.Dto;

using System;


namespace RalveNia.Models
{

  public class ScanSystemManager : PropertyChangedBase
  {
    public event EventHandler<ModelLoadedEventArgs>? ModelLoaded;

    private ScanSystemDto? model;

    public ScanSystemDto? Model
    {
      get
      {
        return model;
      }
      set
      {
        if (this.model == value) return;
        // The args capture the previous and the new model before the field is overwritten. Setting
        // null also raises ModelLoaded.
        ModelLoadedEventArgs args = new ModelLoadedEventArgs(this.model, value);
        this.model = value;
        this.NotifyOfPropertyChange(() => this.Model);

        OnModelLoaded(args);
      }
    }



    protected virtual void OnModelLoaded(ModelLoadedEventArgs e)
    {
      ModelLoaded?.Invoke(this, e);
    }
  }
}
