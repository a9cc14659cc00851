// Stand-in for the game's time server: answers any GET with the current Unix time in seconds, as
// plain text, on 127.0.0.1 at the port given on the command line (8123 by default).
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;

public static class TimeServer
{
    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 8123;
        Start(port).Wait();
    }

    /// <summary>Serves on 127.0.0.1:port until the listener stops; returns the serving task.</summary>
    public static Task Start(int port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("Time server on http://127.0.0.1:" + port + "/");
        return Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                byte[] body = Encoding.ASCII.GetBytes(DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString());
                context.Response.ContentType = "text/plain";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        });
    }
}
