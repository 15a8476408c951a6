using System.Net;
using System.Runtime.CompilerServices;
using Microsoft.Phone.Shell;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace General.Tests
{
    static class TestSetup
    {
        // The phone's lifetime service that the analytics kit listens to. On the phone there is one a process; here
        // tests start the app many times, each with a new one, so the kit is bound before any of them.
        internal static PhoneApplicationService AnalyticsService;

        // Nothing a test starts may leave this machine: web requests go to a proxy on loopback unless a test names its own.
        [ModuleInitializer]
        internal static void KeepWebRequestsOnThisMachine()
        {
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
            AnalyticsService = PhoneApplicationService.Current;
            RuntimeHelpers.RunClassConstructor(typeof(ZalnoRen.Api).TypeHandle);
        }
    }
}
