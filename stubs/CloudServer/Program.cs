// Stand-in for the app's HTTP servers (version update, user data, image cloud):
// not the real server. It answers only from the files it stores under --data DIR.
//
// Routes are matched by the end of the path; the host does not matter.
//   GET  .../getVersioninfo.php?lhash=H    bundle URL if SHA1(--bundle) != H, else ""
//   GET  .../scenes.unity3d                 the bytes of the --bundle file
//   GET  .../userdata/php/getfilelist.php?User=D   names under DIR/userdata/D joined by '|'
//   GET  .../userdata/sets/D/F              DIR/userdata/D/F (404 if missing)
//   POST .../userdata/php/upload.php?User=D&Sets=F   body stored as DIR/userdata/D/<last '/' part of F>
//   GET  .../image/getFileinfo.php?lhash=H  {"state":1} absent, {"state":2,"path":"File/xx/H.bin"} present
//   POST .../image/upload.php?lhash=H&length=N      body stored as DIR/image/H, answers {"state":1,"path":...}
//   GET  .../image/File/xx/H.bin            DIR/image/H (404 if missing)
//   GET  any other path                     DIR/www/<path>, '/' is index.html (404 if missing): the outside
//                                           web sites that the web views open (forum, light app, community page)
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

/// <summary>
/// Answers every route only from files under the data directory and the --bundle file, rereading
/// them on each request and keeping no other state, and listens on the loopback address alone, so
/// only programs on the same machine reach it.
/// </summary>
public static class Program
{
    static string dataDir = "clouddata";
    static string bundlePath;

    public static void Main(string[] args)
    {
        int port = 8765;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--port") port = int.Parse(args[++i]);
            else if (args[i] == "--data") dataDir = args[++i];
            else if (args[i] == "--bundle") bundlePath = args[++i];
        }
        dataDir = Path.GetFullPath(dataDir);
        Directory.CreateDirectory(dataDir);

