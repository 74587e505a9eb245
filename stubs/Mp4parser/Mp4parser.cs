// Stands in for the mp4parser binding (Com.Googlecode.Mp4parser.*, Com.Coremedia.Iso.Boxes): a
// small ISO base media reader and writer written from AVideoMerge's calls. MovieCreator reads a
// file's tracks; AppendTrack joins tracks end to end; CroppedTrack keeps samples [from, to);
// DefaultMp4Builder writes ftyp, mdat and moov. The device's MediaRecorder writes through it too.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Com.Coremedia.Iso.Boxes;
using Com.Googlecode.Mp4parser.Authoring;
using Java.Nio.Channels;

namespace Com.Coremedia.Iso.Boxes
{
    public interface IContainer
    {
        void WriteContainer(FileChannel writableByteChannel);
    }

    public class TimeToSampleBox
    {
        public class Entry
        {
            public Entry(long count, long delta)
            {
                Count = count;
                Delta = delta;
            }

            public long Count { get; set; }
            public long Delta { get; set; }
        }
    }
}

namespace Com.Googlecode.Mp4parser
{
    public class FileDataSourceImpl
    {
        public FileDataSourceImpl(string f) { FileName = f; }

        internal string FileName { get; }
    }

    /// <summary>Reads and writes the boxes.</summary>
    static class Iso
    {
        internal static uint U32(byte[] d, int at) => BinaryPrimitives.ReadUInt32BigEndian(d.AsSpan(at));

        internal static string Type(byte[] d, int at) => Encoding.ASCII.GetString(d, at, 4);

        /// <summary>The boxes in d[start, end): where each starts, and its content.</summary>
        internal static IEnumerable<(string Type, int At, int Start, int End)> Children(byte[] d, int start, int end)
        {
            for (int at = start; at + 8 <= end;)
            {
                long size = U32(d, at);
                int header = 8;
                if (size == 1)
                {
                    size = (long)BinaryPrimitives.ReadUInt64BigEndian(d.AsSpan(at + 8));
                    header = 16;
                }
                else if (size == 0) size = end - at;
                if (size < header || at + size > end) throw new Java.IO.IOException("broken box " + Type(d, at + 4));
                yield return (Type(d, at + 4), at, at + header, (int)(at + size));
                at += (int)size;
            }
        }

        /// <summary>The content of the box at a path such as "mdia/minf/stbl", or null.</summary>
        internal static (int Start, int End)? Find(byte[] d, (int Start, int End) parent, string path)
        {
            (int Start, int End)? box = parent;
            foreach (string type in path.Split('/'))
            {
                var found = Children(d, box.Value.Start, box.Value.End).Where(b => b.Type == type).Select(b => ((int, int)?)(b.Start, b.End)).FirstOrDefault();
                if (found == null) return null;
                box = found;
            }
            return box;
        }

        internal static (int Start, int End) Child(byte[] d, (int Start, int End) parent, string path) =>
            Find(d, parent, path) ?? throw new Java.IO.IOException("no " + path + " box");

        internal static byte[] U32(params long[] values) => values.SelectMany(v => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }).ToArray();

        internal static byte[] U16(long value) => new[] { (byte)(value >> 8), (byte)value };

