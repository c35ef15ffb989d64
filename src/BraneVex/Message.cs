/*
 * Carries one monitor section's readings and request details from Main to PostDataAsync. The
 * properties are plain get/set over private fields with no checks, so any value never set stays
 * null or zero.
 */
namespace BraneVex
{
    internal class Message
    {
        private string server;
        private string status;
        private DiskSpaceInfo diskInfo;
        private string apikey;
        private string enckey;
        private string monitorid;
        private string service;
        /// <summary>
        /// Bytes, taken from the first matching process's WorkingSet64.
        /// </summary>
        private long memoryUsage;
        /// <summary>
        /// Percent of whole-machine CPU, rounded to two decimals.
        /// </summary>
        private double cpuUsage;

        public Message() { }
public string Server
        {
            get { return server; }
            set { server = value; }
        }
public string Status
        {
            get { return status; }
            // Main sets this to up, and PostDataAsync replaces it with unknown service when the
            // service is gone at post time.
            set { status = value; }
        }

public DiskSpaceInfo DiskInfo
        {
            get { return diskInfo; }
            set { diskInfo = value; }
        }

public string ApiKey
        {
            get { return apikey; }
            set { apikey = value; }
        }

public string EncKey
        {
            get { return enckey; }
            set { enckey = value; }
        }

public string MonitorID
        {
            get { return monitorid; }
            set { monitorid = value; }
        }

public string Service
        {
            get { return service; }
            set { service = value; }
        }

public long MemoryUsage
        {
            get { return memoryUsage; }
            set { memoryUsage = value; }
        }

public double CpuUsage
        {
            get { return cpuUsage; }
            set { cpuUsage = value; }
        }
    }
}
