using System;
using System.IO;
using Android.Runtime;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Velrenia.Tests
{
    /// <summary>The app started on the host stand-in, on a device folder of its own, as the device starts it.</summary>
    class Phone
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "madactylo-" + Guid.NewGuid().ToString("N"));
        public string Screen;

        public Phone(bool sdCard = false)
        {
            Directory.CreateDirectory(Root);
            if (sdCard) Directory.CreateDirectory(Path.Combine(Root, "sdcard1"));
            Environment.SetEnvironmentVariable("DEVICE_ROOT", Root);
            Host.Launch(typeof(Resource).Assembly);
            Screen = Host.Run("screen");
        }

        /// <summary>Runs device commands, one a line, and keeps the last screen.</summary>
        public string Run(params string[] commands)
        {
            foreach (string command in commands) Screen = Host.Run(command);
            return Screen;
        }

        public string Dictations => Path.Combine(Root, "sdcard", "Android", "data", Host.Package, "files");
    }
}
