/*
 * Starts the built program and the serializer server as child processes and captures their exit
 * code and output. It also picks free loopback ports and loads the ontology once for tests that
 * share a process. ServerProcess takes its port from Launcher.FreePort and its folder from
 * Launcher.BinDir.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using ThermoAccess.Ontology;

namespace ThermoAccess.Tests;

/// <summary>
/// Starts the built ThermoAccess program as a user does: from its output folder, where it finds
/// log4net.config and Ontology/psi-ms.csv.
/// </summary>
internal static class Launcher
{
    public static readonly string BinDir = AppContext.BaseDirectory;
    /// <summary>
    /// Five levels up from the build output folder, then into stubs/data.
    /// </summary>
    private static readonly string DataDir = Path.GetFullPath(Path.Combine(BinDir, "../../../../../stubs/data"));
    private static readonly object s_ontologyLock = new();
    private static bool s_ontologyLoaded;

    public static string Sample(string name) => Path.Combine(DataDir, name);

    public static string TempDir() => Directory.CreateTempSubdirectory("thermoaccess").FullName;

    public static (int ExitCode, string Output) Run(params string[] args)
    {
        // Runs the program from BinDir and waits with no time limit.
        return Start("ThermoAccess.dll", BinDir, args, p => p.WaitForExit());
    }

    public static (int ExitCode, string Output) Start(string dll, string workDir, string[] args, Action<Process> wait)
    {
        var info = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = workDir, RedirectStandardOutput = true, RedirectStandardError = true
        };
        info.ArgumentList.Add(Path.Combine(BinDir, dll));
        foreach (var arg in args)
        {
            info.ArgumentList.Add(arg);
        }
        var process = Process.Start(info)!;
        // Both pipes are read asynchronously before waiting, so a child that fills one pipe's
        // buffer cannot block while the test waits for it to exit.
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        wait(process);
        // If the wait action returns before the process exits, the exit code is -1. Stdout and
        // stderr are joined one after the other, not interleaved.
        return (process.HasExited ? process.ExitCode : -1, output.Result + error.Result);
    }

    public static int FreePort()
    {
        // Binding port 0 makes the OS choose a port, which is released again for the caller to
        // use.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// The ParamsManager singleton loads the ontology once per process.
    /// </summary>
    public static void LoadOntology()
    {
        // The lock makes the check and the set of the flag one step, so tests running in parallel
        // cannot both load the file.
        lock (s_ontologyLock)
        {
            if (!s_ontologyLoaded)
            {
                ParamsManager.GetParamsManager().LoadOboCsvFile(Path.Combine(BinDir, "Ontology/psi-ms.csv"));
                s_ontologyLoaded = true;
            }
        }
    }
}

/// <summary>
/// The stand-in serializer server, started as a process on a free loopback port.
/// </summary>
internal sealed class ServerProcess : IDisposable
{
    /// <summary>
    /// Property initializers run before the constructor body, so the port is chosen before it is
    /// passed to the server.
    /// </summary>
    public int Port { get; } = Launcher.FreePort();
    private readonly Process _process;

    public ServerProcess(string? workDir = null)
    {
        var info = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = workDir ?? Launcher.BinDir, RedirectStandardOutput = true
        };
        info.ArgumentList.Add(Path.Combine(Launcher.BinDir, "SerializerServer.dll"));
        info.ArgumentList.Add("-p");
        info.ArgumentList.Add(Port.ToString());
        _process = Process.Start(info)!;
        // The constructor returns only after the server prints a line containing "listening", or
        // when its output ends.
        while (_process.StandardOutput.ReadLine() is { } line && !line.Contains("listening"))
        {
        }
        // Draining the rest of stdout keeps the server from blocking on a full pipe during the
        // test.
        _process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
    }

    public void Dispose()
    {
        // Killing the process and then waiting for its exit frees the port before the next test.
        _process.Kill();
        _process.WaitForExit();
    }
}
