using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using ELBELIA.TimeManagerSingleton;
using UnityEngine;
using Xunit;

public class TimeManagerTests : EngineTest, IDisposable
{
    const string Address = "https://time.example/cgi-bin/time1.cgi";
    /// <summary>
    /// Started at most once per run, on a free port, and shared by all tests.
    /// </summary>
    static readonly Lazy<int> serverPort = new Lazy<int>(() => { int p = FreePort(); TimeServer.Start(p); return p; });
    int updates;

    static int FreePort()
    {
        // Port 0 lets the system pick a free port, which is then released; requests to it fail for
        // lack of a listener.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

    TimeManager Start(string url)
    {
        WWW.redirects[Address] = url;
        var tm = TimeManager.Instance;
        tm.OnTimeManagerUpdated += _ => updates++;
        return tm;
    }

    /// <summary>
    /// Because the class lists IDisposable again, this method takes the interface call; it drops
    /// the redirect, then runs the base cleanup.
    /// </summary>
    public new void Dispose()
    {
        WWW.redirects.Remove(Address);
        base.Dispose();
    }

    [Fact]
    public void ServerTimeTimesKeys()
    {
        var tm = Start("http://127.0.0.1:" + serverPort.Value + "/");
        tm.ResetTimeStampForKey("early");
        // Before server time exists, a stamped key reads -1 and the full interval remains.
        Assert.Equal(-1, tm.ElapsedTimeForKey("early"));
        Assert.Equal(300, tm.FireTimeWithTimeInterval(300, "early"));

        tm.UpdateNow();
        EngineHost.Run(3, tm.IsReady);
        Assert.True(tm.IsReady());
        Assert.Contains("TM: Using server time", logs);
        Assert.InRange(tm.ElapsedTimeForKey("early"), 0, 1);

        tm.ResetTimeStampForKey("k");
        tm.ResetTimeStampForKey("pos", 100);
        tm.ResetTimeStampForKey("neg", -100);
        EngineHost.Run(2);
        Assert.InRange(tm.ElapsedTimeForKey("k"), 2, 3);
        Assert.InRange(tm.FireTimeWithTimeInterval(300, "k"), 297, 298);
        Assert.InRange(tm.ElapsedTimeForKey("pos"), 2, 3);
        // A positive offset leaves about 2 s elapsed, while a negative one adds its 100 s.
        Assert.InRange(tm.ElapsedTimeForKey("neg"), 102, 103);
        Assert.InRange(tm.GetDifferenceTime(DateTime.UtcNow.AddHours(1)), 3599, 3601);
        // A never-stamped key counts from zero, so it reads about the current Unix time and fires
        // at 0; RemoveKey restores that.
        Assert.InRange(tm.ElapsedTimeForKey("never"), Now() - 1, Now() + 1);
        Assert.Equal(0, tm.FireTimeWithTimeInterval(300, "never"));
        tm.RemoveKey("k");
        Assert.InRange(tm.ElapsedTimeForKey("k"), Now() - 1, Now() + 1);
        Assert.Equal(1, updates);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void NoServerTimeEndsWaitAtTimeout(bool textFile)
    {
        string url = "http://127.0.0.1:" + FreePort() + "/";
        if (textFile)
        {
            string path = Path.Combine(Application.persistentDataPath, "time.txt");
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(path, "not a number");
            url = new Uri(path).AbsoluteUri;
        }
        var tm = Start(url);
        tm.UpdateNow();
        EngineHost.Run(3, tm.IsReady);
        Assert.True(tm.IsReady());
        // Without server time, readiness comes from a timeout after at least 1.5 s; the file case
        // logs more than one parse error.
        Assert.True(Time.time >= 1.5f);
        if (textFile) Assert.True(logs.Count(l => l.StartsWith("TM: Error parsing server time")) > 1);
        Assert.DoesNotContain("TM: Using server time", logs);
        tm.ResetTimeStampForKey("k");
        Assert.InRange(tm.ElapsedTimeForKey("k"), 0, 1);
        Assert.InRange(tm.FireTimeWithTimeInterval(300, "k"), 299, 300);
        Assert.InRange(tm.GetDifferenceTime(DateTime.UtcNow.AddHours(1)), 3599, 3601);
        Assert.Equal(1, updates);
    }
}
