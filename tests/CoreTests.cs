/*
 * Checks Toolbox registration, the number, vector, MD5 and signature helpers on strings, Spotter's
 * timed spawning, and TiledSprite's filling of the camera view. Each test starts in a fresh scene,
 * and frame-driven parts are advanced with Frames.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class CoreTests : EngineTest
{
    [Fact]
    public void Toolbox_RegistersOnce_ManagersJoinIt()
    {
        var pm = Toolbox.RegisterComponent<ParseManager>();
        Assert.Same(pm, Toolbox.RegisterComponent<ParseManager>());
        Assert.Same(pm, Toolbox.Instance.parseManager);
        // Registered components live on the Toolbox's own GameObject, while a StatePersister added
        // elsewhere still lands in the Toolbox field.
        Assert.Same(Toolbox.Instance.gameObject, pm.gameObject);
        var sp = new GameObject("Game").AddComponent<StatePersister>();
        Assert.Same(sp, Toolbox.Instance.statePersister);
        var old = Toolbox.Instance;
        Object.Destroy(old.gameObject);
        // Unity's overloaded == makes a destroyed object equal null though the reference is kept;
        // Toolbox.Instance then yields a new toolbox, and registering again a new ParseManager.
        Assert.True(old == null);
        Assert.NotSame(old, Toolbox.Instance);
        Assert.NotSame(pm, Toolbox.RegisterComponent<ParseManager>());
    }

    [Theory]
    [InlineData("-12", -12, -12f)]
    [InlineData("a1-2b3", 123, 123f)]
    [InlineData("-0,25", -25, -0.25f)]
    [InlineData("1.2.5", 125, 1.25f)]
    [InlineData("x", 0, 0f)]
    public void StringExt_ParsesNumbers(string text, int whole, float number)
    {
        // The rows show non-digits dropped, a minus kept only at the start, and the first '.' or
        // ',' taken as the decimal point for floats: "1.2.5" gives 125 and 1.25; no digits gives
        // 0.
        Assert.Equal(whole, text.ToInt());
        Assert.Equal(whole, text.ToLong());
        Assert.Equal(number, text.ToFloat(), 5);
    }

    [Fact]
    public void StringExt_Vector2Md5AndSignature()
    {
        Vector2 v = "1.5,-2".ToVector2();
        Assert.Equal((1.5f, -2f), (v.x, v.y));
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", "abc".Md5Sum());
        string body = " a=1\n# note\r\nb=2\n";
        // The expected signature is the MD5 of the body's lines without the '#' line, joined with
        // no line breaks (the leading space of " a=1" survives) and wrapped in the same marker
        // text on both sides.
        string sig = "ralnolor.com a=1b=2ralnolor.com".Md5Sum();
        string text = body + "timestamp " + sig;
        // The trailing "timestamp" line must match the body; an altered body, a missing line or
        // empty text give null.
        Assert.Equal(sig, text.VerifySignature());
        Assert.Null(text.Replace("b=2", "b=3").VerifySignature());
        Assert.Null(body.VerifySignature());
        Assert.Null("".VerifySignature());
    }

    [Fact]
    public void Spotter_SpawnsAtSpotsEveryInterval()
    {
        var spotter = new GameObject("Spotter").AddComponent<Spotter>();
        spotter.objPrefab = new GameObject("Coin");
        spotter.spotPoints = new[] { new GameObject("A").transform, new GameObject("B").transform };
        spotter.spotPoints[1].position = new Vector3(3, 2, 0);
        spotter.minTimeToSpot = spotter.maxTimeToSpot = 1;
        var coins = () => EngineHost.SceneObjects.Where(go => go.name == "Coin(Clone)").ToList();
        // With the interval fixed at 1 s, 21 frames of 0.25 s (5.25 s) leave some coins, and 8
        // more frames (2 s) must add exactly two.
        Frames(21, 0.25f);
        int first = coins().Count;
        Frames(8, 0.25f);
        Assert.True(first > 0);
        Assert.Equal(first + 2, coins().Count);
        Assert.All(coins(), go => Assert.Contains(go.transform.position, spotter.spotPoints.Select(p => p.position)));
    }

    [Theory]
    [InlineData(0, 1)]
    [InlineData(1, 0)]
    [InlineData(1, 2)]
    public void Spotter_SpotNowWithoutSpotsOrPrefab(int spots, int prefab)
    {
        var spotter = new GameObject("Spotter").AddComponent<Spotter>();
        if (spots > 0) spotter.spotPoints = new[] { new GameObject("A").transform };
        if (prefab > 0) spotter.objPrefab = new GameObject("Coin");
        // prefab 2 sets a prefab and then destroys it, so every row lacks spots or a live prefab
        // and SpotNow adds no object.
        if (prefab > 1) Object.Destroy(spotter.objPrefab);
        int count = EngineHost.SceneObjects.Count;
        spotter.SpotNow();
        Assert.Equal(count, EngineHost.SceneObjects.Count);
    }

    [Fact]
    public void TiledSprite_FillsView()
    {
        new GameObject("Main Camera").AddComponent<Camera>().aspect = 1.5f;
        var tile = new GameObject("Tile");
        var sprite = tile.AddComponent<SpriteRenderer>().sprite =
            Sprite.Create(new Texture2D(200, 200), new Rect(0, 0, 200, 200), new Vector2(0.5f, 0.5f), 100);
        var bg = new GameObject("Background");
        bg.transform.position = new Vector3(3, 1, 0);
        bg.AddComponent<TiledSprite>().tilePrefab = tile;
        Assert.Equal(0, bg.transform.childCount);
        Frames(1);
        // The tile is 2 units wide (200 pixels at 100 per unit); one frame builds 8 columns by 6
        // rows, with centres on odd coordinates up to (7, 5).
        Assert.Equal(8 * 6, bg.transform.childCount);
        var tiles = Enumerable.Range(0, 48).Select(bg.transform.GetChild).ToList();
        Assert.All(tiles, t => Assert.Same(sprite, t.GetComponent<SpriteRenderer>().sprite));
        Assert.Equal((7f, 5f), (tiles.Max(t => t.position.x), tiles.Max(t => t.position.y)));
        Assert.All(tiles, t => Assert.True((t.position.x + 1) % 2 == 0 && (t.position.y + 1) % 2 == 0));
    }

    [Fact]
    public void TiledSprite_NoSpriteRenderer()
    {
        new GameObject("Main Camera").AddComponent<Camera>();
        var bg = new GameObject("Background");
        bg.AddComponent<TiledSprite>().tilePrefab = new GameObject("Tile");
        Frames(1);
        Assert.Contains("There is no renderer available to fill background.", logs);
        Assert.Equal(0, bg.transform.childCount);
    }
}
