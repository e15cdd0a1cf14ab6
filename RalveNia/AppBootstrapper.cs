/*
 * Sets up the application: it registers settings, logging, the editor workspace modules and shared
 * services in Autofac, adds keyboard triggers to Caliburn.Micro's action parser, and shows the
 * shell on startup. The JSON-backed settings, the scan system and fixture managers, the colour
 * services and the notifier are single instances shared by every workspace that resolves them. The
 * environment and dialog services are created anew on each resolve.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Autofac;
using Autofac.Extras.NLog;
using Caliburn.Micro;
using Config.Net;
using RalveNia.Controls;
using RalveNia.Helpers;
using RalveNia.Input;
using RalveNia.Interfaces;
using RalveNia.Models;
using RalveNia.Services;
using RalveNia.Shell;
using RalveNia.Status;
using MvvmDialogs;
using ScanSystemBuilder.Networking;
using ToastNotifications;
using ToastNotifications.Lifetime;
using ToastNotifications.Position;

namespace RalveNia
{
    public class AppBootstrapper : AutofacBootstrapper
    {
        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            DisplayRootViewFor<ShellViewModel>();
        }

        protected override void ConfigureContainer(ContainerBuilder builder)
        {
            // Both settings objects get their file paths from IEnvironmentService when first
            // resolved, so that service must stay registered, and SingleInstance makes every
            // consumer share one settings object.
            builder.Register(c => new ConfigurationBuilder<ISettings>()
                    .UseJsonFile(c.Resolve<IEnvironmentService>().GetAppSettingsFile())
                    .Build())
                .As<ISettings>().SingleInstance();
            builder.Register(c => new ConfigurationBuilder<IRalveNiaConfiguration>()
                    .UseJsonFile(c.Resolve<IEnvironmentService>().GetAppConfigFile())
                    .Build())
                .As<IRalveNiaConfiguration>().SingleInstance();
            builder.RegisterModule<NLogModule>();
            builder.RegisterType<EnvironmentService>().As<IEnvironmentService>();
            builder.RegisterModule<Workspaces.ScanSystem.ScanSystemEditorModule>();
            builder.RegisterModule<Workspaces.Alignment.AlignmentModule>();
            builder.RegisterModule<Workspaces.ExclusionMasks.ExclusionMaskModule>();
            builder.RegisterModule<Workspaces.Window.WindowEditorModule>();
            builder.RegisterModule<Workspaces.Phasing.PhaseEditorModule>();
            builder.RegisterModule<Workspaces.Exposure.ExposureEditorModule>();
            builder.RegisterModule<Workspaces.Preview.PreviewModule>();
            builder.RegisterModule<Workspaces.Diagnostics.DiagnosticsModule>();
            builder.RegisterType<ScanSystemManager>().AsSelf().SingleInstance();
            builder.RegisterType<FixtureManager>().AsSelf().SingleInstance();
            builder.RegisterType<StatusbarViewModel>().AsSelf().SingleInstance();
            builder.RegisterType<DialogService>().As<IDialogService>();
            builder.RegisterType<AutoAlign.AutoAlign>().AsSelf().SingleInstance();
            builder.RegisterType<ColorService>().As<IItemColorService>().SingleInstance();
            builder.RegisterType<PlotColorService>().As<IPlotColorService>().SingleInstance();
            builder.RegisterType<IPMonitor>().As<INetworkStatusChecker>().SingleInstance();
            builder.RegisterType<FirewallChecker>().AsSelf().SingleInstance();
            // The lambda reads Application.Current.MainWindow only on first resolve, so the
            // notifier must not be resolved before the main window exists. Toasts sit 10 pixels in
            // from the window's bottom-left corner, last 5 seconds, and at most 5 show at once.
            builder.Register(c => new NotifierService(new Notifier(cfg =>
                {
                    cfg.PositionProvider = new WindowPositionProvider(Application.Current.MainWindow, Corner.BottomLeft, 10, 10);
                    cfg.LifetimeSupervisor = new TimeAndCountBasedLifetimeSupervisor(TimeSpan.FromSeconds(5), MaximumNotificationCount.FromCount(5));
                    cfg.Dispatcher = Application.Current.Dispatcher;
                    cfg.DisplayOptions.TopMost = true;
                    cfg.DisplayOptions.Width = 250;
                })))
                .As<NotifierService>().SingleInstance();
        }

        protected override void Configure()
        {
            base.Configure();

            // Keeps the stock trigger factory so that any trigger text not recognised below still
            // gets Caliburn.Micro's normal handling.
            var defaultCreateTrigger = Parser.CreateTrigger;

            Parser.CreateTrigger = (target, triggerText) =>
            {
                // A null trigger text goes straight to the default factory, before any string
                // handling.
                if (triggerText == null)
                {
                    return defaultCreateTrigger(target, null);
                }

                // Strips the brackets and splits on whitespace. For example, "[Key Enter]" becomes
                // ["Key", "Enter"] and yields a KeyTrigger for Key.Enter, with the key name
                // matched case-insensitively.
                var triggerDetail = triggerText
                    .Replace("[", string.Empty)
                    .Replace("]", string.Empty)
                    .Split((char[])null, StringSplitOptions.RemoveEmptyEntries);

                switch (triggerDetail[0])
                {
                    case "Key":
                        var key = (Key)Enum.Parse(typeof(Key), triggerDetail[1], true);
                        return new KeyTrigger { Key = key };

                    case "Gesture":
                        var gesture = (MultiKeyGesture)new MultiKeyGestureConverter().ConvertFrom(triggerDetail[1]);
                        // Only the first key of the gesture's first sequence is kept, along with
                        // its modifiers, and any later keys of a multi-key gesture are dropped.
                        return new KeyTrigger { Modifiers = gesture.KeySequences[0].Modifiers, Key = gesture.KeySequences[0].Keys[0] };

                    default:
                        return defaultCreateTrigger(target, triggerText);
                }
            };
        }
    }
}
