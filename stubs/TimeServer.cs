// Stands in for the time server that DailyGifts asks: an HTTP server on 127.0.0.1 that answers
// the current Unix time in seconds, plus an offset, as plain text.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

public static class TimeServer
{
    private static HttpListener listener;

    // Starts the server on a free port and returns its base URL.
    public static string Start(long offsetSeconds)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();

        listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        // off the caller's synchronization context: a test runner waits for the async void loops started on its own
        var server = listener;
        Task.Run(() => Serve(server, offsetSeconds));
        return url;
    }

    public static void Stop()
    {
        listener?.Close();
        listener = null;
    }

    private static async void Serve(HttpListener server, long offsetSeconds)
    {
        try
        {
            while (true)
            {
                var context = await server.GetContextAsync();
                var body = Encoding.ASCII.GetBytes((DateTimeOffset.UtcNow.ToUnixTimeSeconds() + offsetSeconds).ToString());
                context.Response.ContentType = "text/plain";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
        catch (Exception) when (!server.IsListening)
        {
        }
    }
}
