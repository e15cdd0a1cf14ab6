/*
 * Registers the alignment editor view model as an IWorkspace, together with its plot model and
 * ErrorLimitChecker, each as one shared Autofac instance.
 */
using Autofac;
using Caliburn.Micro;
using RalveNia.Interfaces;

namespace RalveNia.Workspaces.Alignment;

/// <summary>
/// The Autofac Module for Alignment Workspace
/// </summary>
public class AlignmentModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<AlignmentEditorViewModel>().As<IWorkspace>().SingleInstance();
        builder.RegisterType<AlignmentPlotModel>().AsSelf().SingleInstance();
        builder.RegisterType<ErrorLimitChecker>().AsSelf().SingleInstance();
    }
}
