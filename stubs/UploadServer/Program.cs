// Stand-in for the session upload server (the server FileUploader.UploadFile sends the zipped sessions to).
// Listens on http://127.0.0.1:<port>/ ; PUT /<filename> stores the body as <dir>/<filename> and answers 200.
// Usage: dotnet run --project stubs/UploadServer -- [--port 8765] [--dir ./uploads]
// One line per request on the output. Stops on Ctrl+C (or when the process is killed).
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;

static class Program
{
    static int Main(string[] args)
    {
        int port = 8765;
        string dir = "uploads";

        for (int i = 0; i < args.Length; i++)
        {
            string arg = args[i];
            if ((arg == "--port" || arg == "--dir") && i + 1 < args.Length)
            {
                string value = args[++i];
                if (arg == "--dir")
                {
                    dir = value;
                }
                else if (!int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out port) || port < 1 || port > 65535)
                {
                    Console.Error.WriteLine("Bad port: " + value);
                    return 2;
                }
            }
            else
            {
                Console.Error.WriteLine("Unknown or incomplete argument: " + arg);
                Console.Error.WriteLine("Usage: UploadServer [--port <port>] [--dir <folder>]   (defaults: 8765, ./uploads)");
                return 2;
            }
        }

        dir = Path.GetFullPath(dir);
        Directory.CreateDirectory(dir);

        string prefix = "http://127.0.0.1:" + port.ToString(CultureInfo.InvariantCulture) + "/";
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        try
        {
            listener.Start();
        }
        catch (HttpListenerException ex)
        {
            Console.Error.WriteLine("Cannot listen on " + prefix + ": " + ex.Message);
            return 1;
        }

        int stopping = 0;
        Console.CancelKeyPress += (sender, e) =>
        {
            e.Cancel = true;
            if (Interlocked.Exchange(ref stopping, 1) == 0)
                listener.Stop();
        };

        Console.WriteLine("Upload server listening on " + prefix + " , files in " + dir);

        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception) when (Volatile.Read(ref stopping) == 1 || !listener.IsListening)
            {
                break;
            }

            try
            {
                Handle(context, dir);
            }
            catch (Exception ex)
            {
                Console.WriteLine(context.Request.HttpMethod + " " + context.Request.RawUrl + " -> failed: " + ex.Message);
                try { context.Response.Abort(); } catch (Exception) { }
            }
        }

        Console.WriteLine("Upload server stopped.");
        return 0;
    }

    static void Handle(HttpListenerContext context, string dir)
    {
        HttpListenerRequest request = context.Request;
        string name = Path.GetFileName(Uri.UnescapeDataString(request.Url.AbsolutePath));
        using (FileStream file = File.Create(Path.Combine(dir, name)))
        {
            request.InputStream.CopyTo(file);
        }
        context.Response.StatusCode = 200;
        context.Response.Close();

        Console.WriteLine(request.HttpMethod + " " + request.RawUrl + " -> 200 stored as " + name);
    }
}
