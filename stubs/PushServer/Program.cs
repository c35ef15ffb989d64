// Stand-in for the monitoring server that the program pushes to. It listens on the loopback
// prefix given on its command line, takes POST /api/push/<id>, prints one line per push with the
// id, the two key headers and the body, and answers 200. Another path answers 404, a body that is
// not JSON 400.
using System.Net;
using System.Text.Json;

internal class Program
{
    private static void Main(string[] args)
    {
        string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
        using var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        Console.WriteLine("Listening on " + prefix);

        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            HttpListenerRequest request = context.Request;
            string[] parts = request.Url!.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (request.HttpMethod != "POST" || parts.Length != 3 || parts[0] != "api" || parts[1] != "push")
            {
                context.Response.StatusCode = 404;
            }
            else
            {
                string body = new StreamReader(request.InputStream).ReadToEnd();
                try
                {
                    JsonDocument.Parse(body).Dispose();
                    Console.WriteLine($"push {parts[2]} {request.Headers["X-API-Key"]} {request.Headers["X-Enc-Key"]} {body}");
                }
                catch (JsonException)
                {
                    context.Response.StatusCode = 400;
                }
            }
            context.Response.Close();
        }
    }
}
