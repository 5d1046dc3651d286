/*
 * Starts every AppConnect server set up when the app was built. The host's initialize phase calls
 * Initialize, which asks each injected registration to start its own server.
 */
using System;
using System.Collections.Generic;
using Ralnomex.Hosting;

namespace Ralnomex.AppConnect
{
    internal class AppConnectInitializer : IRalnomexInitializeService
    {
        public AppConnectInitializer(IEnumerable<AppConnectRegistration> appConnectRegistrations)
        {
            _appConnectRegistrations = appConnectRegistrations;
        }
 
        public void Initialize(IServiceProvider serviceProvider)
        {
            // A null sequence means nothing was registered, so startup is skipped instead of
            // throwing.
            if (_appConnectRegistrations != null)
            {
                foreach (var registration in _appConnectRegistrations)
                {
                    registration.Initialize();
                }
            }
        }
        
        private readonly IEnumerable<AppConnectRegistration> _appConnectRegistrations;
    }
}
