using System.Net;
using System.Net.Sockets;
using MelvaDex.Device;
using MelvaDex.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace MelvaDex.Tests;

/// <summary>
/// One run of the app as a user has it: stubs/Server on a free port with its own copy of the seed, and the
/// app started on stubs/Device with an empty app-data folder, driven with the console's commands.
/// </summary>
public sealed class AppSession : IDisposable
{
    private readonly WebApplication m_server;
    private readonly string m_folder = Directory.CreateTempSubdirectory("melvadex").FullName;
    private readonly string[] m_args;

    public AppSession(params string[] extraArgs)
    {
        var port = FreePort();
        var data = Path.Combine(this.m_folder, "data.json");
        File.Copy(Path.Combine(AppContext.BaseDirectory, "data.json"), data);
        this.m_server = MelvaDex.Server.Program.Build(new[] { "--urls", $"https://127.0.0.1:{port}", "--data", data });
        this.m_server.StartAsync().GetAwaiter().GetResult();
        this.Store = this.m_server.Services.GetRequiredService<Store>();
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", this.m_folder);
        this.m_args = new[] { "--server", $"127.0.0.1:{port}" }.Concat(extraArgs).ToArray();
        this.Screen = this.Phone.Start(this.m_args);
    }

    public Store Store { get; }

    public Phone Phone { get; } = new Phone();

    /// <summary>What the console printed after the last step.</summary>
    public string Screen { get; private set; }

    /// <summary>Runs console commands in turn and returns the last screen.</summary>
    public string Do(params string[] commands)
    {
        foreach (var command in commands)
            this.Screen = this.Phone.Do(command);
        return this.Screen;
    }

    /// <summary>Quits the app and starts it again on the same app-data folder.</summary>
    public string Restart() => this.Do("restart");

    public void Dispose()
    {
        this.Phone.Stop();
        this.m_server.StopAsync().GetAwaiter().GetResult();
        ((IDisposable)this.m_server).Dispose();
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
