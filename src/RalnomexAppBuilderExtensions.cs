/*
 * Registers an AppConnect server on the given port, 9778 by default. TryAddEnumerable adds the
 * initializer only once, while each call adds another registration, so calling this twice starts
 * two servers.
 */
using Ralnomex.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Ralnomex.AppConnect
{
    public static class RalnomexAppBuilderExtensions
    {
        public static RalnomexAppBuilder EnableAppConnect(this RalnomexAppBuilder appBuilder, int port = 9778)
        {
            appBuilder.Services.AddSingleton(new AppConnectRegistration(port));

            appBuilder.Services.TryAddEnumerable(
                ServiceDescriptor.Transient<IRalnomexInitializeService, AppConnectInitializer>()
            );

            return appBuilder;
        }
    }
}
