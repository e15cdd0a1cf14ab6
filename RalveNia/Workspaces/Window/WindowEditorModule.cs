/*
 * Autofac registrations: the window editor view model as a single shared IWorkspace, and the
 * interactive plot model as a singleton.
 */
using Autofac;
using RalveNia.Interfaces;

namespace RalveNia.Workspaces.Window;

public class WindowEditorModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<WindowEditorViewModel>().As<IWorkspace>().SingleInstance();

        builder.RegisterType<InteractivePlotModel>().AsSelf().SingleInstance();
    }
}
