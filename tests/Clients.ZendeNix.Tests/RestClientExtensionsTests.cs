/*
 * Checks that SafeExecute, aimed at a loopback port with nothing listening, hands back a response
 * carrying the connection error and logs exactly one failed attempt.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Clients.ZendeNix.Extensions;
using Clients.ZendeNix.Models;
using RestSharp;
using Serilog;
using Xunit;

namespace Clients.ZendeNix.Tests
{
    public class RestClientExtensionsTests
    {
        [Fact]
        public void SafeExecuteRetriesAndHandsBackFailedResponse()
        {
            // Binding to port 0 lets the system pick a free port. Stopping the listener right away
            // leaves that port closed, so the request cannot connect.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var retries = 0;
            // The filter counts events whose template starts with "Request failed" and excludes
            // every event, so nothing is written. The counter is how the test observes the
            // attempts.
            var logger = new LoggerConfiguration()
                .Filter.ByExcluding(logEvent =>
                {
                    if (logEvent.MessageTemplate.Text.StartsWith("Request failed"))
                    {
                        retries++;
                    }

                    return true;
                })
                .CreateLogger();
            var client = new RestClient(new RestClientOptions { BaseUrl = new Uri($"http://127.0.0.1:{port}/") });

            var response = client.SafeExecute<ResponseBase>(new RestRequest("operation/result"), logger, 1, 0);

            Assert.NotNull(response.ErrorException);
            Assert.Equal(1, retries);
        }
    }
}
