/*
 * Exercises AdsManager's house ads: each test registers a network whose items are built from short
 * key=value strings and starts ads at named places. It then reads the shown HMImageController, the
 * finished places and the counters kept in PlayerPrefs. Net writes one picture per item into a
 * local source folder and waits until the manager has copied each into basePath. Place types are
 * set in the constructor before any network is added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ELBELIA.AdsManagerSingleton;
using UnityEngine;
using Xunit;

public class HouseAdsTests : EngineTest
{
    static readonly byte[] Png = { 0x89, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 40, 0, 0, 0, 20, 8, 6, 0, 0, 0, 0, 0, 0, 0 };
    const string P = "am.kAdsSettingsPlace";
    readonly AdsManager am;
    readonly string bp, src;
    readonly List<string> finished = new List<string>();

    public HouseAdsTests()
    {
        am = AdsManager.Instance;
        bp = am.basePath;
        src = Directory.CreateDirectory(bp + "srv").FullName + "/";
        am.placesSettings["p_startup"] = am.placesSettings["p_alert"] = D(P + "Type=image");
        am.placesSettings["p"] = D(P + "Type=corner");
        am.OnAdFinished += finished.Add;
    }

    /// <summary>
    /// Parses "key=value;…" into d, overriding earlier entries; a bare key removes it, so
    /// D("hmItemId=b;action", defaults) drops the default action.
    /// </summary>
    static Dictionary<string, string> D(string s, Dictionary<string, string> d = null)
    {
        d = d ?? new Dictionary<string, string>();
        foreach (var x in s.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(kv => kv.Split('=', 2)))
            if (x.Length < 2) d.Remove(x[0]); else d[x[0]] = x[1];
        return d;
    }

    // items: "id;key=value;key-to-drop|..." over defaults pic=id.png, action=close, chance=5
    void Net(string settings, string items, params string[] types)
    {
        var list = items.Split('|').Select(s => {
            var id = s.Split(';')[0];
            File.WriteAllBytes(src + id + ".png", Png);
            // The first segment becomes hmItemId and the rest override the defaults:
            // "a;priority=1" yields hmItemId=a, priority=1, pic=a.png, action=close, chance=5,
            // with base at the source folder.
            return D("hmItemId=" + s, D($"base={new Uri(src).AbsoluteUri};pic={id}.png;action=close;chance=5"));
        }).ToList();
        am.networks.Add(new NetworkRalnolor(D(settings), types.ToDictionary(t => t, t => list), types.Select(t => new NetworkParams { type = t }).ToArray()));
        // An item whose picture was never written at source, such as pic=zz.png, does not hold up
        // this wait.
        EngineHost.Run(5, () => list.All(d => !File.Exists(src + d["pic"]) || File.Exists(bp + d["pic"])));
    }

    static HMImageController Shown() { return (HMImageController)UnityEngine.Object.FindObjectOfType(typeof(HMImageController)); }

    [Fact]
    public void J13_ImageAndCornerThroughStartAdAtPlace()
    {
        Net("", "a;priority=1|b", "image");
        File.Delete(bp + "b.png");
        // priority=1 makes a win over b; b's deleted picture is fetched again, as the next
        // assertions show.
        Assert.True(am.StartAdAtPlace("p_startup"));
        var c = Shown();
        Assert.Equal("a", c.imageData["hmItemId"]);
        Assert.Equal(new Vector2(1920, 1080), c.GetComponent<RectTransform>().sizeDelta);
        Assert.Equal(1, PlayerPrefs.GetInt("am.kAdsSettingsHappyItemShows_a"));
        Assert.Equal(1, PlayerPrefs.GetInt("am.kAdsSettingsHappyItemChance_a"));
        EngineHost.Run(5, () => File.Exists(bp + "b.png"));
        Assert.True(File.Exists(bp + "b.png"));
        c.BtnImagePressed();
        Assert.Equal(new[] { "p_startup" }, finished);
        Assert.Null(Shown());

        var wide = Png.ToArray();
        wide[19] = 80;
        File.WriteAllBytes(bp + "c.png", wide);
        am.placesSettings["p"] = D($"{P}Type=corner;{P}Position=3;{P}Animation=1;{P}Offset=-5,6");
        Net("c_time=1", "c", "corner");
        Assert.True(am.StartAdAtPlace("p"));
        // With c_time=1 the corner ad is still placed after 0.6 s and gone after 1.1 s.
        Frames(6);
        Assert.Equal(new Vector3(915, -524, 0), Shown().GetComponent<RectTransform>().anchoredPosition3D);
        Frames(5);
        Assert.Null(Shown());
    }

    [Theory]
    [InlineData("", "a;places=-p|b;places=q r|c;version=-1.0|d;version=2.0 +1.0;places=-q +p", "", "d d")]
    [InlineData("", "a;max=2|b;priority=-1", "", "a a b")]
    [InlineData("", "a;chance=2|b;chance=1;priority=-1|c;chance=0;priority=9", "", "a a b a a b")]
    [InlineData("", "a;runs=2|b;priority=-1|c;priority=9|d;priority=8", "ImageRuns_c=-1;ImageRuns_d=3", "b a d")]
    [InlineData("", "a|c;priority=9;max=1;chance=1", "ImageRuns_c=-1;ItemShows_c=1;ItemChance_c=1", "a a")]
    [InlineData("reset=1", "a|c;priority=9;max=1;chance=1", "ImageRuns_c=-1;ItemShows_c=1;ItemChance_c=1", "c a")]
    [InlineData("", "a;pic=zz.png;priority=9|b;priority=1|c", "", "b b")]
    [InlineData("", "a|b;action", "", "-")]
    [InlineData("", "a|b;hmItemId", "", "-")]
    public void Rules(string settings, string items, string prefs, string expected)
    {
        foreach (var kv in D(prefs)) PlayerPrefs.SetInt("am.kAdsSettingsHappy" + kv.Key, int.Parse(kv.Value));
        Net(settings, items, "corner");
        // Each token of expected makes one start at place p and closes the ad, '-' meaning none
        // shown; e.g. "a;max=2|b;priority=-1" shows a, a, b.
        Assert.Equal(expected, string.Join(" ", expected.Split(' ').Select(_ => {
            am.StartAdAtPlace("p");
            var c = Shown();
            c?.BtnClosePressed();
            return c?.imageData["hmItemId"] ?? "-";
        })));
    }

    [Fact]
    public void ItemOnScreenSkipped_CancelAdsClosesAll()
    {
        Net("", "a;priority=1|b", "corner");
        Assert.True(am.StartAdAtPlace("p") && am.StartAdAtPlace("p"));
        // Both items are already on screen, so a third start finds no item and returns false.
        Assert.False(am.StartAdAtPlace("p"));
        am.networks[0].CancelAds();
        Assert.Null(Shown());
    }

    [Theory]
    [InlineData("close=close", "delay=2", false, 0, "-", null)]
    [InlineData("close=disable", "", false, -1, "-", null)]
    [InlineData("close=delay", "", false, 4, "-", null)]
    [InlineData("action=delay:5", "delay=2", true, 6, "-", null)]
    [InlineData("action=url:http://h/?g=1;affTkn=T", "cmpTkn=C;delay=2", true, 3, "-", "http://h/?g=1&at=T&ct=C")]
    [InlineData("action=url:http://h/?g=1&at=X;cmpTkn=I", "affTkn=T;cmpTkn=C;disable=1", true, -1, "-", "http://h/?g=1&at=X&ct=I")]
    [InlineData("action=message:hi;disable=0", "disable=1", true, 0, "-", null)]
    [InlineData("action=image:b;delay=1", "", true, 2, "b", null)]
    [InlineData("action=place:p_alert", "", true, 0, "b", null)]
    public void CloseAndClickActions(string item, string settings, bool click, int runs, string shown, string url)
    {
        Application.openedURLs.Clear();
        Net(settings, "a;places=p_startup;" + item + "|b;places=p_alert", "image");
        am.StartAdAtPlace("p_startup");
        if (click) Shown().BtnImagePressed(); else Shown().BtnClosePressed();
        // Rows with a delay give one more than it, e.g. action=delay:5 gives 6, while disable
        // gives -1.
        Assert.Equal(runs, PlayerPrefs.GetInt("am.kAdsSettingsHappyImageRuns_a"));
        Assert.Equal(shown, Shown()?.imageData["hmItemId"] ?? "-");
        // A url action appends at and ct; an at already in the url stays, and the item's cmpTkn
        // wins over the settings one.
        Assert.Equal(url, Application.openedURLs.SingleOrDefault());
        Assert.Equal("p_startup", finished[0]);
        am.networks[0].CancelAds();
        Assert.Null(Shown());
    }
}
