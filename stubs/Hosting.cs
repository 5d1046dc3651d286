// Stand-in for the Ralnomex host framework's hosting part (Ralnomex.Hosting, Ralnomex.Internal):
// the app builder with its service collection, the start-up hook and the [Override] marker.
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Ralnomex.Hosting
{
    public interface IRalnomexInitializeService
    {
        void Initialize(IServiceProvider serviceProvider);
    }

    public class RalnomexAppBuilder
    {
        public IServiceCollection Services { get; } = new ServiceCollection();
    }
}

namespace Ralnomex.Internal
{
    // Marks a class whose public EventFilter(QObject, QEvent) the host calls by name.
    [AttributeUsage(AttributeTargets.Class)]
    public class OverrideAttribute : Attribute
    {
    }
}
