// Stand-in for the Windows service manager, used off Windows: the services installed here are
// the names listed, comma-separated, in the environment variable SERVICES; none when it is unset.
namespace System.ServiceProcess
{
    public class ServiceController
    {
        public string ServiceName { get; }

        private ServiceController(string serviceName)
        {
            ServiceName = serviceName;
        }

        public static ServiceController[] GetServices()
        {
            string names = Environment.GetEnvironmentVariable("SERVICES") ?? string.Empty;
            return names.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(name => new ServiceController(name)).ToArray();
        }
    }
}
