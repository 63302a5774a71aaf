using System;
using System.IO;
using System.Runtime.CompilerServices;
using BackendStandIn;
using GraphStandIn;
using Newtonsoft.Json.Linq;

namespace GarreNex.Tests
{
    static class TestSetup
    {
        /// <summary>The Graph stand-in on this machine, which the kiosk's Graph base address points at.</summary>
        public static GraphServer Graph = null!;

        /// <summary>The backend stand-in: its token exchange, and its broker, whose certificate the run settings trust.</summary>
        public static TokenExchangeServer TokenExchange = null!;
        public static Broker Broker = null!;

        [ModuleInitializer]
        internal static void StartStandIns()
        {
            Graph = new GraphServer();
            Environment.SetEnvironmentVariable("GARRENEX_GRAPH_ENDPOINT", Graph.BaseAddress);
            TokenExchange = new TokenExchangeServer();
            Broker = new Broker();
            Broker.StartAsync().GetAwaiter().GetResult();
            Environment.SetEnvironmentVariable("GARRENEX_TOKEN_EXCHANGE_URL", TokenExchange.Url);
            Environment.SetEnvironmentVariable("GARRENEX_MQTT_HOST", "localhost");
            Environment.SetEnvironmentVariable("GARRENEX_MQTT_PORT", Broker.Port.ToString());
        }

        /// <summary>Fills the stand-in from a file of users, groups, the group's site, its lists and their items.</summary>
        public static void LoadGraph(JObject data)
        {
            string file = Path.Combine(Directory.CreateTempSubdirectory("graph").FullName, "graph.json");
            File.WriteAllText(file, data.ToString());
            Graph.Load(file);
        }
    }
}
