// Starts the portal stand-in until it is stopped (Ctrl-C): PORTAL_PORT (default 8642) for the
// portal's addresses, PORTAL_FTP_PORT (default 2121) for FTP, PORTAL_FOLDER (default ./portal)
// for the FTP server's files.
using System;
using System.IO;
using System.Threading;

string port = Environment.GetEnvironmentVariable("PORTAL_PORT") ?? "8642";
string ftpPort = Environment.GetEnvironmentVariable("PORTAL_FTP_PORT") ?? "2121";
using var server = new Portal.Server(Path.Combine(AppContext.BaseDirectory, "portal.json"), int.Parse(port), int.Parse(ftpPort),
    Environment.GetEnvironmentVariable("PORTAL_FOLDER") ?? "portal");
Console.WriteLine("Portal on http://127.0.0.1:" + port + ", FTP on ftp://127.0.0.1:" + ftpPort + "/ (" + server.Folder + ")");
var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
AppDomain.CurrentDomain.ProcessExit += (s, e) => server.Dispose();
stop.Wait();
