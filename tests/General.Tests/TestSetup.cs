using System.Net;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace General.Tests
{
    static class TestSetup
    {
        // Nothing a test starts may leave this machine: web requests go to a proxy on loopback unless a test names its own.
        [ModuleInitializer]
        internal static void KeepWebRequestsOnThisMachine()
        {
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
        }
    }
}
