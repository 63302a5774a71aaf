using System;
using System.Runtime.CompilerServices;

namespace GarreNex.Tests
{
    static class TestSetup
    {
        /// <summary>Graph is never reached from the tests: its base address points at this machine.</summary>
        [ModuleInitializer]
        internal static void PointGraphAtThisMachine()
        {
            Environment.SetEnvironmentVariable("GARRENEX_GRAPH_ENDPOINT", "http://127.0.0.1:9/v1.0/");
        }
    }
}
