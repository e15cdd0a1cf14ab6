// Stand-in for Autofac.Extras.NLog: gives each component's NLog ILogger constructor parameter a logger named after the component
using Autofac;
using Autofac.Core;
using Autofac.Core.Registration;
using Autofac.Core.Resolving.Pipeline;
using NLog;

namespace Autofac.Extras.NLog;

public class NLogModule : Module
{
    private static readonly ResolvedParameter LoggerParameter = new(
        (p, _) => p.ParameterType == typeof(ILogger),
        (p, _) => LogManager.GetLogger(p.Member.DeclaringType!.FullName));

    protected override void AttachToComponentRegistration(IComponentRegistryBuilder componentRegistry, IComponentRegistration registration)
    {
        registration.PipelineBuilding += (_, pipeline) =>
            pipeline.Use(PipelinePhase.ParameterSelection, (context, next) =>
            {
                context.ChangeParameters(context.Parameters.Append(LoggerParameter));
                next(context);
            });
    }
}
