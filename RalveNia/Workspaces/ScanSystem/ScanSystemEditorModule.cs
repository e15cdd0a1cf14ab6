/*
 * Autofac module that registers ScanSystemEditorViewModel as an IWorkspace with SingleInstance, so
 * this registration always yields one shared view model.
 */
using System.Text.Json;
using Autofac;
using Caliburn.Micro;
using RalveNia.Dialogs;
using RalveNia.Helpers;
using RalveNia.Interfaces;
using Microsoft.Win32;
using ScanSystemBuilder;

namespace RalveNia.Workspaces.ScanSystem
{
    public class ScanSystemEditorModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ScanSystemEditorViewModel>().As<IWorkspace>().SingleInstance();
        }
    }
}
