using System;
using System.IO;
using System.Runtime.CompilerServices;
using GraphStandIn;
using Newtonsoft.Json.Linq;

namespace GarreNex.Tests
{
    static class TestSetup
    {
        /// <summary>The Graph stand-in on this machine, which the kiosk's Graph base address points at.</summary>
        public static GraphServer Graph = null!;

        [ModuleInitializer]
        internal static void StartGraphStandIn()
        {
            Graph = new GraphServer();
            Environment.SetEnvironmentVariable("GARRENEX_GRAPH_ENDPOINT", Graph.BaseAddress);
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
