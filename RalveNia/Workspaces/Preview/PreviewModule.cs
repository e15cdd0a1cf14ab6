/*
 * Registers the preview workspace as an IWorkspace, one shared PreviewPlot, and IPreviewSettings
 * read from a fixed JSON file under the user's local application data folder, independent of
 * IEnvironmentService.
 */
using System;
using System.IO;
using Autofac;
using Config.Net;
using RalveNia.Interfaces;

namespace RalveNia.Workspaces.Preview
{
    public class PreviewModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<PreviewViewModel>().As<IWorkspace>().SingleInstance();
            builder.RegisterType<PreviewPlot>().AsSelf().SingleInstance();
            builder.Register(c => new ConfigurationBuilder<IPreviewSettings>()
                    .UseJsonFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RalveNia", "PreviewSettings"))
                    .Build())
                .As<IPreviewSettings>().SingleInstance();
        }
    }
}
