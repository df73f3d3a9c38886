/*
 * Writes values to a Protocol Buffers coded stream as a bare sequence with no field tags, which is
 * the layout SerializationReader reads back. Each array and map overload writes the element count,
 * then the total encoded byte size of the elements, then the elements themselves. The size comes
 * from a first pass over the collection and the elements from a second pass. Output collects in
 * CodedOutputStream's buffer until Flush. Lists of ISerializable items write only a count and let
 * each item write itself through this writer.
 */
using System.Collections.Generic;
using System.IO;
using Google.Protobuf;

namespace ThermoAccess.Serialization;

public class SerializationWriter
{
    /// <summary>
    /// Holds written bytes in its own buffer. They reach the wrapped stream only when the buffer
    /// fills or Flush is called.
    /// </summary>
    private readonly CodedOutputStream _codedOutputStream;

    public SerializationWriter(Stream outputStream)
    {
        _codedOutputStream = new CodedOutputStream(outputStream);
    }

    /// <summary>
    /// Call this after the last write so that buffered bytes reach the wrapped stream.
    /// </summary>
    public void Flush()
    {
        _codedOutputStream.Flush();
    }

    public void WriteString(string value)
    {
        _codedOutputStream.WriteString(value);
    }

    /// <summary>
    /// Varint encoding: values 0 to 127 take one byte, and any negative int32 is sign-extended to
    /// ten bytes.
    /// </summary>
    public void WriteInt32(int value)
    {
        _codedOutputStream.WriteInt32(value);
    }

    public void WriteInt64(long value)
    {
        _codedOutputStream.WriteInt64(value);
    }

    public void WriteFloat(float value)
    {
        _codedOutputStream.WriteFloat(value);
    }

    public void WriteDouble(double value)
    {
        _codedOutputStream.WriteDouble(value);
    }

    public void WriteBoolean(bool value)
    {
        _codedOutputStream.WriteBool(value);
    }

    /// <summary>
    /// A null array throws at values.Length before anything is written. Each string's size is its
    /// varint length prefix plus its UTF-8 bytes, so "ab" adds 1 + 2 = 3.
    /// </summary>
    public void Write(string[] values)
    {
        _codedOutputStream.WriteInt32(values.Length);
        var totalSize = 0;
        for (var i = 0; i < values.Length; i++)
        {
            totalSize += CodedOutputStream.ComputeStringSize(values[i]);
        }
        // SerializationReader reads and discards this value, but it must still be written for the
        // reader to stay aligned.
        _codedOutputStream.WriteInt32(totalSize);
        for (var i = 0; i < values.Length; i++)
        {
            _codedOutputStream.WriteString(values[i]);
        }
    }

    /// <summary>
    /// For {1, 300} the sizes are 1 and 2, giving a total of 3. The stream then holds 2, 3, 0x01,
    /// and 0xAC 0x02.
    /// </summary>
    public void Write(int[] values)
    {
        _codedOutputStream.WriteInt32(values.Length);
        var totalSize = 0;
        for (var i = 0; i < values.Length; i++)
        {
            totalSize += CodedOutputStream.ComputeInt32Size(values[i]);
        }
        _codedOutputStream.WriteInt32(totalSize);
        for (var i = 0; i < values.Length; i++)
        {
            _codedOutputStream.WriteInt32(values[i]);
        }
    }

    public void Write(long[] values)
    {
        _codedOutputStream.WriteInt32(values.Length);
        var totalSize = 0;
        for (var i = 0; i < values.Length; i++)
        {
            totalSize += CodedOutputStream.ComputeInt64Size(values[i]);
        }
        _codedOutputStream.WriteInt32(totalSize);
        for (var i = 0; i < values.Length; i++)
        {
            _codedOutputStream.WriteInt64(values[i]);
        }
    }

    /// <summary>
    /// Floats are fixed at four bytes each, so the total is 4 × Length. Doubles work the same way
    /// with eight bytes.
    /// </summary>
    public void Write(float[] values)
    {
        _codedOutputStream.WriteInt32(values.Length);
        var totalSize = 0;
        for (var i = 0; i < values.Length; i++)
        {
            totalSize += CodedOutputStream.ComputeFloatSize(values[i]);
        }
        _codedOutputStream.WriteInt32(totalSize);
        for (var i = 0; i < values.Length; i++)
        {
            _codedOutputStream.WriteFloat(values[i]);
        }
    }

