// Stand-in for the session upload server (the server FileUploader.UploadFile sends the zipped sessions to).
// Listens on http://127.0.0.1:<port>/ ; PUT /<filename> stores the body as <dir>/<filename> (200),
// GET /<filename> sends the stored bytes back (200, or 404), any other method gets 405.
// File names only: a name that is empty or holds '/', '\' or ".." is refused with 400.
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
        HttpListenerResponse response = context.Response;
        string method = request.HttpMethod;
        string rawUrl = request.RawUrl ?? "";
        string name = FileName(rawUrl);

        int status;
        string note;
        byte[] body = null;

        if (method != "PUT" && method != "GET")
        {
            status = 405;
            note = "method not allowed";
            response.AddHeader("Allow", "GET, PUT");
        }
        else if (name == null)
        {
            status = 400;
            note = "bad file name";
        }
        else if (method == "PUT")
        {
            byte[] data;
            using (MemoryStream memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                data = memory.ToArray();
            }
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, data);
            status = 200;
            note = "stored " + data.Length + " bytes as " + name;
        }
        else
        {
            string path = Path.Combine(dir, name);
            if (File.Exists(path))
            {
                body = File.ReadAllBytes(path);
                status = 200;
                note = "sent " + body.Length + " bytes";
            }
            else
            {
                status = 404;
                note = "not found";
            }
        }

        response.StatusCode = status;
        if (body != null)
        {
            response.ContentType = "application/octet-stream";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
        else
        {
            response.ContentLength64 = 0;
        }
        response.Close();

        Console.WriteLine(method + " " + rawUrl + " -> " + status + " " + note);
    }

    // The file name in the request target, or null when it is not a plain file name.
    static string FileName(string rawUrl)
    {
        string target = rawUrl;
        int query = target.IndexOfAny(new[] { '?', '#' });
        if (query >= 0)
            target = target.Substring(0, query);
        if (!target.StartsWith("/", StringComparison.Ordinal))
            return null;

        string name;
        try
        {
            name = Uri.UnescapeDataString(target.Substring(1));
        }
        catch (Exception)
        {
            return null;
        }

        if (name.Length == 0 || name.Contains("/") || name.Contains("\\") || name.Contains("..") || name.IndexOf('\0') >= 0)
            return null;
        return name;
    }
}
