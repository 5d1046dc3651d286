/*
 * Holds the requested port for one AppConnect server. When initialized, it builds the fixed list
 * of message services and starts a server with them, moving to the next port each time startup
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Ralnomex.AppConnect
{
    internal class AppConnectRegistration
    {
        public AppConnectRegistration(int port)
        {
            _port = port;
        }

        internal void Initialize()
        {
            var services = new List<IService>
            {
                new ConnectService(),
                new CommandService(),
                new HotReloadService(),
                new DeviceProfilesService(),
                new ItemsTreeService(),
                new UITestService()
            };

            // Five attempts on consecutive ports: starting from 9778 it tries 9778 through 9782.
            // After a failure the port has already been incremented, so the failure line prints
            // port - 1, which is the last port tried.
            var retry = 5;
            string errorMessage = "";
            var port = _port;
            while (retry-- > 0)
            {
                try
                {
                    Server.Start(IPAddress.Any, port, services);

                    // Clearing the message after a successful start is what the success check
                    // below relies on.
                    errorMessage = "";
                }
                catch (Exception e)
                {
                    port++;

                    errorMessage = e.Message;

                    continue;
                }

                break;
            }

            if (string.IsNullOrEmpty(errorMessage))
            {
                Console.WriteLine($"AppConnect started on port {port}...");
            }
            else
            {
                Console.WriteLine($"AppConnect not started on port {port - 1}...\n {errorMessage}");
            }
        }

        private readonly int _port;
    }
}
