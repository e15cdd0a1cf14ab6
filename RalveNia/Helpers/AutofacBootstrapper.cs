/*
 * Caliburn.Micro bootstrapper backed by Autofac: the window manager, the event aggregator and every
 * view model (any class whose name ends in "ViewModel") are registered before ConfigureContainer
 * adds the application's own registrations, so that IoC.Get and constructor injection resolve them.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Caliburn.Micro;

namespace RalveNia.Helpers
{
    public class AutofacBootstrapper : BootstrapperBase
    {
        private IContainer container;

        public AutofacBootstrapper()
        {
            Initialize();
        }

        protected override void Configure()
        {
            var builder = new ContainerBuilder();
            builder.RegisterType<WindowManager>().As<IWindowManager>().SingleInstance();
            builder.RegisterType<EventAggregator>().As<IEventAggregator>().SingleInstance();
            builder.RegisterAssemblyTypes(typeof(AutofacBootstrapper).Assembly)
                .Where(t => t.Name.EndsWith("ViewModel"))
                .AsSelf();
            ConfigureContainer(builder);
            container = builder.Build();
        }

        protected virtual void ConfigureContainer(ContainerBuilder builder)
        {
        }

        protected override object GetInstance(Type service, string key)
        {
            return string.IsNullOrEmpty(key) ? container.Resolve(service) : container.ResolveNamed(key, service);
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            return (IEnumerable<object>)container.Resolve(typeof(IEnumerable<>).MakeGenericType(service));
        }

        protected override void BuildUp(object instance)
        {
            container.InjectProperties(instance);
        }
    }
}