    public void Write(double[] values)
    {
        _codedOutputStream.WriteInt32(values.Length);
        var totalSize = 0;
        for (var i = 0; i < values.Length; i++)
        {
            totalSize += CodedOutputStream.ComputeDoubleSize(values[i]);
        }
        _codedOutputStream.WriteInt32(totalSize);
        for (var i = 0; i < values.Length; i++)
        {
            _codedOutputStream.WriteDouble(values[i]);
        }
    }

    public void Write(bool[] values)
    {
        _codedOutputStream.WriteInt32(values.Length);
        var totalSize = 0;
        for (var i = 0; i < values.Length; i++)
        {
            totalSize += CodedOutputStream.ComputeBoolSize(values[i]);
        }
        _codedOutputStream.WriteInt32(totalSize);
        for (var i = 0; i < values.Length; i++)
        {
            _codedOutputStream.WriteBool(values[i]);
        }
    }

    /// <summary>
    /// Both foreach passes run over the same dictionary, so the byte total and the written entries
    /// cover the same pairs. Each entry goes out as key then value, the order the reader's map
    /// methods expect.
    /// </summary>
    public void Write(Dictionary<int, string> values)
    {
        var size = values.Count;
        _codedOutputStream.WriteInt32(size);
        var totalSize = 0;
        foreach (var keyValue in values)
        {
            totalSize += CodedOutputStream.ComputeInt32Size(keyValue.Key);
            totalSize += CodedOutputStream.ComputeStringSize(keyValue.Value);
        }
        _codedOutputStream.WriteInt32(totalSize);
        foreach (var keyValue in values)
        {
            _codedOutputStream.WriteInt32(keyValue.Key);
            _codedOutputStream.WriteString(keyValue.Value);
        }
    }

    /// <summary>
    /// Each entry's size is the key's varint size plus 8 for the double. For example, key 5 adds 1
    /// + 8 = 9.
    /// </summary>
    public void Write(Dictionary<int, double> values)
    {
        var size = values.Count;
        _codedOutputStream.WriteInt32(size);
        var totalSize = 0;
        foreach (var keyValue in values)
        {
            totalSize += CodedOutputStream.ComputeInt32Size(keyValue.Key);
            totalSize += CodedOutputStream.ComputeDoubleSize(keyValue.Value);
        }
        _codedOutputStream.WriteInt32(totalSize);
        foreach (var keyValue in values)
        {
            _codedOutputStream.WriteInt32(keyValue.Key);
            _codedOutputStream.WriteDouble(keyValue.Value);
        }
    }

    public void Write(Dictionary<string, string> values)
    {
        var size = values.Count;
        _codedOutputStream.WriteInt32(size);
        var totalSize = 0;
        foreach (var keyValue in values)
        {
            totalSize += CodedOutputStream.ComputeStringSize(keyValue.Key);
            totalSize += CodedOutputStream.ComputeStringSize(keyValue.Value);
        }
        _codedOutputStream.WriteInt32(totalSize);
        foreach (var keyValue in values)
        {
            _codedOutputStream.WriteString(keyValue.Key);
            _codedOutputStream.WriteString(keyValue.Value);
        }
    }

    public void Write(Dictionary<string, int> values)
    {
        var size = values.Count;
        _codedOutputStream.WriteInt32(size);
        var totalSize = 0;
        foreach (var keyValue in values)
        {
            totalSize += CodedOutputStream.ComputeStringSize(keyValue.Key);
            totalSize += CodedOutputStream.ComputeInt32Size(keyValue.Value);
        }
        _codedOutputStream.WriteInt32(totalSize);
        foreach (var keyValue in values)
        {
            _codedOutputStream.WriteString(keyValue.Key);
            _codedOutputStream.WriteInt32(keyValue.Value);
        }
    }

    public void Write(Dictionary<string, double> values)
    {
        var size = values.Count;
        _codedOutputStream.WriteInt32(size);
        var totalSize = 0;
        foreach (var keyValue in values)
        {
            totalSize += CodedOutputStream.ComputeStringSize(keyValue.Key);
            totalSize += CodedOutputStream.ComputeDoubleSize(keyValue.Value);
        }
        _codedOutputStream.WriteInt32(totalSize);
        foreach (var keyValue in values)
        {
            _codedOutputStream.WriteString(keyValue.Key);
            _codedOutputStream.WriteDouble(keyValue.Value);
        }
    }

    /// <summary>
    /// Unlike the array overloads, no byte total follows the count. Each item's Write decides its
    /// own layout.
    /// </summary>
    public void WriteSerializableList<T>(IList<T> sList) where T : ISerializable
    {
        WriteInt32(sList.Count);
        foreach (var item in sList)
        {
            item.Write(this);
        }
    }
}
