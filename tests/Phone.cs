using System;
using System.IO;
using System.Threading;
using Android.Media;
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
            Restart();
        }

        /// <summary>Starts the app again on the same device folder.</summary>
        public void Restart()
        {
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

        /// <summary>A saved dictation: a folder under the phone's memory with its recording and blank photos; the app starts again to list it.</summary>
        public string Dictation(string name, int ms, bool video = false, params string[] photos)
        {
            string folder = Path.Combine(Dictations, name);
            Directory.CreateDirectory(folder);
            Record(Path.Combine(folder, name + (video ? ".mp4" : ".3gpp")), ms, video);
            foreach (string photo in photos) File.Copy(Blank, Path.Combine(folder, photo));
            Restart();
            return folder;
        }

        public static string Blank => Path.Combine(AppContext.BaseDirectory, "Android", "blank.jpg");

        /// <summary>Records ms of sound, and of camera for a video, with the device's recorder.</summary>
        public static void Record(string file, int ms, bool video = false)
        {
            var recorder = new MediaRecorder();
            if (video) recorder.SetVideoSource(VideoSource.Camera);
            recorder.SetOutputFormat(video ? OutputFormat.Default : OutputFormat.ThreeGpp);
            recorder.SetOutputFile(file);
            recorder.Prepare();
            recorder.Start();
            Thread.Sleep(ms);
            recorder.Stop();
        }

        public static int Duration(string file) => new Helper.Utils(null).duratioMillis(file);
    }
}
