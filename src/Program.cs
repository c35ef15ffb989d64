/*
 * Reads settings.ini from the executable's folder and treats each key without a dot, other than
 * server, as a monitor section. For each section it reads the current drive's disk space. When a
 * .service key names an installed Windows service, it also reads that process's memory and CPU.
 * Each section's readings become a Message, which PostDataAsync posts as JSON to the section's
 * push URL. Results and failures go to the console and a log file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using BraneVex;
internal class SectionObject
{
    public string SectionName { get; }
    public Dictionary<string, string> Properties { get; }

    public SectionObject(string sectionName, Dictionary<string, string> properties)
    {
        SectionName = sectionName;
        Properties = properties;
    }
}

// Program class

internal class Program
{
    private static async Task Main(string[] args)
    {
        // Read settings from the configuration file

        string filePath = AppDomain.CurrentDomain.BaseDirectory + "settings.ini";

        var settings = ReadSettings(filePath);
        // A dotted key such as web.enc belongs to section web. With web, web.enc, web.monitor_id
        // and server present, only web is a section, and its value is the API key.
        var sectionKeys = settings.Keys.Where(key => !key.Contains('.') && key != "server");


        // Loop through all sections
        foreach (string sectionName in sectionKeys)
        {
            // Stays empty when there is no .service key, so the payload's service stays null and
            // its CPU and memory stay zero.
            string service = string.Empty;
            if (settings.ContainsKey(sectionName))
            {
                // Each section needs its .enc and .monitor_id keys and a top-level server key; the
                // indexer throws KeyNotFoundException for a missing one, which ends Main.
                string apikey = settings[sectionName];
                string enckey = settings[sectionName + ".enc"];
                string Monitors_URL = settings["server"];
                string monitorid = settings[sectionName + ".monitor_id"];
                // Read once per section, so every monitor reports the same drive, the one holding
                // the current directory.
                DiskSpaceInfo diskInfo = DiskSpaceUtility.GetDiskSpaceInfo();
                long memoryUsage = 0;
                double cpuUsage = 0;

 
                if (settings.ContainsKey(sectionName + ".service"))
                {
                    service = settings[sectionName + ".service"];
                    if (ServiceExists(service))
                    {


                        try
                        {
                            // The service name is used as the process name; only the first
                            // matching process is measured.
                            Process[] processesArray = Process.GetProcessesByName(service);
                            if (processesArray.Length > 0)

                            {
                                memoryUsage = processesArray[0].WorkingSet64;

                                using (PerformanceCounter cpuCounter = new PerformanceCounter("Process", "% Processor Time", service))
                                {
                                    // Initial call to NextValue to prime the counter
                                    cpuCounter.NextValue();
                                    // The first NextValue gives no rate, so a second sample one
                                    // second later measures that interval; dividing by core count
                                    // makes 150 on 4 cores 37.5.
                                    await Task.Delay(1000);

                                    // Get the CPU usage percentage

                                    cpuUsage = Math.Round(cpuCounter.NextValue() / (double)Environment.ProcessorCount, 2);

                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Memory and CPU stay zero, and the section is still posted.
                            WriteToLogFile("Service " + service + " exists but service query failed " + e.Message);
                        }
                    }
                    else
                    {
                        // The section is still posted; PostDataAsync finds the service missing and
                        // sends unknown service.
                        WriteToLogFile("Service " + service + " does not exist");

                    }

                }


                // With server h and monitor_id 7, the post goes to h/api/push/7.
                Message message = new()
                {
                    Server = Monitors_URL + "/api/push/" + monitorid,
                    Status = "up",
                    DiskInfo = diskInfo,
                    ApiKey = apikey,
                    EncKey = enckey,
                    MonitorID = monitorid,
                    Service = service,
                    MemoryUsage = memoryUsage,
                    CpuUsage = cpuUsage

                };
                // Awaited before the next section, so the posts go out one at a time.
                await PostDataAsync(message);

            }
        }

    }

    /// <summary>
    /// A missing file gives an empty dictionary, so Main posts nothing. A line splits at its first
    /// '=' and a line without one is skipped. A repeated key keeps its last value.
    /// </summary>
    static Dictionary<string, string> ReadSettings(string filePath)
    {
        var settings = new Dictionary<string, string>();

        if (!File.Exists(filePath))
        {
            Console.WriteLine("Settings file not found.");
            return settings;
        }

        foreach (var line in File.ReadLines(filePath))
        {
            // Limit 2 keeps any later '=' in the value: a=b=c stores key a with value b=c.
            var keyValue = line.Split('=', 2, StringSplitOptions.None);

            if (keyValue.Length == 2)
            {
                settings[keyValue[0].Trim()] = keyValue[1].Trim();
            }
        }

        return settings;
    }

    static bool ServiceExists(string serviceName)
    {
        var services = ServiceController.GetServices();

        foreach (var service in services)
        {
            if (service.ServiceName == serviceName)
            {
                return true;
            }
        }

        return false;
    }

    public static async Task PostDataAsync(Message message)

    {
        using var httpClient = new HttpClient();
        string? jsonData;
        httpClient.DefaultRequestHeaders.Add("X-API-Key", message.ApiKey);
        httpClient.DefaultRequestHeaders.Add("X-Enc-Key", message.EncKey);
        Payload payload = new Payload();


        payload.disk_total_space = message.DiskInfo.total_space;
        payload.disk_free_space = message.DiskInfo.free_space;
        payload.disk_percent_free = message.DiskInfo.percent_free;


        // Service figures are copied only if the service still exists at post time.
        if (!string.IsNullOrEmpty(message.Service))
        {
            payload.service = message.Service;
            if (ServiceExists(message.Service))
            {
                payload.cpu_usage = message.CpuUsage;
                payload.memory_usage = message.MemoryUsage;

            }
            else
            {
                message.Status = "unknown service";
            }
        }

        // Serialized as payload, status and msg, where msg carries the monitor ID.
        var data = new { payload, status = message.Status, msg = message.MonitorID };

        jsonData = JsonSerializer.Serialize(data);

        var content = new StringContent(jsonData, Encoding.UTF8, "application/json");

        var response = await httpClient.PostAsync(message.Server, content);

        if (response.IsSuccessStatusCode)
        {
            WriteToLogFile("Data posted to Uptime for monitorid " + message.MonitorID);
        }
        else
        {
            WriteToLogFile($"Failed to post data for monitorid {message.MonitorID}. Status code: {response.StatusCode}");
        }
    }

    static void WriteToLogFile(string message)
    {
        Console.WriteLine(message);

        // The log sits beside the entry assembly, and each line is prefixed with local time.
        string logDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        string logFilePath = logDirectory + "/" + "bridatix.log";

        try
        {
            using (StreamWriter sw = File.AppendText(logFilePath))
            {
                sw.WriteLine($"{DateTime.Now} - {message}");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Error writing to log file: " + ex.Message);
        }
    }

}
