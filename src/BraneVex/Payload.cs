/*
 * Shape of the JSON payload object; the names are serialized as written, so their snake_case is
 * the wire format.
 */
namespace BraneVex
{
    internal class Payload
    {
        public long disk_total_space { get; set; }
        public long disk_free_space { get; set; }
        public double disk_percent_free { get; set; }
        public string service {  get; set; }        
        public double cpu_usage { get; set; }
        public long memory_usage { get; set; }
    }
}