        internal static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text);

        internal static byte[] Box(string type, params byte[][] content)
        {
            long size = 8 + content.Sum(c => (long)c.Length);
            return U32(size).Concat(Ascii(type)).Concat(content.SelectMany(c => c)).ToArray();
        }

        internal static byte[] Full(string type, byte version, int flags, params byte[][] content) =>
            Box(type, new[] { new[] { version, (byte)(flags >> 16), (byte)(flags >> 8), (byte)flags } }.Concat(content).ToArray());

        static readonly byte[] matrix = U32(0x10000, 0, 0, 0, 0x10000, 0, 0, 0, 0x40000000);

        /// <summary>ftyp, then mdat with each track's samples in one chunk, then moov (timescale 1000).</summary>
        internal static byte[] Write(Movie movie, string brand)
        {
            byte[] ftyp = Box("ftyp", Ascii(brand), U32(0), Ascii(brand), Ascii("isom"), Ascii("mp41"));
            long offset = ftyp.Length + 8, movieDuration = 0;
            var traks = new List<byte[]>();
            foreach (ITrack track in movie.Tracks)
            {
                long duration = Mp4TrackImpl.Deltas(track).Sum() * 1000 / track.TrackMetaData.Timescale;
                traks.Add(Trak(track, traks.Count + 1, offset, duration));
                offset += track.Samples.Sum(s => s.Length);
                movieDuration = Math.Max(movieDuration, duration);
            }
            // The movie timescale is fixed at 1000 here. mp4parser's DefaultMp4Builder uses the
            // least common multiple of the tracks' timescales.
            byte[] mvhd = Full("mvhd", 0, 0, U32(0, 0, 1000, movieDuration, 0x10000), U16(0x0100), new byte[10], matrix, new byte[24], U32(traks.Count + 1));
            // Each track's samples form one chunk here, and mdat comes before moov. mp4parser's
            // DefaultMp4Builder interleaves the tracks' chunks and writes moov ahead of mdat.
            byte[] mdat = Box("mdat", movie.Tracks.SelectMany(t => t.Samples).ToArray());
            return ftyp.Concat(mdat).Concat(Box("moov", new[] { mvhd }.Concat(traks).ToArray())).ToArray();
        }

        static byte[] Trak(ITrack track, int id, long offset, long duration)
        {
            bool video = track.Handler == "vide";
            int count = track.Samples.Count;
            TrackMetaData meta = track.TrackMetaData;
            var stbl = new List<byte[]>
            {
                Full("stsd", 0, 0, U32(1), track.SampleDescriptionBox),
                Full("stts", 0, 0, U32(track.DecodingTimeEntries.Count), U32(track.DecodingTimeEntries.SelectMany(e => new[] { e.Count, e.Delta }).ToArray())),
            };
            long[] sync = track.GetSyncSamples();
            if (sync != null) stbl.Add(Full("stss", 0, 0, U32(sync.Length), U32(sync)));
            stbl.Add(Full("stsz", 0, 0, U32(0, count), U32(track.Samples.Select(s => (long)s.Length).ToArray())));
            stbl.Add(count > 0 ? Full("stsc", 0, 0, U32(1, 1, count, 1)) : Full("stsc", 0, 0, U32(0)));
            stbl.Add(count > 0 ? Full("stco", 0, 0, U32(1, offset)) : Full("stco", 0, 0, U32(0)));
            byte[] minf = Box("minf", video ? Full("vmhd", 0, 1, new byte[8]) : Full("smhd", 0, 0, new byte[4]),
                Box("dinf", Full("dref", 0, 0, U32(1), Full("url ", 0, 1))), Box("stbl", stbl.ToArray()));
            byte[] mdia = Box("mdia",
                Full("mdhd", 0, 0, U32(0, 0, meta.Timescale, Mp4TrackImpl.Deltas(track).Sum()), U16(0x55C4), U16(0)),
                Full("hdlr", 0, 0, U32(0), Ascii(track.Handler), new byte[12], Ascii(video ? "VideoHandler\0" : "SoundHandler\0")),
                minf);
            return Box("trak", Full("tkhd", 0, 3, U32(0, 0, id, 0, duration, 0, 0), U16(0), U16(0), U16(video ? 0 : 0x0100), U16(0), matrix,
                U32((long)meta.Width << 16, (long)meta.Height << 16)), mdia);
        }

        /// <summary>An AMR-NB sample entry (3GPP TS 26.244), 8000 Hz, one frame a sample.</summary>
        internal static byte[] AmrDescription() =>
            Box("samr", new byte[6], U16(1), new byte[8], U16(2), U16(16), new byte[4], U32(8000L << 16),
                Box("damr", Ascii("stub"), new byte[] { 0 }, U16(0x81FF), new byte[] { 0, 1 }));

        /// <summary>An AVC sample entry with an empty decoder configuration.</summary>
        internal static byte[] AvcDescription(int width, int height) =>
            Box("avc1", new byte[6], U16(1), new byte[16], U16(width), U16(height), U32(0x480000, 0x480000, 0), U16(1), new byte[32], U16(0x18), U16(0xFFFF),
                Box("avcC", new byte[] { 1, 0x42, 0xC0, 0x1E, 0xFF, 0xE0, 0x00 }));
    }
}

namespace Com.Googlecode.Mp4parser.Authoring
{
    public class TrackMetaData
    {
        public long Timescale { get; set; }
        internal int Width, Height;
    }

    public interface ITrack
    {
        string Handler { get; }
        TrackMetaData TrackMetaData { get; }
        IList<TimeToSampleBox.Entry> DecodingTimeEntries { get; }
        IList<byte[]> Samples { get; }
        byte[] SampleDescriptionBox { get; }
        long[] GetSyncSamples();
    }

    public class Movie
    {
        public IList<ITrack> Tracks { get; set; } = new List<ITrack>();

        public void AddTrack(ITrack nuTrack) => Tracks.Add(nuTrack);
    }