        WebApplicationBuilder builder = WebApplication.CreateBuilder(new string[0]);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
        WebApplication app = builder.Build();
        app.Run(Handle);
        Console.WriteLine("CloudServer on http://127.0.0.1:" + port + "/ data=" + dataDir + " bundle=" + bundlePath);
        app.Run();
    }

    static async Task Handle(HttpContext ctx)
    {
        HttpRequest req = ctx.Request;
        string path = req.Path.Value ?? "";
        int status = 200;
        byte[] answer;
        try
        {
            answer = await Answer(ctx, path);
            if (answer == null)
            {
                status = 404;
                answer = Encoding.UTF8.GetBytes("not found");
            }
        }
        catch (Exception e)
        {
            status = 500;
            answer = Encoding.UTF8.GetBytes(e.Message);
        }
        Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + req.Method + " " + path + req.QueryString.Value
            + " -> " + status + " " + answer.Length + " bytes");
        ctx.Response.StatusCode = status;
        ctx.Response.ContentLength = answer.Length;
        await ctx.Response.Body.WriteAsync(answer, 0, answer.Length);
    }

    // The answer's bytes, or null for 404.
    static async Task<byte[]> Answer(HttpContext ctx, string path)
    {
        HttpRequest req = ctx.Request;
        HttpResponse res = ctx.Response;
        res.ContentType = "text/plain; charset=utf-8";

        if (path.EndsWith("/getVersioninfo.php"))
        {
            string lhash = req.Query["lhash"].ToString();
            if (bundlePath == null || !File.Exists(bundlePath))
                return Text("");
            string hash = Sha1Hex(File.ReadAllBytes(bundlePath));
            if (string.Equals(hash, lhash, StringComparison.OrdinalIgnoreCase))
                return Text("");
            return Text("http://" + req.Host.Value + "/res/scenes.unity3d");
        }
        if (path.EndsWith("/scenes.unity3d"))
        {
            if (bundlePath == null || !File.Exists(bundlePath))
                return null;
            res.ContentType = "application/octet-stream";
            return File.ReadAllBytes(bundlePath);
        }
        if (path.EndsWith("/userdata/php/getfilelist.php"))
        {
            string dir = Path.Combine(dataDir, "userdata", req.Query["User"].ToString());
            if (!Directory.Exists(dir))
                return Text("");
            string[] files = Directory.GetFiles(dir);
            for (int i = 0; i < files.Length; i++)
                files[i] = Path.GetFileName(files[i]);
            Array.Sort(files, StringComparer.Ordinal);
            return Text(string.Join("|", files));
        }
        int sets = path.IndexOf("/userdata/sets/");
        if (sets >= 0 && req.Method == "GET")
        {
            // the rest is <device>/<file>
            string rest = path.Substring(sets + "/userdata/sets/".Length);
            int slash = rest.IndexOf('/');
            if (slash <= 0)
                return null;
            string file = Path.Combine(dataDir, "userdata", rest.Substring(0, slash), rest.Substring(slash + 1));
            if (!File.Exists(file))
                return null;
            res.ContentType = "application/octet-stream";
            return File.ReadAllBytes(file);
        }
        if (path.EndsWith("/userdata/php/upload.php"))
        {
            string name = req.Query["Sets"].ToString();
            name = name.Substring(name.LastIndexOf('/') + 1);
            string dir = Path.Combine(dataDir, "userdata", req.Query["User"].ToString());
            byte[] body = await ReadBody(req);
            Store(Path.Combine(dir, name), body);
            return Text("ok");
        }
        if (path.EndsWith("/getFileinfo.php"))
        {
            string lhash = req.Query["lhash"].ToString();
            res.ContentType = "application/json";
            if (!File.Exists(Path.Combine(dataDir, "image", lhash)))
                return Text("{\"state\":1}");
            return Text("{\"state\":2,\"path\":\"" + FilePath(lhash) + "\"}");
        }
        if (path.EndsWith("/upload.php"))
        {
            string lhash = req.Query["lhash"].ToString();
            byte[] body = await ReadBody(req);
            res.ContentType = "application/json";
            Store(Path.Combine(dataDir, "image", lhash), body);
            return Text("{\"state\":1,\"path\":\"" + FilePath(lhash) + "\"}");
        }
        int fileAt = path.IndexOf("/File/");
        if (fileAt >= 0 && path.EndsWith(".bin"))
        {
            // File/<first two chars>/<hash>.bin, relative to the image cloud's base URL
            string hash = Path.GetFileNameWithoutExtension(path);
            string file = Path.Combine(dataDir, "image", hash);
            if (!File.Exists(file))
                return null;
            res.ContentType = "application/octet-stream";
            return File.ReadAllBytes(file);
        }
        if (req.Method == "GET")
        {
            string page = Path.Combine(dataDir, "www", path.TrimStart('/'));
            if (path.EndsWith("/"))
                page = Path.Combine(page, "index.html");
            if (!File.Exists(page))
                return null;
            res.ContentType = "text/html; charset=utf-8";
            return File.ReadAllBytes(page);
        }
        return null;
    }

    static string FilePath(string hash)
    {
        return "File/" + hash.Substring(0, 2) + "/" + hash + ".bin";
    }

    static byte[] Text(string s)
    {
        return Encoding.UTF8.GetBytes(s);
    }

    static async Task<byte[]> ReadBody(HttpRequest req)
    {
        using (MemoryStream ms = new MemoryStream())
        {
            await req.Body.CopyToAsync(ms);
            return ms.ToArray();
        }
    }

    static void Store(string file, byte[] bytes)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllBytes(file, bytes);
    }

    // SHA1, uppercase hex: as VersionUpdate.ComputeHash.
    static string Sha1Hex(byte[] bytes)
    {
        return Convert.ToHexString(SHA1.HashData(bytes));
    }
}
