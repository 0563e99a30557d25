/*
 * Integration tests that run the built uget program through dotnet as a child process and check
 * its exit code and trimmed standard output. The Panel fixture starts a Python stub server on a
 * free loopback port once for the test class, waits until it accepts connections, and kills it
 * afterwards. Tests pass the stub's url, credentials and id, then a command with options, and
 * compare the printed reply with what was sent; one test answers with its own HttpListener.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

// Starts stubs/panel.py on a free loopback port for the tests, and stops it after them.
public class Panel : IDisposable
{
    public readonly string Url;
    readonly Process process;

    public Panel()
    {
        int port = FreePort();
        Url = "http://127.0.0.1:" + port + "/";
        string script = Path.Combine(AppContext.BaseDirectory, "../../../../stubs/panel.py");
        // The stub receives the port, username, password and id, so commands signed in with admin,
        // secret and 7 succeed.
        process = Process.Start("python3", new[] { script, port.ToString(), "admin", "secret", "7" });
        // Tries up to 100 connections 100 ms apart, about ten seconds; the first successful
        // connection shows the stub is listening.
        for (int i = 0; i < 100; i++)
        {
            try { new TcpClient("127.0.0.1", port).Dispose(); return; }
            catch (SocketException) { Thread.Sleep(100); }
        }
        throw new Exception("stubs/panel.py did not start");
    }

    public static int FreePort()
    {
        // Binding port 0 makes the operating system choose an unused port, which is then released
        // for the caller to use.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose() => process.Kill();
}

public class UgetTests : IClassFixture<Panel>
{
    readonly Panel panel;

    public UgetTests(Panel panel) => this.panel = panel;

    // Runs the built uget as its users do and returns its exit code and what it printed.
    static (int, string) Uget(params string[] args)
    {
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "uget.dll"));
        foreach (string arg in args) info.ArgumentList.Add(arg);
        using var process = Process.Start(info);
        // Output is read to the end before waiting, so a full pipe cannot block the child.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output.Trim());
    }

    (int, string) Command(params string[] commandAndOptions) =>
        Uget(new[] { panel.Url, "admin", "secret", "7" }.Concat(commandAndOptions).ToArray());

    [Fact]
    public void FourArgumentsGiveUsage()
    {
        // Exactly four arguments with no command must give exit code 1 and the syntax text.
        var (code, output) = Uget("http://127.0.0.1:1/", "admin", "secret", "7");
        Assert.Equal(1, code);
        Assert.Contains("Syntax:  uget \"url\" \"username\" \"password\"", output);
    }

    [Fact]
    public void FailedSignInGivesTwo()
    {
        var (code, output) = Uget(panel.Url, "admin", "wrong", "7", "install");
        Assert.Equal(2, code);
        Assert.Contains("Returned response:  ERROR:  wrong username, password or id", output);

        (code, _) = Uget("http://127.0.0.1:" + Panel.FreePort() + "/", "admin", "secret", "7", "install");
        Assert.Equal(2, code);
    }

    [Fact]
    public void InstallSendsAllThreeOptionsWithTypedCasing()
    {
        // The empty second option still appears as "o2=", and the command keeps its typed capital
        // letter.
        Assert.Equal((0, "c=Install o1=game1 o2= o3=27015"), Command("Install", "game1", "", "27015"));
    }

    [Fact]
    public void ReplyOfOnlyTheMarkerPrintsAnEmptyLine()
    {
        string url = "http://127.0.0.1:" + Panel.FreePort() + "/";
        using var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        Task.Run(() =>
        {
            while (true)
            {
                var response = listener.GetContext().Response;
                response.OutputStream.Write("OK:"u8);
                response.Close();
            }
        });
        // A reply holding only the marker yields empty trimmed output and exit code 0.
        Assert.Equal((0, ""), Uget(url, "admin", "secret", "7", "restart"));
    }

    [Fact]
    public void OptionsFollowEachCommandsRules()
    {
        // newuser sends only o1, updatedbuser adds an empty o2 when none is given, and restart
        // drops its empty first and third options.
        Assert.Equal((0, "c=newuser o1=bob"), Command("newuser", "bob"));
        Assert.Equal((0, "c=updatedbuser o1=bob o2="), Command("updatedbuser", "bob"));
        Assert.Equal((0, "c=restart o2=now"), Command("restart", "", "now", ""));
    }

    [Fact]
    public void RefusedCommandGivesThree()
    {
        // An empty command is refused with exit code 3.
        var (code, output) = Command("");
        Assert.Equal(3, code);
        Assert.Contains("ERROR:  no command", output);
    }
}
