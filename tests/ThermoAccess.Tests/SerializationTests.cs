/*
 * Writes every array and map type to an in-memory stream with SerializationWriter and reads it
 * back with SerializationReader, in the same order. It also checks that a corrupt negative
 * collection size is refused. Rewinding the stream after Flush is what lets the reader see the
 * written bytes.
 */
using ThermoAccess.Serialization;

namespace ThermoAccess.Tests;

public class SerializationTests
{
    [Fact]
    public void EveryArrayAndMapKindRoundTrips()
    {
        var stream = new MemoryStream();
        var writer = new SerializationWriter(stream);
        // "bé" holds a non-ASCII character, so the string encoding must survive more than
        // single-byte text.
        writer.Write(new[] { "a", "bé" });
        writer.Write(new[] { -1, 300 });
        // -1 and long.MaxValue cover both the sign and the full 64-bit range.
        writer.Write(new[] { -1L, long.MaxValue });
        writer.Write(new[] { 1.5f });
        writer.Write(new[] { 2.25 });
        writer.Write(new[] { true, false });
        writer.Write(new Dictionary<int, string> { [1] = "x" });
        writer.Write(new Dictionary<int, double> { [2] = 0.5 });
        writer.Write(new Dictionary<string, string> { ["k"] = "v" });
        writer.Write(new Dictionary<string, int> { ["k"] = -7 });
        writer.Write(new Dictionary<string, double> { ["k"] = 1e-3 });
        writer.Flush();
        stream.Position = 0;
        var reader = new SerializationReader(stream);

        // The reads must follow the write order exactly, because each one consumes the next value
        // from the shared stream.
        Assert.Equal(["a", "bé"], reader.ReadArrayString());
        Assert.Equal([-1, 300], reader.ReadArrayInt());
        Assert.Equal([-1L, long.MaxValue], reader.ReadArrayInt64());
        Assert.Equal([1.5f], reader.ReadArrayFloat());
        Assert.Equal([2.25], reader.ReadArrayDouble());
        Assert.Equal([true, false], reader.ReadArrayBoolean());
        Assert.Equal(new Dictionary<int, string> { [1] = "x" }, reader.ReadMapIntString());
        Assert.Equal(new Dictionary<int, double> { [2] = 0.5 }, reader.ReadMapIntDouble());
        Assert.Equal(new Dictionary<string, string> { ["k"] = "v" }, reader.ReadMapStringString());
        Assert.Equal(new Dictionary<string, int> { ["k"] = -7 }, reader.ReadMapStringInteger());
        Assert.Equal(new Dictionary<string, double> { ["k"] = 1e-3 }, reader.ReadMapStringDouble());
    }

    [Fact]
    public void ANegativeCollectionSizeIsRejected()
    {
        var stream = new MemoryStream();
        var writer = new SerializationWriter(stream);
        // The -1 is read as the array size. The 0 after it keeps the stream from ending right
        // there, so the rejection comes from the negative size itself.
        writer.WriteInt32(-1);
        writer.WriteInt32(0);
        writer.Flush();
        stream.Position = 0;

        Assert.Throws<InvalidDataException>(() => new SerializationReader(stream).ReadArrayDouble());
    }
}