    /// <summary>A track held in memory: its samples, their durations and the sync samples (1-based; null when every sample is one).</summary>
    public class Mp4TrackImpl : ITrack
    {
        long[] syncSamples;

        protected Mp4TrackImpl() { }

        internal Mp4TrackImpl(string handler, TrackMetaData trackMetaData, IEnumerable<long> deltas, long[] syncSamples, IList<byte[]> samples, byte[] sampleDescriptionBox)
        {
            Handler = handler;
            TrackMetaData = trackMetaData;
            this.syncSamples = syncSamples;
            Samples = samples;
            SampleDescriptionBox = sampleDescriptionBox;
            DecodingTimeEntries = new List<TimeToSampleBox.Entry>();
            foreach (long delta in deltas)
            {
                if (DecodingTimeEntries.Count > 0 && DecodingTimeEntries[^1].Delta == delta) DecodingTimeEntries[^1].Count++;
                else DecodingTimeEntries.Add(new TimeToSampleBox.Entry(1, delta));
            }
        }

        public string Handler { get; }
        public TrackMetaData TrackMetaData { get; }
        public IList<TimeToSampleBox.Entry> DecodingTimeEntries { get; }
        public IList<byte[]> Samples { get; }
        public byte[] SampleDescriptionBox { get; }

        public long[] GetSyncSamples() => syncSamples;

        internal static IEnumerable<long> Deltas(ITrack track) => track.DecodingTimeEntries.SelectMany(e => Enumerable.Repeat(e.Delta, (int)e.Count));
    }
}

namespace Com.Googlecode.Mp4parser.Authoring.Tracks
{
    /// <summary>The tracks end to end, with the first one's description and timescale.</summary>
    public class AppendTrack : Mp4TrackImpl
    {
        public AppendTrack(params ITrack[] tracks)
            : base(tracks[0].Handler, tracks[0].TrackMetaData, tracks.SelectMany(Deltas).ToList(), SyncSamples(tracks),
                tracks.SelectMany(t => t.Samples).ToList(), tracks[0].SampleDescriptionBox) { }

        static long[] SyncSamples(ITrack[] tracks)
        {
            if (tracks.All(t => t.GetSyncSamples() == null)) return null;
            var sync = new List<long>();
            long before = 0;
            foreach (ITrack track in tracks)
            {
                sync.AddRange((track.GetSyncSamples() ?? Enumerable.Range(1, track.Samples.Count).Select(i => (long)i).ToArray()).Select(s => s + before));
                before += track.Samples.Count;
            }
            return sync.ToArray();
        }
    }

    /// <summary>Samples [fromSample, toSample) of a track.</summary>
    public class CroppedTrack : Mp4TrackImpl
    {
        public CroppedTrack(ITrack origTrack, long fromSample, long toSample)
            : base(origTrack.Handler, origTrack.TrackMetaData, Deltas(origTrack).Skip((int)fromSample).Take((int)(toSample - fromSample)).ToList(),
                origTrack.GetSyncSamples()?.Where(s => s > fromSample && s <= toSample).Select(s => s - fromSample).ToArray(),
                origTrack.Samples.Skip((int)fromSample).Take((int)(toSample - fromSample)).ToList(), origTrack.SampleDescriptionBox) { }
    }

    /// <summary>Raw H.264 streams are not read by this stand-in (nothing calls AVideoMerge.Mux).</summary>
    public class H264TrackImpl : Mp4TrackImpl
    {
        /// <summary>
        /// mp4parser's H264TrackImpl reads a raw H.264 byte stream into samples. This one always
        /// throws, whatever the file.
        /// </summary>
        public H264TrackImpl(FileDataSourceImpl dataSource) => throw new NotSupportedException("the mp4parser stand-in doesn't read raw H.264: " + dataSource.FileName);
    }

    /// <summary>Raw AAC streams are not read by this stand-in (nothing calls AVideoMerge.Mux).</summary>
    public class AACTrackImpl : Mp4TrackImpl
    {
        /// <summary>
        /// mp4parser's AACTrackImpl reads a raw ADTS AAC stream into samples. This one always
        /// throws, whatever the file.
        /// </summary>
        public AACTrackImpl(FileDataSourceImpl dataSource) => throw new NotSupportedException("the mp4parser stand-in doesn't read raw AAC: " + dataSource.FileName);
    }
}

namespace Com.Googlecode.Mp4parser.Authoring.Builder
{
    public class DefaultMp4Builder
    {
        internal string Brand = "isom";

        public IContainer Build(Movie movie) => new IsoFile(Iso.Write(movie, Brand));

        class IsoFile : IContainer
        {
            readonly byte[] data;

