// Stand-in for the Windows "Process" / "% Processor Time" counter, used off Windows: the processor
// time that the first process named by the instance used between two NextValue calls, over the
// time elapsed, times 100, so summed over cores as on Windows. The first call returns 0.
namespace System.Diagnostics
{
    public class PerformanceCounter : IDisposable
    {
        private readonly string instanceName;
        private readonly Stopwatch clock = new Stopwatch();
        private TimeSpan lastProcessorTime;

        public PerformanceCounter(string categoryName, string counterName, string instanceName)
        {
            this.instanceName = instanceName;
        }

        public float NextValue()
        {
            using Process process = Process.GetProcessesByName(instanceName)[0];
            TimeSpan processorTime = process.TotalProcessorTime;
            bool first = !clock.IsRunning;
            float value = first ? 0 : (float)((processorTime - lastProcessorTime) / clock.Elapsed * 100);
            lastProcessorTime = processorTime;
            clock.Restart();
            return value;
        }

        public void Dispose()
        {
        }
    }
}
