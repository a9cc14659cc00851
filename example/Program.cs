// The start: does the engine's part. It builds the scene in code, as a Unity scene would hold it,
// runs frames in real time for the seconds given on the command line (5 by default), then prints
// what the scene holds.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Purchasing;

public static class Program
{
    public static void Main(string[] args)
    {
        // The first argument is parsed with the invariant culture, so "2.5" means two and a half
        // seconds whatever the machine's locale; text that is not a number makes float.Parse throw
        // FormatException.
        float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 5f;

        var camera = new GameObject("Main Camera").AddComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = 5;

        // Missing art: a blank sprite of 2x2 units.
        var tile = new GameObject("Tile");
        // 200 pixels at 100 pixels per unit give the 2 units, and the pivot (0.5, 0.5) puts the
        // sprite's centre on the object's position.
        tile.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(200, 200), new Rect(0, 0, 200, 200), new Vector2(0.5f, 0.5f), 100);
        var background = new GameObject("Background");
        background.AddComponent<TiledSprite>().tilePrefab = tile;

        var spotter = new GameObject("Spotter").AddComponent<Spotter>();
        // The Coin object stays in the scene as the prefab. The listing after the run prints only
        // objects named "Coin(Clone)", which is the name EngineHost.Clone gives a copy made with
        // no parent, so the prefab itself is not printed.
        spotter.objPrefab = new GameObject("Coin");
        spotter.spotPoints = new Transform[3];
        for (int i = 0; i < 3; i++)
        {
            spotter.spotPoints[i] = new GameObject("Spot " + i).transform;
            // For i = 0, 1 and 2 this puts the spots at x = -3, 0 and 3, all at y = 2.
            spotter.spotPoints[i].position = new Vector3(-3 + 3 * i, 2, 0);
        }
        spotter.minTimeToSpot = 0.5f;
        spotter.maxTimeToSpot = 1.5f;

        // The managers, on the Toolbox object, and the store's prices.
        var sp = Toolbox.RegisterComponent<StatePersister>();
        // The iapPostfix values must match the suffixes of the catalog keys below, because
        // StatePersister finds characters for purchases by that postfix.
        sp.chars = new[]
        {
            new StatePersister.CharInfo { name = "Runner", opensFor = StatePersister.OpensFor.Coins },
            new StatePersister.CharInfo { name = "Ninja", opensFor = StatePersister.OpensFor.Money, iapPostfix = "ninja", hasSpecial = true },
            new StatePersister.CharInfo { name = "Pirate", opensFor = StatePersister.OpensFor.CoinsAndMoney, iapPostfix = "pirate" },
        };
        Toolbox.RegisterComponent<ParseManager>();
        var iap = Toolbox.RegisterComponent<InAppManager>();
        // The catalog is keyed by the product ids read from the manager, and it is filled before
        // the run, so the price getters find every entry.
        UnityPurchasing.catalog[iap.kRemoveAdsIAPProductID] = new ProductMetadata("$1.99", 1.99m, "USD");
        UnityPurchasing.catalog[iap.kUnlockAllIAPProductID] = new ProductMetadata("$4.99", 4.99m, "USD");
        UnityPurchasing.catalog[iap.kRemoveAdsUnlockAllIAPProductID] = new ProductMetadata("$5.99", 5.99m, "USD");
        UnityPurchasing.catalog[iap.kCharIAPProductIDPrefix + "ninja"] = new ProductMetadata("$0.99", 0.99m, "USD");
        UnityPurchasing.catalog[iap.kCharIAPProductIDPrefix + "pirate"] = new ProductMetadata("$0.99", 0.99m, "USD");

        Console.WriteLine("Running the scene for " + seconds + " s");
        // Blocks this thread for that much wall-clock time, stepping a frame about every 10 ms.
        // Start, Update, Invoke and the coroutines of everything built above all run inside this
        // call.
        EngineHost.Run(seconds);

        Transform tiles = background.transform;
        // This line expects at least one tile under the background; with no children, GetChild(0)
        // throws.
        Console.WriteLine("Background tiles: " + tiles.childCount + ", centres from " + tiles.GetChild(0).position
            + " to " + tiles.GetChild(tiles.childCount - 1).position);
        // SceneObjects lists only live objects, in the order they were made, so coins destroyed
        // during the run are not printed.
        foreach (GameObject go in EngineHost.SceneObjects)
            if (go.name.StartsWith("Coin(Clone)")) Console.WriteLine("Spawned " + go.name + " at " + go.transform.position);
    
        Console.WriteLine("Prices: remove ads " + iap.GetPriceForRemoveAds() + ", unlock all " + iap.GetPriceForUnlockAll()
            + ", both " + iap.GetPriceForUnlockAllRemoveAds() + ", Ninja " + iap.GetPriceForChar("ninja") + ", Pirate " + iap.GetPriceForChar("pirate"));
    }
}
