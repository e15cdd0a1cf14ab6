/*
 * Registers the phase editor as an IWorkspace singleton, so every resolution yields the same
 * instance.
 */
using Autofac;
using RalveNia.Interfaces;
namespace RalveNia.Workspaces.Phasing;

public class PhaseEditorModule : Module {
    protected override void Load(ContainerBuilder builder) {
        builder.RegisterType<PhaseEditorViewModel>().As<IWorkspace>().SingleInstance();
    }
}
