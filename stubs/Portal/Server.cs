// Stands in for the transcription portal's server, which is not to be had. It serves on 127.0.0.1
// the four addresses the app calls, from its own data file (portal.json: accounts, their models,
// the delay rule), and runs a real FTP server from Debian's packages (python3-pyftpdlib) for the
// first account, whose folder app.checkupload.php measures.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Portal
{
    public sealed class Server : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly Process ftp;
        readonly JsonNode data;

        /// <summary>The FTP server's folder: one folder an uploaded dictation.</summary>
        public string Folder { get; }

        public Server(string dataFile, int httpPort, int ftpPort, string folder)
        {
            data = JsonNode.Parse(File.ReadAllText(dataFile));
            Folder = Path.GetFullPath(folder);
            Directory.CreateDirectory(Folder);
            JsonNode account = data["comptes"][0];
            ftp = Process.Start(new ProcessStartInfo("/usr/bin/python3", new[] { "-m", "pyftpdlib", "-i", "127.0.0.1", "-p", ftpPort.ToString(),
                "-w", "-d", Folder, "-u", (string)account["login"], "-P", (string)account["password"] }) { RedirectStandardError = true });
            ftp.ErrorDataReceived += (s, e) => { };
            ftp.BeginErrorReadLine();
            listener.Prefixes.Add("http://127.0.0.1:" + httpPort + "/");
            listener.Start();
            listener.BeginGetContext(Serve, null);
        }

        void Serve(IAsyncResult result)
        {
            HttpListenerContext context;
            try { context = listener.EndGetContext(result); }
            catch (Exception) { return; }
            listener.BeginGetContext(Serve, null);
            var q = context.Request.QueryString;
            string answer = context.Request.Url.AbsolutePath switch
            {
                "/app.checklogin.php" => (string)Account(a => (string)a["login"] == q["l"] && (string)a["password"] == q["p"])?["idgens"] ?? "0",
                "/app.getmodele.php" => new JsonObject { ["modeles"] = Account(a => (string)a["idgens"] == q["idgens"])?["modeles"]?.DeepClone() ?? new JsonObject() }.ToJsonString(),
                "/app.calculsec.php" => new JsonObject { ["sec_normal"] = Delay("normal", q), ["sec_express"] = Delay("express", q) }.ToJsonString(),
                "/app.checkupload.php" => CheckUpload(q["idclient"], q["dossier"]),
                _ => null,
            };
            context.Response.StatusCode = answer == null ? 404 : 200;
            byte[] body = Encoding.UTF8.GetBytes(answer ?? "not found");
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        JsonNode Account(Func<JsonNode, bool> match) => data["comptes"].AsArray().FirstOrDefault(match);

        /// <summary>The delay in hours: a base, and so much a started minute (d) and a photo (z).</summary>
        string Delay(string kind, System.Collections.Specialized.NameValueCollection q)
        {
            JsonNode rule = data["delais"][kind];
            long hours = (long)rule["heures"] + (long)rule["par_minute"] * long.Parse(q["d"] ?? "0") + (long)rule["par_photo"] * long.Parse(q["z"] ?? "0");
            return hours + " h";
        }

        /// <summary>The bytes received in the dictation's folder, then whether it exists. The app sends
        /// the account's idgens without its first character.</summary>
        string CheckUpload(string idclient, string dossier)
        {
            string folder = Path.Combine(Folder, dossier ?? "");
            bool exists = Account(a => ((string)a["idgens"]).Substring(1) == idclient) != null && !string.IsNullOrEmpty(dossier) && Directory.Exists(folder);
            long size = exists ? new DirectoryInfo(folder).GetFiles().Sum(f => f.Length) : 0;
            return "{\"taille\":" + size + ",\"existe\":" + (exists ? "true" : "false") + "}";
        }

        public void Dispose()
        {
            listener.Close();
            if (!ftp.HasExited) ftp.Kill();
        }
    }
}
