using System;
using System.IO;

namespace DataCollection.Agent.Tests
{
    /// <summary>
    /// Runs code in an application domain whose entry assembly is the Windows service exe beside the
    /// tests, as it is under mono-service, so that SaveExtensions finds the Extensions folder beside it;
    /// its configuration file is the tests' own unless another program's is given.
    /// </summary>
    public static class ServiceDomain
    {
        public static void Run(CrossAppDomainDelegate action, string configurationFile = null)
        {
            var setup = AppDomain.CurrentDomain.SetupInformation;
            setup.ShadowCopyFiles = "false";
            setup.ConfigurationFile = configurationFile ?? setup.ConfigurationFile;
            var domain = AppDomain.CreateDomain("service", null, setup);
            try
            {
                // Outside mono-service the service's Main only prints a notice and returns.
                domain.ExecuteAssembly(Path.Combine(setup.ApplicationBase, "DataCollection.Agent.Host.WindowsService.exe"));
                domain.DoCallBack(action);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
