// The device: starts the app's launcher activity on the Android host stand-in, then runs one
// command a line from standard input and prints the screen after each. The app's own log
// (Console, Log, crashes) goes to standard error, as logcat would.
using System;
using System.IO;
using Android.Runtime;

TextWriter screen = Console.Out;
Console.SetOut(Console.Error);
Host.Launch(typeof(Velrenia.Resource).Assembly);
screen.Write(Host.Run("screen"));
string line;
while (Host.Running && (line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    if (line.Trim().Length == 0) continue;
    screen.WriteLine("> " + line.Trim());
    screen.Write(Host.Run(line));
    screen.Flush();
}
