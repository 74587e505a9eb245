/*
 * Builds MP4 files with the mp4parser authoring API. Mux wraps a raw H.264 stream and an AAC
 * stream into one movie. Merge and mergeMediaFiles join the matching tracks of several MP4 files
 * end to end, and startTrim cuts one file to a time window. Each method reads its inputs into
 * Movie objects, picks or wraps ITrack instances, builds a container with DefaultMp4Builder and
 * writes it through a FileChannel. startTrim relies on correctTimeToSyncSample to move its cut
 * times onto sync samples, and the methods share no state.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Com.Coremedia.Iso.Boxes;
using Com.Googlecode.Mp4parser;
using Com.Googlecode.Mp4parser.Authoring;
using Com.Googlecode.Mp4parser.Authoring.Builder;
using Com.Googlecode.Mp4parser.Authoring.Tracks;
using Com.Googlecode.Mp4parser.Authoring.Container.Mp4;
using Java.Nio.Channels;
using Java.Util;
using Java.Lang;
using Java.IO;

using File = Java.IO.File;
using Android.Util;
using System.Threading.Tasks;

namespace Velrenia
{
    static class AVideoMerge
    {

        /// <summary>
        /// Both input names and the output name are resolved inside destinationFolder. The work
        /// runs on a thread-pool task, so the method returns before the file exists, and the caller
        /// gets no signal when it finishes or if it throws.
        /// </summary>
        public static void Mux(string videoTrackFile, string audioTrackFile, string destinationFolder, string destinationFile)
        {

            Task.Run(() =>
           {
               H264TrackImpl videoTrack = new H264TrackImpl(new Com.Googlecode.Mp4parser.FileDataSourceImpl(Path.Combine(destinationFolder, videoTrackFile)));
               AACTrackImpl audioTrack = new AACTrackImpl(new Com.Googlecode.Mp4parser.FileDataSourceImpl(Path.Combine(destinationFolder, audioTrackFile)));

               var outputMovie = new Movie();

               outputMovie.AddTrack(videoTrack);
               outputMovie.AddTrack(audioTrack);

               IContainer outputContainer = new DefaultMp4Builder().Build(outputMovie);

               var dest = new Java.IO.File(Path.Combine(destinationFolder, destinationFile));
               FileOutputStream fos = new FileOutputStream(dest);
               FileChannel fc = fos.Channel;
               outputContainer.WriteContainer(fc);
               fc.Close();
           });
        }

        /// <summary>
        /// Each path becomes its own movie, and tracks are grouped by handler. Every sound track
        /// across the inputs is appended into one audio track, and every video track into one video
        /// track, in the order the files are given. For example, two clips that each hold one audio
        /// and one video track give two tracks, each as long as both clips together. Other handlers
        /// are dropped.
        /// </summary>
        public static void Merge(string[] movies, string destinationFile)
        {
            List<Movie> inMovies = new List<Movie>();

            //Build Movies elements from files passed as array parameter
            foreach (var movie in movies)
            {
                inMovies.Add(MovieCreator.Build(Path.Combine(movie)));
            }

            //Extract audio and video tracks from movies files
            List<ITrack> videoTracks = new List<ITrack>();
            List<ITrack> audioTracks = new List<ITrack>();

            foreach (var movie in inMovies)
            {
                foreach (var track in movie.Tracks)
                {
                    // The handler is the four-character code from the track's handler box: soun
                    // for audio, vide for video.
                    if (track.Handler.Equals("soun"))
                        audioTracks.Add(track);

                    if (track.Handler.Equals("vide"))
                        videoTracks.Add(track);
                }
            }

            //Build output movie
            Movie result = new Movie();
            // A kind with no tracks is left out rather than added as an empty AppendTrack.
            if (audioTracks.Count > 0)
                result.AddTrack(new AppendTrack(audioTracks.ToArray()));
            if (videoTracks.Count > 0)
                result.AddTrack(new AppendTrack(videoTracks.ToArray()));

            //Save file 
            IContainer outputContainer = new DefaultMp4Builder().Build(result);
            FileChannel fc = new FileOutputStream(Path.Combine(new string[] { destinationFile })).Channel;
            outputContainer.WriteContainer(fc);
            fc.Close();
        }

        static void RemoveSampleFile(string sourceFolder, string name)
        {
            System.IO.File.Delete(Path.Combine(sourceFolder, name));
        }

        /// <summary>
        /// Works like Merge but for the single kind chosen by isAudio. It returns false if any step
        /// throws, including reading a source. If no source has a track of that kind, an empty
        /// movie is still written and the result is true.
        /// </summary>
        public static bool mergeMediaFiles(bool isAudio, string[] sourceFiles, string targetFile)
        {
            try
            {
                string handler = isAudio ? "soun" : "vide";
                var inMovies = new List<Movie>();

                foreach (var movie in sourceFiles)
                {
                    inMovies.Add(MovieCreator.Build(movie));
                }


                var tracks = new List<ITrack>();


                foreach (var movie in inMovies)
                {
                    foreach (var track in movie.Tracks)
                    {
                        if (track.Handler.Equals(handler)) tracks.Add(track);

                    }

                }


                Movie resultMovie = new Movie();

                if (tracks.Count > 0)
                    resultMovie.AddTrack(new AppendTrack(tracks.ToArray()));


                IContainer outputContainer = new DefaultMp4Builder().Build(resultMovie);
                var randomAccessFile = new RandomAccessFile(string.Format(targetFile), "rw");
                // "rw" keeps what the file held; a longer old file would leave its tail behind.
                randomAccessFile.SetLength(0);
                FileChannel fc = randomAccessFile.Channel;
                outputContainer.WriteContainer(fc);
                fc.Close();

                return true;
            }
            catch (System.Exception) { return false; }
        }

        /// <summary>
        /// The first loop moves the window onto the sync samples of the one track that has them,
        /// widening it outward. The second loop turns that shared window into sample indices for
        /// every track, so it must run after the first. With sync samples every 2 s, 3000 and 7000
        /// ms become 2.0 and 8.0 s.
        /// </summary>
        public static void startTrim(string src, string dst, int startMs, int endMs)
        {
            var inMovies = new List<Movie>();
            inMovies.Add(MovieCreator.Build(Path.Combine(new string[] { src })));


            var tracks = inMovies[0].Tracks;
            inMovies[0].Tracks = new List<ITrack>();
            // remove all tracks we will create new tracks from the old

            double startTime = startMs / 1000.0;
            double endTime = endMs / 1000.0;

            bool timeCorrected = false;

            foreach (ITrack track in tracks)
            {
                // Only tracks with a non-empty sync table take part. Other tracks, such as audio
                // tracks that declare none, are cut at the times set by the track that has one.
                if (track.GetSyncSamples() != null && track.GetSyncSamples().Length != 0)
                {
                    if (timeCorrected)
                    {
                        // This exception here could be a false positive in case we have multiple tracks
                        // with sync samples at exactly the same positions. E.g. a single movie containing
                        // multiple qualities of the same video (Microsoft Smooth Streaming file)
                        throw new RuntimeException("The startTime has already been corrected by another track with SyncSample. Not Supported.");
                    }
                    startTime = correctTimeToSyncSample(track, startTime, false);
                    endTime = correctTimeToSyncSample(track, endTime, true);
                    timeCorrected = true;
                }
            }

            foreach (ITrack track in tracks)
            {
                long currentSample = 0;
                double currentTime = 0;
                long startSample = -1;
                long endSample = -1;

                // startSample ends as the last sample starting at or before startTime, and
                // endSample as the last one starting at or before endTime. With a delta of 500 at
                // timescale 1000 (0.5 s per sample), a window of 2.0 to 8.0 s gives samples 4 and
                // 16.
                for (int i = 0; i < track.DecodingTimeEntries.Count; i++)
                {
                    TimeToSampleBox.Entry entry = track.DecodingTimeEntries[i];
                    for (int j = 0; j < entry.Count; j++)
                    {
                        // entry.getDelta() is the amount of time the current sample covers.

                        if (currentTime <= startTime)
                        {
                            // current sample is still before the new starttime
                            startSample = currentSample;
                        }
                        if (currentTime <= endTime)
                        {
                            // current sample is after the new start time and still before the new endtime
                            endSample = currentSample;
                        }
                        else
                        {
                            // current sample is after the end of the cropped video
                            break;
                        }
                        currentTime += (double)entry.Delta / (double)track.TrackMetaData.Timescale;
                        currentSample++;
                    }
                }

                inMovies[0].AddTrack(new CroppedTrack(track, startSample, endSample));
            }
            IContainer outputContainer = new DefaultMp4Builder().Build(inMovies[0]);

            var randomAccessFile = new RandomAccessFile(string.Format(dst), "rw");
            var fos = new FileOutputStream(dst);
            var fc = fos.Channel;
            outputContainer.WriteContainer(fc);
            fc.Close();
            fos.Close();
            randomAccessFile.Close();
        }

        /// <summary>
        /// Returns, in seconds, the time of the first sync sample strictly after cutHere when next
        /// is true, or else of the last sync sample not after it. If none lies after cutHere, the
        /// last sync sample's time is returned either way. With sync samples at 0, 2 and 4 s,
        /// cutHere 3 gives 4 or 2, and cutHere 5 gives 4.
        /// </summary>
        static double correctTimeToSyncSample(ITrack track, double cutHere, bool next)
        {
            double[] timeOfSyncSamples = new double[track.GetSyncSamples().Length];
            long currentSample = 0;
            double currentTime = 0;
            for (int i = 0; i < track.DecodingTimeEntries.Count; i++)
            {
                TimeToSampleBox.Entry entry = track.DecodingTimeEntries[i];
                for (int j = 0; j < entry.Count; j++)
                {
                    // Sync sample numbers are 1-based, hence currentSample + 1. The binary search
                    // needs the table in ascending order, and its hit index stores each sync
                    // sample's start time in the matching slot.
                    if (Arrays.BinarySearch(track.GetSyncSamples(), currentSample + 1) >= 0)
                    {
                        timeOfSyncSamples[Arrays.BinarySearch(track.GetSyncSamples(), currentSample + 1)] = currentTime;
                    }
                    currentTime += (double)entry.Delta / (double)track.TrackMetaData.Timescale;
                    currentSample++;
                }
            }
            double previous = 0;
            for (int i = 0; i < timeOfSyncSamples.Length; i++)
            {
                double timeOfSyncSample = timeOfSyncSamples[i];
                if (timeOfSyncSample > cutHere)
                {
                    if (next)
                    {
                        return timeOfSyncSample;
                    }
                    else
                    {
                        return previous;
                    }
                }
                previous = timeOfSyncSample;
            }
            return timeOfSyncSamples[timeOfSyncSamples.Length - 1];
        }


        /// <summary>
        /// The result is in the track's timescale units, not seconds. For example, 300 samples of
        /// delta 1000 give 300000, which is 10 s at timescale 30000.
        /// </summary>
        public static long getDuration(ITrack track)
        {
            long duration = 0;
            foreach (TimeToSampleBox.Entry entry in track.DecodingTimeEntries)
            {
                duration += entry.Count * entry.Delta;
            }
            return duration;
        }
    }
}
