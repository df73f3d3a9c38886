// Stand-in for the serializer server, which can't be had here: it listens on 127.0.0.1, decodes
// each request of ThermoAccess's ServerSerializer with the project's own SerializationReader, and
// writes a text file instead of an mzDB (one line per spectrum, one line per metadata list, then
// "closed"). Every reply ("OK", "KO:<reason>", or the echo of opcode -1) comes from what it decoded.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using ThermoAccess.Serialization;

namespace SerializerServer;

public static class Program
{
    public static int Main(string[] args)
    {
        var port = 8090;
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i] == "-p" && i + 1 < args.Length
                && int.TryParse(args[i + 1], NumberStyles.None, CultureInfo.InvariantCulture, out port)
                && port <= IPEndPoint.MaxPort)
            {
                i++;
                continue;
            }
            Console.Error.WriteLine("Usage: SerializerServer [-p PORT]");
            return 1;
        }

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        // With -p 0 the system picks a free port; the line tells which.
        Console.WriteLine($"Serializer server listening on 127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}");
        Console.Out.Flush();
        while (true)
        {
            using var client = listener.AcceptTcpClient();
            new Connection(client.GetStream()).Serve();
        }
    }
}

/// <summary>One client connection: its requests in order, and the output file it opened.</summary>
internal sealed class Connection
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    private readonly NetworkStream _stream;
    private readonly SerializationReader _reader;
    private StreamWriter? _file;

    public Connection(NetworkStream stream)
    {
        _stream = stream;
        // One reader for the whole connection, since it buffers what it has read ahead.
        _reader = new SerializationReader(stream);
    }

    public void Serve()
    {
        try
        {
            while (true)
            {
                int opcode;
                try
                {
                    opcode = _reader.ReadInt32();
                }
                catch (IOException)
                {
                    // End of stream or reset; InvalidProtocolBufferException is an IOException too.
                    return;
                }
                var reply = Handle(opcode);
                var writer = new SerializationWriter(_stream);
                writer.WriteString(reply);
                writer.Flush();
                Console.WriteLine($"opcode {opcode}: {reply}");
                if (reply.StartsWith("KO:unknown opcode", StringComparison.Ordinal))
                {
                    return;
                }
            }
        }
        catch (Exception e)
        {
            // A request cut short or not decodable ends this connection, not the server.
            Console.Error.WriteLine($"Connection ended in a request: {e.GetType().Name}: {e.Message}");
        }
        finally
        {
            _file?.Dispose();
        }
    }

    private string Handle(int opcode)
    {
        switch (opcode)
        {
            case -1:
                var number = _reader.ReadInt32();
                return $"{number.ToString(Inv)} {_reader.ReadString()}";
            case 0:
                return CreateMzDb(_reader.ReadString(), _reader.ReadString());
            case 1:
                return Spectrum();
            case 2:
                return MetaData();
            case 3:
                var end = _reader.ReadInt32();
                if (end != 4)
                {
                    return $"KO:expected 4 after 3, got {end.ToString(Inv)}";
                }
                if (_file == null)
                {
                    return "KO:no open file";
                }
                _file.WriteLine("closed");
                _file.Dispose();
                _file = null;
                return "OK";
            default:
                return $"KO:unknown opcode {opcode.ToString(Inv)}";
        }
    }

    private string CreateMzDb(string path, string label)
    {
        if (label != "DDA acquisition" && label != "SWATH acquisition")
        {
            return $"KO:unknown acquisition mode {label}";
        }
        _file?.Dispose();
        _file = null;
        try
        {
            _file = File.CreateText(path);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            return $"KO:cannot create {path}: {e.Message}";
        }
        _file.AutoFlush = true;
        _file.WriteLine($"mzdb {label}");
        return "OK";
    }

    private string Spectrum()
    {
        var r = _reader;
        // SpectrumHeader
        var id = r.ReadInt64();
        var initialId = r.ReadInt32();
        var msLevel = r.ReadInt32();
        var time = r.ReadFloat();
        r.ReadDouble(); // tic
        r.ReadDouble(); // base peak m/z
        r.ReadDouble(); // base peak intensity
        var peaksCount = r.ReadInt32();
        double? precursorMz = r.ReadBoolean() ? r.ReadDouble() : null;
        int? charge = r.ReadBoolean() ? r.ReadInt32() : null;
        var cvParams = new List<string>(ReadParams().Cv);
        cvParams.AddRange(ReadParams().Cv);
        if (r.ReadBoolean())
        {
            cvParams.AddRange(ReadParams().Cv);
        }
        // SpectrumData
        var mz = r.ReadArrayDouble();
        var intensities = r.ReadArrayFloat();
        var hwhm = 0;
        if (r.ReadBoolean())
        {
            hwhm = r.ReadArrayFloat().Length;
            r.ReadArrayFloat();
        }
        var noise = 0;
        if (r.ReadBoolean())
        {
            r.ReadArrayFloat();
            noise = r.ReadArrayFloat().Length;
            r.ReadArrayFloat();
        }
        // DataEncoding
        var modeCode = r.ReadInt32();
        var mode = modeCode switch { 0 => "profile", 1 => "centroid", 2 => "fitted", _ => $"mode{modeCode}" };

        if (_file == null)
        {
            return "KO:spectrum before CreateMzDb";
        }
        if (peaksCount != mz.Length || intensities.Length != mz.Length)
        {
            return $"KO:peak count mismatch in spectrum {id}: peaksCount={peaksCount}, mz={mz.Length}, intensities={intensities.Length}";
        }
        var mzRange = mz.Length == 0 ? "-" : $"{Num(mz[0])}-{Num(mz[^1])}";
        _file.WriteLine(string.Join('\t',
            "spectrum", $"id={id}", $"scan={initialId}", $"level={msLevel}", $"time={Num(time)}",
            $"mode={mode}", $"peaks={mz.Length}", $"mz={mzRange}",
            $"precursorMz={(precursorMz.HasValue ? Num(precursorMz.Value) : "-")}",
            $"charge={(charge.HasValue ? charge.Value.ToString(Inv) : "-")}",
            $"hwhm={hwhm}", $"noise={noise}", $"params={string.Join(',', cvParams)}"));
        return "OK";
    }

    private string MetaData()
    {
        var r = _reader;
        var lines = new List<string>();
        void List(string name, Func<string> readItem)
        {
            var count = ReadCount();
            var fields = new List<string> { name, $"count={count}" };
            for (var i = 0; i < count; i++)
            {
                fields.Add(Clean(readItem()));
            }
            lines.Add(string.Join('\t', fields));
        }

        // Interpolation holes are evaluated left to right, which is the wire order of each item.
        List("instrumentConfigurations", () =>
        {
            var name = r.ReadString();
            var components = new List<string>();
            for (int i = 0, n = ReadCount(); i < n; i++)
            {
                components.Add($"{r.ReadString()}#{r.ReadInt32()}{{{ReadParams()}}}");
            }
            return $"{name}{{{ReadParams()};components={string.Join('|', components)}}}";
        });
        List("runs", () => $"{r.ReadString()}@{r.ReadString()}{{{ReadParams()}}}");
        List("samples", () => $"{r.ReadString()}{{{ReadParams()}}}");
        List("softwares", () => $"{r.ReadString()} {r.ReadString()}{{{ReadParams()}}}");
        List("processingMethods", () => $"{r.ReadInt32()} {r.ReadString()}{{{ReadParams()}}}");
        List("sourceFiles", () => $"{r.ReadString()}@{r.ReadString()}{{{ReadParams()}}}");
        // CvOntology: id, full name, [version], uri.
        List("cvList", () => Keep(r.ReadString(), r.ReadString(), ReadOptional(), r.ReadString()));
        // CvTerm: accession, name, [unit accession], cv id.
        List("cvTerms", () => Keep(r.ReadString(), r.ReadString(), ReadOptional(), r.ReadString()));
        // CvUnit: accession, name, cv id.
        List("cvUnits", () => Keep(r.ReadString(), r.ReadString(), r.ReadString()));
        // UserTerm: id, name, type, [unit accession].
        List("userTerms", () => Keep($"{r.ReadInt64()}:{r.ReadString()}", r.ReadString(), ReadOptional()));

        if (_file == null)
        {
            return "KO:metadata before CreateMzDb";
        }
        foreach (var line in lines)
        {
            _file.WriteLine(line);
        }
        return "OK";
    }

    /// <summary>A decoded ParamContainer: its CvParams as ACC[=VALUE][@UNIT], user params as
    /// name[=value], user texts as name.</summary>
    private sealed record Params(List<string> Cv, List<string> User, List<string> Texts)
    {
        public override string ToString() => string.Join(',', Cv.Concat(User).Concat(Texts));
    }

    private Params ReadParams()
    {
        var r = _reader;
        var p = new Params(new List<string>(), new List<string>(), new List<string>());
        if (r.ReadBoolean())
        {
            for (int i = 0, n = ReadCount(); i < n; i++)
            {
                r.ReadString(); // cv ref
                var accession = r.ReadString();
                r.ReadString(); // name
                var value = ReadOptional();
                ReadOptional(); // unit cv ref
                var unitAccession = ReadOptional();
                ReadOptional(); // unit name
                p.Cv.Add(Clean(accession + (value == null ? "" : "=" + value)
                               + (unitAccession == null ? "" : "@" + unitAccession)));
            }
        }
        if (r.ReadBoolean())
        {
            for (int i = 0, n = ReadCount(); i < n; i++)
            {
                var name = r.ReadString();
                var value = ReadOptional();
                r.ReadString(); // type
                ReadOptional(); // unit accession
                p.User.Add(Clean(value == null ? name : name + "=" + value));
            }
        }
        if (r.ReadBoolean())
        {
            for (int i = 0, n = ReadCount(); i < n; i++)
            {
                var name = r.ReadString();
                ReadOptional(); // value
                r.ReadString(); // type
                p.Texts.Add(Clean(name));
            }
        }
        return p;
    }

    private string? ReadOptional() => _reader.ReadBoolean() ? _reader.ReadString() : null;

    private int ReadCount()
    {
        var count = _reader.ReadInt32();
        return count >= 0 ? count : throw new InvalidDataException($"negative count {count}");
    }

    private static string Num(double value) => value.ToString("0.####", Inv);

    /// <summary>Returns the first of the fields read, the others being read only to skip them.</summary>
    private static string Keep(string first, params string?[] skipped) => first;

    /// <summary>Keeps one record per line and one field per tab: tabs and line breaks become spaces.</summary>
    private static string Clean(string text) => text.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
}
