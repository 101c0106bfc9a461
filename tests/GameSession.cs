using System.Diagnostics;
using System.Text.RegularExpressions;
using Xunit;

// The server stand-in runs in the test process; each game run is the host example in its own process,
// on its own device data folder, driven by the host's commands as a player would.
public sealed class ServerFixture : IDisposable
{
    private readonly Microsoft.AspNetCore.Builder.WebApplication app = GameServer.Server.Start(0);

    public void Dispose()
    {
        app.StopAsync().GetAwaiter().GetResult();
    }
}

[CollectionDefinition("game")]
public class GameCollection : ICollectionFixture<ServerFixture>
{
}

public sealed class GameSession : IDisposable
{
    private readonly Process process;
    private readonly List<string> lines = new List<string>();
    private int cursor;

    public string DataPath { get; }

    public static string NewDevice()
    {
        string path = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    public GameSession(string dataPath = null, string arguments = "")
    {
        DataPath = dataPath ?? NewDevice();
        string host = Path.Combine(AppContext.BaseDirectory, "Host.dll");
        var info = new ProcessStartInfo("dotnet", "\"" + host + "\" " + arguments)
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        info.Environment["HTTP_PROXY"] = "http://127.0.0.1:" + GameServer.Server.Port;
        info.Environment["NO_PROXY"] = "";
        info.Environment["UNITY_DATA_PATH"] = DataPath;
        process = Process.Start(info);
        process.OutputDataReceived += (s, e) =>
        {
            if (e.Data != null)
            {
                lock (lines)
                {
                    lines.Add(e.Data);
                    Monitor.PulseAll(lines);
                }
            }
        };
        process.BeginOutputReadLine();
    }

    public void Send(string command)
    {
        process.StandardInput.WriteLine(command);
        process.StandardInput.Flush();
    }

    // Waits for the next output line that matches, after the lines already read.
    public string WaitFor(string pattern, int seconds = 60)
    {
        var regex = new Regex(pattern);
        DateTime end = DateTime.UtcNow.AddSeconds(seconds);
        lock (lines)
        {
            while (true)
            {
                for (; cursor < lines.Count; cursor++)
                {
                    if (regex.IsMatch(lines[cursor]))
                    {
                        return lines[cursor++];
                    }
                }
                TimeSpan left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero || process.HasExited && cursor >= lines.Count)
                {
                    Assert.Fail("no line like /" + pattern + "/ in:\n" + string.Join("\n", lines.TakeLast(60)));
                }
                Monitor.Wait(lines, left);
            }
        }
    }

    // Whether a line matching came since the lines already read (without waiting).
    public bool Saw(string pattern)
    {
        lock (lines)
        {
            return lines.Skip(cursor).Any(l => Regex.IsMatch(l, pattern));
        }
    }

    public List<string> Screen()
    {
        Send("screen");
        var shown = new List<string> { WaitFor(@"^\[screen\] scene ") };
        string line;
        while (!(line = WaitFor(@"^\[screen\]")).Equals("[screen] end"))
        {
            shown.Add(line);
        }
        return shown;
    }

    // Asks for the screen until a line shows what is awaited.
    public List<string> WaitForScreen(string pattern, int seconds = 60)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(seconds);
        while (true)
        {
            List<string> shown = Screen();
            if (shown.Any(l => Regex.IsMatch(l, pattern)))
            {
                return shown;
            }
            if (DateTime.UtcNow > end)
            {
                Assert.Fail("the screen never showed /" + pattern + "/:\n" + string.Join("\n", shown) + "\n--- output:\n" + string.Join("\n", lines.TakeLast(60)));
            }
            Thread.Sleep(300);
        }
    }

    public string Output
    {
        get
        {
            lock (lines)
            {
                return string.Join("\n", lines);
            }
        }
    }

    public void Dispose()
    {
        try
        {
            if (!process.HasExited)
            {
                Send("quit");
                if (!process.WaitForExit(5000))
                {
                    process.Kill();
                }
            }
        }
        catch (IOException)
        {
        }
        process.Dispose();
    }
}

public static class Device
{
    // A device on which a user is saved in PlayerPrefs, the way registration saves one.
    public static string WithSavedUser(string userCode)
    {
        string path = GameSession.NewDevice();
        UnityEngine.EngineLoop.DataPath = path;
        var user = new Model.UserDataModel();
        user.EncryptAndSetUserCode(userCode);
        user.EncryptAndSetPassWd("pass" + userCode);
        return path;
    }

    // The count of requests like the pattern, once it reached the count awaited or the time ran out.
    public static int Requests(string pattern, int awaited)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(20);
        while (Requests(pattern) < awaited && DateTime.UtcNow < end)
        {
            Thread.Sleep(100);
        }
        return Requests(pattern);
    }

    // Steps the game running in this process until it gets there.
    public static void Until(Func<bool> done, int seconds = 30)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(seconds);
        while (!done())
        {
            Assert.True(DateTime.UtcNow < end, "the game never got there");
            UnityEngine.EngineLoop.Step();
            Thread.Sleep(2);
        }
    }

    public static int Requests(string pattern)
    {
        lock (GameServer.Server.Log)
        {
            return GameServer.Server.Log.Count(l => Regex.IsMatch(l, pattern));
        }
    }
}
