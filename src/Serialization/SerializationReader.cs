/*
 * Reads back, in order, the bare sequence of Protocol Buffers values that SerializationWriter
 * emits. There are no field tags, so callers must request exactly the types that were written, in
 * the same order. Scalars map one-to-one onto CodedInputStream calls. Each array and map reader
 * takes a non-negative count, discards the byte total that follows it, and then reads that many
 * elements or key-value pairs.
 */
using Google.Protobuf;
using System.Collections.Generic;
using System.IO;

namespace ThermoAccess.Serialization;

public class SerializationReader
{
    /// <summary>
    /// The one read cursor shared by every Read method. Reading a value of the wrong type shifts
    /// every read after it.
    /// </summary>
    private readonly CodedInputStream _codedInputStream;

    public SerializationReader(Stream inputStream)
    {
        _codedInputStream = new CodedInputStream(inputStream);
    }

    public string ReadString()
    {
        return _codedInputStream.ReadString();
    }

    public int ReadInt32()
    {
        return _codedInputStream.ReadInt32();
    }

    public long ReadInt64()
    {
        return _codedInputStream.ReadInt64();
    }

    public float ReadFloat()
    {
        return _codedInputStream.ReadFloat();
    }

    public double ReadDouble()
    {
        return _codedInputStream.ReadDouble();
    }

    public bool ReadBoolean()
    {
        return _codedInputStream.ReadBool();
    }

    /// <summary>
    /// Counts are varints written by WriteInt32. A negative count means the stream is out of step
    /// or damaged, so reading stops here instead of building a collection. A zero count is accepted
    /// and gives an empty result, but the byte total after it is still consumed.
    /// </summary>
    private int ReadSize()
    {
        var size = _codedInputStream.ReadInt32();
        if (size < 0)
        {
            throw new InvalidDataException($"Invalid collection size: {size}");
        }

        return size;
    }

    public string[] ReadArrayString()
    {
        var length = ReadSize();
        var list = new List<string>();
        // Skips the byte total that the writer places after the count. Nothing checks it against
        // the bytes actually read, so the element reads alone decide how far the stream advances.
        _ = _codedInputStream.ReadInt32();
        for (var i = 0; i < length; i++)
        {
            list.Add(_codedInputStream.ReadString());
        }

        return list.ToArray();
    }

    public int[] ReadArrayInt()
    {
        var length = ReadSize();
        var list = new List<int>();
        _ = _codedInputStream.ReadInt32();
        for (var i = 0; i < length; i++)
        {
            list.Add(_codedInputStream.ReadInt32());
        }

        return list.ToArray();
    }

    public long[] ReadArrayInt64()
    {
        var length = ReadSize();
        var list = new List<long>();
        _ = _codedInputStream.ReadInt32();
        for (var i = 0; i < length; i++)
        {
            list.Add(_codedInputStream.ReadInt64());
        }

        return list.ToArray();
    }

    /// <summary>
    /// ReadFloat and ReadDouble consume fixed 4-byte and 8-byte little-endian values, unlike the
    /// varint counts and integers.
    /// </summary>
    public float[] ReadArrayFloat()
    {
        var length = ReadSize();
        var list = new List<float>();
        _ = _codedInputStream.ReadInt32();
        for (var i = 0; i < length; i++)
        {
            list.Add(_codedInputStream.ReadFloat());
        }

        return list.ToArray();
    }

    public double[] ReadArrayDouble()
    {
        var length = ReadSize();
        var list = new List<double>();
        _ = _codedInputStream.ReadInt32();
        for (var i = 0; i < length; i++)
        {
            list.Add(_codedInputStream.ReadDouble());
        }

        return list.ToArray();
    }

    public bool[] ReadArrayBoolean()
    {
        var length = ReadSize();
        var list = new List<bool>();
        _ = _codedInputStream.ReadInt32();
        for (var i = 0; i < length; i++)
        {
            list.Add(_codedInputStream.ReadBool());
        }

        return list.ToArray();
    }

    /// <summary>
    /// Entries are read as key then value, in the order the writer enumerated them. Dictionary.Add
    /// throws ArgumentException on a repeated key, which leaves the stream positioned partway
    /// through the map.
    /// </summary>
    public Dictionary<int, string> ReadMapIntString()
    {
        var size = ReadSize();
        var result = new Dictionary<int, string>();
        _ = _codedInputStream.ReadInt32();
        for (var i = 0; i < size; i++)
        {
            var key = _codedInputStream.ReadInt32();
            var value = _codedInputStream.ReadString();
            result.Add(key, value);
        }

        return result;
    }

    public Dictionary<int, double> ReadMapIntDouble()
    {
        var size = ReadSize();
        var result = new Dictionary<int, double>();
        _ = _codedInputStream.ReadInt32();
        for (var i = 0; i < size; i++)
        {
            var key = _codedInputStream.ReadInt32();
            var value = _codedInputStream.ReadDouble();
            result.Add(key, value);
        }

        return result;
    }

    public Dictionary<string, string> ReadMapStringString()
    {
        var size = ReadSize();
        var result = new Dictionary<string, string>();
        _ = _codedInputStream.ReadInt32();
        for (var i = 0; i < size; i++)
        {
            var key = _codedInputStream.ReadString();
            var value = _codedInputStream.ReadString();
            result.Add(key, value);
        }

        return result;
    }

    public Dictionary<string, int> ReadMapStringInteger()
    {
        var size = ReadSize();
        var result = new Dictionary<string, int>();
        _ = _codedInputStream.ReadInt32();
        for (var i = 0; i < size; i++)
        {
            var key = _codedInputStream.ReadString();
            var value = _codedInputStream.ReadInt32();
            result.Add(key, value);
        }

        return result;
    }

    public Dictionary<string, double> ReadMapStringDouble()
    {
        var size = ReadSize();
        var result = new Dictionary<string, double>();
        _ = _codedInputStream.ReadInt32();
        for (var i = 0; i < size; i++)
        {
            var key = _codedInputStream.ReadString();
            var value = _codedInputStream.ReadDouble();
            result.Add(key, value);
        }

        return result;
    }
}
