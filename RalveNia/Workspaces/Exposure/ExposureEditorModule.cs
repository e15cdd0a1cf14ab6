/*
 * Registers the exposure editor view model with Autofac as one shared IWorkspace instance.
 */
using Autofac;
using RalveNia.Interfaces;
namespace RalveNia.Workspaces.Exposure;

public class ExposureEditorModule : Module {
    protected override void Load(ContainerBuilder builder) {
        builder.RegisterType<ExposureEditorViewModel>().As<IWorkspace>().SingleInstance();
    }
}
