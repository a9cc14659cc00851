using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AudienceNetwork.Utility;
using ELBELIA.AdsManagerSingleton;
using UnityEngine;
using Xunit;

public class AdNetworkTests : EngineTest
{
    static NetworkParams N(string type, params string[] p) { return new NetworkParams { type = type, parameters = p }; }

    readonly List<string> finished = new List<string>();

    AdsManager Manager(params string[] placeTypes)
    {
        var am = AdsManager.Instance;
        am.OnAdFinished += finished.Add;
        foreach (string t in placeTypes) am.placesSettings["p_" + t] = new Dictionary<string, string> { { AdsManager.kPlaceType, t } };
        return am;
    }

    [Fact]
    public void StartAdAtPlacePlaysFromTheFirstNetworkWithTheType()
    {
        var am = Manager("image", "video");
        var handler = new GameObject("handler");
        am.networks.Add(new NetworkAppsFlyer(null));
        am.networks.Add(new NetworkFacebook(handler, new[] { N("image", "A") }));
        am.networks.Add(new NetworkFacebook(handler, new[] { N("image", "B") }));
        Assert.True(am.StartAdAtPlace("p_image"));
        Assert.Contains("InterstitialAd.Show: A", logs);
        Assert.DoesNotContain("InterstitialAd.Show: B", logs);
        Assert.Equal(new[] { "p_image" }, finished);
        Assert.False(am.StartAdAtPlace("p_video"));
        Assert.False(am.StartAdAtPlace("p_unknown"));
    }

    [Fact]
    public void UnityRotatesPlacementsAndFinishesOncePerPlay()
    {
        var am = Manager("video");
        am.networks.Add(new NetworkUnity(new[] { N("video", "game", "a", "b") }));
        for (int i = 0; i < 3; i++) Assert.True(am.StartAdAtPlace("p_video"));
        Assert.Equal(new[] { "a", "b", "a" }, logs.Where(l => l.StartsWith("Advertisement.Show: ")).Select(l => l.Substring(20)));
        Assert.Equal(3, finished.Count);
        am.networks[0] = new NetworkUnity(new[] { N("tracking", "game"), N("video", "game", "c") });
        Assert.True(am.StartAdAtPlace("p_video"));
        am.networks[0] = new NetworkUnity(new[] { N("video", "game") });
        for (int i = 0; i < 2; i++) Assert.True(am.StartAdAtPlace("p_video"));
        Assert.Equal(new[] { "a", "b", "a", "c", "default placement", "default placement" }, logs.Where(l => l.StartsWith("Advertisement.Show: ")).Select(l => l.Substring(20)));
    }

    [Fact]
    public void AdColonyRequestsPlaysAndRequestsAgain()
    {
        var am = Manager("video");
        am.networks.Add(new NetworkAdColony3(new[] { N("video", "app", "z1", "z2") }));
        Assert.False(am.StartAdAtPlace("p_video"));
        Frames(2);
        Assert.True(am.StartAdAtPlace("p_video"));
        Frames(2);
        Assert.Equal(new[] { "p_video" }, finished);
        Assert.True(am.StartAdAtPlace("p_video"));
        Frames(2);
        Assert.Equal(2, finished.Count);
        Assert.Equal(new[] { "AdColony.ShowAd: z1", "AdColony.ShowAd: z2" }, logs.Where(l => l.StartsWith("AdColony.ShowAd")));

        GC.Collect();
        GC.WaitForPendingFinalizers();
        Frames(1);
        Assert.Contains(logs, l => l.StartsWith("AdColony.DestroyAd: ") && l.Length > 20);
        am.networks[0] = new NetworkAdColony3(new[] { N("tracking", "app"), N("video", "app", "z3") });
        Frames(2);
        Assert.True(am.StartAdAtPlace("p_video"));
        Assert.Equal("AdColony.ShowAd: z3", logs.Last(l => l.StartsWith("AdColony.ShowAd")));
        Assert.True(new AdColony.InterstitialAd(new Hashtable { { "expired", "true" } }).Expired);
    }

    [Theory]
    [InlineData(true, "k", "app", "dev")]
    [InlineData(false, "k", "app")]
    public void AppsFlyerStartsWithThreeParameters(bool starts, params string[] p)
    {
        new NetworkAppsFlyer(new[] { N("tracking", p) });
        var expected = new[] { "AppsFlyer.setAppsFlyerKey: k", "AppsFlyer.setIsDebug: True", "AppsFlyer.setAppID: app", "AppsFlyer.init: dev" };
        Assert.Equal(starts ? expected : new string[0], logs.Where(l => l.StartsWith("AppsFlyer.")));
    }

    [Fact]
    public void FacebookImageReloadsAndBannerShows()
    {
        var am = Manager("image", "banner");
        am.networks.Add(new NetworkFacebook(new GameObject("handler"), new[] { N("image", "img"), N("banner", "ban", "bottom") }));
        Assert.Equal(new[] { "AdSettings.AddTestDevice: TEST_DEVICE_ID_1", "AdSettings.AddTestDevice: TEST_DEVICE_ID_2" }, logs.Where(l => l.StartsWith("AdSettings")));
        for (int i = 0; i < 2; i++) Assert.True(am.StartAdAtPlace("p_image"));
        Assert.Equal(new[] { "p_image", "p_image" }, finished);
        Assert.True(am.StartAdAtPlace("p_banner"));
        Assert.Contains("AdView.Show: ban at 100", logs);

        Debug.isDebugBuild = false;
        logs.Clear();
        am.networks[0] = new NetworkFacebook(new GameObject("handler"), new[] { N("image", "") });
        Assert.False(am.StartAdAtPlace("p_image"));
        Assert.DoesNotContain(logs, l => l.StartsWith("AdSettings"));
    }

    [Fact]
    public void AdUtilityBridgeOnAndroidGivesScreenMetrics()
    {
        var bridge = AdUtilityBridge.Instance;
        Assert.IsType<AdUtilityBridgeAndroid>(bridge);
        Assert.Equal((Screen.width, Screen.height), (bridge.deviceWidth(), bridge.deviceHeight()));
        Assert.Equal((Screen.width * 160.0 / Screen.dpi, Screen.height * 160.0 / Screen.dpi), (bridge.width(), bridge.height()));
        Application.platform = RuntimePlatform.IPhonePlayer;
        var other = typeof(AdUtilityBridge).GetMethod("createInstance", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        Application.platform = RuntimePlatform.Android;
        Assert.IsType<AdUtilityBridge>(other);
    }
}
