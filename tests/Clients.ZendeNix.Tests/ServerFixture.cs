/*
 * Starts the stub server in-process once for the ServerFixture collection and stops it on dispose.
 * In between, it gives tests Settings that point at that server and creates fresh points of sale
 * for them.
 */
using System;
using System.Linq;
using Clients.ZendeNix.Models;
using Clients.ZendeNix.Pos;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using Serilog;
using Xunit;

namespace Clients.ZendeNix.Tests
{
    /// <summary>
    /// Заглушка сервера ZendeNix, запущенная в процессе тестов на свободном порту
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public const string ApiKey = "test-api-key";
        public const string UserToken = "test-user-token";

        private readonly WebApplication _application;

        public Uri Server { get; }

        public ILogger Logger { get; } = new LoggerConfiguration().CreateLogger();

        public ServerFixture()
        {
            // Build reads ApiKey and UserToken from configuration, which these command-line
            // switches fill. Port 0 lets the system choose a free port.
            _application = global::ZendeNix.Server.Program.Build(new[] { "--urls", "http://127.0.0.1:0", "--ApiKey", ApiKey, "--UserToken", UserToken });
            _application.Start();
            // After Start, Urls holds the bound address. The trailing slash makes relative paths
            // such as "pay/…" resolve beneath it.
            Server = new Uri(_application.Urls.First() + "/");
        }

        public Settings Settings(string posKey)
        {
            return new Settings { Server = Server, ApiKey = ApiKey, UserToken = UserToken, PosKey = posKey, PayLifetimeInSecond = 60 };
        }

        public string CreatePosKey()
        {
            // Each call creates a new point, so tests using different keys never share operations.
            return new PosClient(Logger, Settings(null)).CreatePost("Касса").PosKey;
        }

        public void Dispose()
        {
            _application.StopAsync().GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// Test classes marked with this collection share one fixture instance, and xUnit does not run
    /// them in parallel with each other.
    /// </summary>
    [CollectionDefinition(nameof(ServerFixture))]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