            public IsoFile(byte[] data) { this.data = data; }

            public void WriteContainer(FileChannel writableByteChannel) => writableByteChannel.Write(data);
        }
    }
}

namespace Com.Googlecode.Mp4parser.Authoring.Container.Mp4
{
    public static class MovieCreator
    {
        public static Movie Build(string filename)
        {
            byte[] d = File.ReadAllBytes(filename);
            var moov = Iso.Child(d, (0, d.Length), "moov");
            return new Movie { Tracks = Iso.Children(d, moov.Start, moov.End).Where(b => b.Type == "trak").Select(b => Read(d, (b.Start, b.End))).ToList() };
        }

        /// <summary>The movie's duration in ms, from mvhd.</summary>
        internal static long DurationMs(string filename)
        {
            byte[] d = File.ReadAllBytes(filename);
            var mvhd = Iso.Child(d, (0, d.Length), "moov/mvhd");
            bool v1 = d[mvhd.Start] == 1;
            long timescale = Iso.U32(d, mvhd.Start + (v1 ? 20 : 12));
            long duration = v1 ? (long)BinaryPrimitives.ReadUInt64BigEndian(d.AsSpan(mvhd.Start + 24)) : Iso.U32(d, mvhd.Start + 16);
            return duration * 1000 / timescale;
        }

        /// <summary>A column of a box's table: entries counted at countAt, the column at "at".</summary>
        static List<long> Table(byte[] d, (int Start, int End) box, int at, int width, int stride = 4, int countAt = 4)
        {
            var values = new List<long>();
            long count = Iso.U32(d, box.Start + countAt);
            for (int i = 0; i < count; i++)
                values.Add(width == 8 ? (long)BinaryPrimitives.ReadUInt64BigEndian(d.AsSpan(box.Start + at + i * stride)) : Iso.U32(d, box.Start + at + i * stride));
            return values;
        }

        static ITrack Read(byte[] d, (int Start, int End) trak)
        {
            var mdia = Iso.Child(d, trak, "mdia");
            var mdhd = Iso.Child(d, mdia, "mdhd");
            var hdlr = Iso.Child(d, mdia, "hdlr");
            var tkhd = Iso.Child(d, trak, "tkhd");
            int size = tkhd.Start + (d[tkhd.Start] == 1 ? 88 : 76);
            var meta = new TrackMetaData
            {
                Timescale = Iso.U32(d, mdhd.Start + (d[mdhd.Start] == 1 ? 20 : 12)),
                Width = (int)(Iso.U32(d, size) >> 16),
                Height = (int)(Iso.U32(d, size + 4) >> 16),
            };
            var stbl = Iso.Child(d, mdia, "minf/stbl");
            var stsd = Iso.Child(d, stbl, "stsd");
            var entry = Iso.Children(d, stsd.Start + 8, stsd.End).First();
            var stts = Iso.Child(d, stbl, "stts");
            var stsz = Iso.Child(d, stbl, "stsz");
            var stsc = Iso.Child(d, stbl, "stsc");
            var stss = Iso.Find(d, stbl, "stss");
            var co64 = Iso.Find(d, stbl, "co64");
            List<long> deltas = Table(d, stts, 8, 4, 8).Zip(Table(d, stts, 12, 4, 8))
                .SelectMany(e => Enumerable.Repeat(e.Second, (int)e.First)).ToList();
            long fixedSize = Iso.U32(d, stsz.Start + 4);
            List<long> sizes = fixedSize != 0 ? Enumerable.Repeat(fixedSize, (int)Iso.U32(d, stsz.Start + 8)).ToList() : Table(d, stsz, 12, 4, 4, 8);
            List<long> firstChunks = Table(d, stsc, 8, 4, 12), perChunk = Table(d, stsc, 12, 4, 12);
            List<long> offsets = co64 != null ? Table(d, co64.Value, 8, 8, 8) : Table(d, Iso.Child(d, stbl, "stco"), 8, 4);
            var samples = new List<byte[]>();
            for (int chunk = 0; chunk < offsets.Count; chunk++)
            {
                long at = offsets[chunk], count = perChunk[firstChunks.FindLastIndex(f => f <= chunk + 1)];
                for (int i = 0; i < count && samples.Count < sizes.Count; i++)
                {
                    long length = sizes[samples.Count];
                    samples.Add(d[(int)at..(int)(at + length)]);
                    at += length;
                }
            }
            return new Mp4TrackImpl(Iso.Type(d, hdlr.Start + 8), meta, deltas, stss == null ? null : Table(d, stss.Value, 8, 4).ToArray(),
                samples, d[entry.At..entry.End]);
        }
    }
}
