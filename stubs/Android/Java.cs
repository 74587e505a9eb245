// Stands in for the Java side of Xamarin.Android that the app calls: Java.Lang, Java.IO,
// Java.Nio.Channels, Java.Util and Org.Json (on System.Text.Json). Called members only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>The root of the Java objects; wraps the strings and numbers that cross into Java.</summary>
    public class Object : IJavaObject, IConvertible, IDisposable
    {
        internal readonly object Value;

        public Object() { }

        internal Object(object value) { Value = value; }

        public static implicit operator Object(string value) => value == null ? null : new Object(value);
        public static implicit operator Object(int value) => new Object(value);
        public static explicit operator string(Object value) => value?.ToString();

        public override string ToString() => Value != null ? Value.ToString() : base.ToString();

        public void Dispose() { }

        TypeCode IConvertible.GetTypeCode() => Convert.GetTypeCode(Value);
        bool IConvertible.ToBoolean(IFormatProvider p) => Convert.ToBoolean(Value, p);
        byte IConvertible.ToByte(IFormatProvider p) => Convert.ToByte(Value, p);
        char IConvertible.ToChar(IFormatProvider p) => Convert.ToChar(Value, p);
        DateTime IConvertible.ToDateTime(IFormatProvider p) => Convert.ToDateTime(Value, p);
        decimal IConvertible.ToDecimal(IFormatProvider p) => Convert.ToDecimal(Value, p);
        double IConvertible.ToDouble(IFormatProvider p) => Convert.ToDouble(Value, p);
        short IConvertible.ToInt16(IFormatProvider p) => Convert.ToInt16(Value, p);
        int IConvertible.ToInt32(IFormatProvider p) => Convert.ToInt32(Value, p);
        long IConvertible.ToInt64(IFormatProvider p) => Convert.ToInt64(Value, p);
        sbyte IConvertible.ToSByte(IFormatProvider p) => Convert.ToSByte(Value, p);
        float IConvertible.ToSingle(IFormatProvider p) => Convert.ToSingle(Value, p);
        string IConvertible.ToString(IFormatProvider p) => Convert.ToString(Value, p);
        object IConvertible.ToType(Type t, IFormatProvider p) => Convert.ChangeType(Value, t, p);
        ushort IConvertible.ToUInt16(IFormatProvider p) => Convert.ToUInt16(Value, p);
        uint IConvertible.ToUInt32(IFormatProvider p) => Convert.ToUInt32(Value, p);
        ulong IConvertible.ToUInt64(IFormatProvider p) => Convert.ToUInt64(Value, p);
    }

    public class Class : Object
    {
        internal readonly Type Type;

        Class(Type type) { Type = type; }

        public static Class FromType(Type type) => new Class(type);
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message) : base(message) { }
    }

    public class Exception : Throwable
    {
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class Error : Throwable
    {
        public Error(string message) : base(message) { }
    }

    public class NoSuchMethodError : Error
    {
        public NoSuchMethodError(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
    }

    /// <summary>A path on the device; the device's folders are plain folders of this machine.</summary>
    public class File : Java.Lang.Object
    {
        public static readonly string Separator = "/";

        readonly string path;

        public File(string pathname) { path = pathname; }

        public File(File parent, string child) { path = parent.path + Separator + child; }

        public string Path => path;
        public string AbsolutePath => System.IO.Path.GetFullPath(path);
        public bool IsDirectory => Directory.Exists(path);

        public bool Exists() => System.IO.File.Exists(path) || Directory.Exists(path);

        public bool Mkdirs()
        {
            if (Exists()) return false;
            Directory.CreateDirectory(path);
            return true;
        }

        /// <summary>False, as in Java, when the file is missing or the folder is not empty.</summary>
        public bool Delete()
        {
            try
            {
                if (Directory.Exists(path)) Directory.Delete(path, false);
                else if (System.IO.File.Exists(path)) System.IO.File.Delete(path);
                else return false;
                return true;
            }
            catch (System.IO.IOException) { return false; }
        }

        public bool RenameTo(File dest)
        {
            try
            {
                if (Directory.Exists(path)) Directory.Move(path, dest.path);
                else System.IO.File.Move(path, dest.path, true);
                return true;
            }
            catch (System.Exception) { return false; }
        }

        /// <summary>Null when this is not a folder, as in Java.</summary>
        public File[] ListFiles() =>
            Directory.Exists(path) ? Directory.GetFileSystemEntries(path).Select(p => new File(p)).ToArray() : null;

        public override string ToString() => path;
    }

    public class FileOutputStream : Java.Lang.Object
    {
        readonly FileStream stream;

        public FileOutputStream(File file) : this(file.Path) { }

        public FileOutputStream(string name)
        {
            stream = new FileStream(name, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
        }

        public Java.Nio.Channels.FileChannel Channel => new Java.Nio.Channels.FileChannel(stream);

        public void Close() => stream.Dispose();
    }

    /// <summary>Opened "rw": the file is made if missing and, as in Java, not truncated.</summary>
    public class RandomAccessFile : Java.Lang.Object
    {
        readonly string name;

        public RandomAccessFile(string name, string mode)
        {
            this.name = name;
            new FileStream(name, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete).Dispose();
        }

        public Java.Nio.Channels.FileChannel Channel =>
            new Java.Nio.Channels.FileChannel(new FileStream(name, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete));

        public void SetLength(long newLength)
        {
            using var file = new FileStream(name, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
            file.SetLength(newLength);
        }

        public void Close() { }
    }
}

namespace Java.Nio.Channels
{
    public class FileChannel : Java.Lang.Object
    {
        readonly Stream stream;

        internal FileChannel(Stream stream) { this.stream = stream; }

        internal void Write(byte[] data) => stream.Write(data, 0, data.Length);

        public void Close() => stream.Dispose();
    }
}

namespace Java.Util
{
    public static class Arrays
    {
        public static int BinarySearch(long[] a, long key) => Array.BinarySearch(a, key);
    }

    public interface IIterator
    {
        bool HasNext { get; }
        Java.Lang.Object Next();
    }
}

namespace Org.Json
{
    public class JSONException : Java.Lang.Exception
    {
        public JSONException(string message) : base(message) { }
    }

    public class JSONObject : Java.Lang.Object
    {
        readonly JsonElement element;

        public JSONObject(string json)
        {
            try { element = JsonDocument.Parse(json).RootElement; }
            catch (JsonException e) { throw new JSONException(e.Message); }
            if (element.ValueKind != JsonValueKind.Object) throw new JSONException("Value " + json + " cannot be converted to JSONObject");
        }

        JSONObject(JsonElement element) { this.element = element; }

        JsonElement Get(string name) =>
            element.TryGetProperty(name, out JsonElement value) ? value : throw new JSONException("No value for " + name);

        /// <summary>Numbers and booleans come back as their text, as Android's JSONObject does.</summary>
        public string GetString(string name)
        {
            JsonElement value = Get(name);
            return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
        }

        public JSONObject GetJSONObject(string name)
        {
            JsonElement value = Get(name);
            return value.ValueKind == JsonValueKind.Object ? new JSONObject(value) : throw new JSONException("Value at " + name + " is not a JSONObject");
        }

        public Java.Util.IIterator Keys() => new KeyIterator(element.EnumerateObject().Select(p => p.Name).ToList());

        class KeyIterator : Java.Lang.Object, Java.Util.IIterator
        {
            readonly List<string> keys;
            int next;

            public KeyIterator(List<string> keys) { this.keys = keys; }

            public bool HasNext => next < keys.Count;

            public Java.Lang.Object Next() => keys[next++];
        }
    }
}
