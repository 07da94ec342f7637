/*
 * Builds every response body once, at start: the Norderen zip and one zip per program, each with a
 * single entry, plus a latest entry that gives the size and lowercase SHA-256 of those bytes. A
 * background thread then answers each request by its path. latest.json is sent as built, and
 * programs.json is rebuilt for each request's lang value. Any other known path gets its bytes, and
 * an unknown one gets 404. Main takes the port as its only argument and then sleeps without end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace UpdateServer
{
    // Stand-in for the update server updates.example: on 127.0.0.1 and the port it is given, it serves
    // the latest Norderen 4 for Windows, a zip that it builds from the stand-in Norderen4.exe beside it,
    // and the catalog of Norderen programs from programs.json, each with its download. Every size and
    // SHA-256 that it reports is computed from the bytes that it serves.
    public static class Server
    {
        public const string Version = "4.2.0";

        private static int Main(string[] args)
        {
            if (args.Length != 1) { Console.Error.WriteLine("usage: UpdateServer.exe PORT"); return 1; }
            Start(int.Parse(args[0]), AppDomain.CurrentDomain.BaseDirectory);
            Console.WriteLine("Update server on http://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        // Serves the files of dir (Norderen4.exe and programs.json) until the listener is stopped.
        public static HttpListener Start(int port, string dir)
        {
            JavaScriptSerializer json = new JavaScriptSerializer();
            Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
            string package = "norderen4/Norderen4-" + Version + ".zip";
            files[package] = Zip("Norderen4.exe", File.ReadAllBytes(Path.Combine(dir, "Norderen4.exe")));
            Dictionary<string, object> latest = new Dictionary<string, object>();
            latest["windows"] = Entry(package, files[package], Version);

            List<Dictionary<string, object>> programs = json.Deserialize<List<Dictionary<string, object>>>(
                File.ReadAllText(Path.Combine(dir, "programs.json"), Encoding.UTF8));
            foreach (Dictionary<string, object> p in programs)
            {
                string url = "norderen4/programs/" + p["Name"] + ".zip";
                files[url] = Zip(p["Name"] + ".txt", Encoding.UTF8.GetBytes(Text(p["Title"], "en-us") + " " + p["Version"]));
            }

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext c;
                    try { c = listener.GetContext(); } catch (Exception) { return; }
                    string path = c.Request.Url.AbsolutePath.TrimStart('/');
                    byte[] body;
                    if (path == "norderen4/latest.json") body = Encoding.UTF8.GetBytes(json.Serialize(latest));
                    else if (path == "norderen4/programs.json") body = Encoding.UTF8.GetBytes(json.Serialize(Catalog(programs, files, c.Request.QueryString["lang"])));
                    else if (!files.TryGetValue(path, out body)) c.Response.StatusCode = 404;
                    try
                    {
                        if (body != null) c.Response.OutputStream.Write(body, 0, body.Length);
                        c.Response.Close();
                    }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The programs in one language; a language that the data lacks gets English.
        private static List<Dictionary<string, object>> Catalog(List<Dictionary<string, object>> programs, Dictionary<string, byte[]> files, string lang)
        {
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            foreach (Dictionary<string, object> p in programs)
            {
                string url = "norderen4/programs/" + p["Name"] + ".zip";
                Dictionary<string, object> e = Entry(url, files[url], (string)p["Version"]);
                e["Name"] = p["Name"];
                e["Category"] = p["Category"];
                e["Title"] = Text(p["Title"], lang);
                e["CategoryTitle"] = Text(p["CategoryTitle"], lang);
                e["Description"] = Text(p["Description"], lang);
                list.Add(e);
            }
            return list;
        }

        private static Dictionary<string, object> Entry(string url, byte[] bytes, string version)
        {
            Dictionary<string, object> e = new Dictionary<string, object>();
            e["Version"] = version;
            e["Url"] = url;
            e["Size"] = bytes.LongLength;
            using (SHA256 sha = SHA256.Create()) e["Sha256"] = BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", "").ToLowerInvariant();
            return e;
        }

        private static string Text(object texts, string lang)
        {
            Dictionary<string, object> t = (Dictionary<string, object>)texts;
            return (string)(lang != null && t.ContainsKey(lang) ? t[lang] : t["en-us"]);
        }

        private static byte[] Zip(string name, byte[] content)
        {
            using (MemoryStream m = new MemoryStream())
            {
                using (ZipArchive z = new ZipArchive(m, ZipArchiveMode.Create))
                using (Stream s = z.CreateEntry(name).Open())
                    s.Write(content, 0, content.Length);
                return m.ToArray();
            }
        }
    }
}
