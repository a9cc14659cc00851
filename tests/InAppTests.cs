/*
 * Checks InAppManager's store setup, buying, restoring and delivery against a catalog filled in
 * the constructor, with three characters on the StatePersister. The manager's events append H, U,
 * F and B to ev, so each test compares the event order as a string. State() writes the three
 * bought flags as 0/1 digits, then the open characters, starred when their special is enabled.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class InAppTests : EngineTest
{
    const string P = "com.ralnolor.ff.iap.";
    readonly StatePersister sp;
    readonly InAppManager iap;
    string ev = "";

    public InAppTests()
    {
        sp = Toolbox.RegisterComponent<StatePersister>();
        sp.chars = new[]
        {
            new StatePersister.CharInfo { name = "Runner", opensFor = StatePersister.OpensFor.Coins, iapPostfix = "runner" },
            new StatePersister.CharInfo { name = "Ninja", opensFor = StatePersister.OpensFor.Money, iapPostfix = "ninja", hasSpecial = true },
            new StatePersister.CharInfo { name = "Pirate", opensFor = StatePersister.OpensFor.CoinsAndMoney, iapPostfix = "pirate" },
        };
        Toolbox.RegisterComponent<ParseManager>();
        iap = Toolbox.RegisterComponent<InAppManager>();
        UnityPurchasing.catalog.Clear();
        foreach (var (id, price, s, cur) in new[] { ("ra", 1.99m, "$1.99", "USD"), ("uh", 4.99m, "$4.99", "USD"), ("ru", 5.99m, "$5.99", "USD"),
            ("ninja", 0.99m, "$0.99", "USD"), ("pirate", 2.49m, "2,49 €", "EUR"), ("runner", 0.5m, "$0.50", "USD") })
            UnityPurchasing.catalog[P + id] = new ProductMetadata(s, price, cur);
        iap.OnNeedToHideScreen += () => ev += "H";
        iap.OnNeedToUnHideScreen += () => ev += "U";
        iap.OnPurchaseFailedAction += () => ev += "F";
        iap.OnBought += () => ev += "B";
    }

    string State() => string.Concat(new[] { sp.RemoveAllAdsBought, sp.UnlockAllHeroesBought, sp.UnlockAllHeroesRemoveAdsBought }.Select(f => f ? 1 : 0))
        + ":" + string.Join(" ", sp.chars.Where(c => c.IsOpen).Select(c => c.name + (c.SpecialEnabled ? "*" : "")));

    [Fact]
    public void StartBuildsStoreWithPrices()
    {
        string Prices() => string.Join("|", iap.GetPriceForRemoveAds(), iap.GetPriceForUnlockAll(), iap.GetPriceForUnlockAllRemoveAds(), iap.GetPriceForChar("ninja"), iap.GetPriceForChar("pirate"));
        Assert.False(iap.InfoRecieved);
        Assert.Equal("$|$|$|$|$", Prices());
        Frames(1);
        Assert.True(iap.InfoRecieved);
        // After the first frame USD prices read "USD 1.99", while the EUR product keeps its own
        // string "2,49 €".
        Assert.Equal("USD 1.99|USD 4.99|USD 5.99|USD 0.99|2,49 €", Prices());
        var store = (IStoreController)typeof(InAppManager).GetField("_controller", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(iap);
        // Runner, which opens for coins only, has catalog data but no store product; the private
        // _controller is read by reflection to see this.
        Assert.Null(store.products.WithID(P + "runner"));
    }

    [Fact]
    public void BuyIsDeclinedAndRestoreUnhides()
    {
        var buys = new Action[] { iap.BuyRemoveAds, iap.BuyUnlockAll, iap.BuyRemoveUnlock, () => iap.BuyCharByName("ninja") };
        foreach (var buy in buys) buy();
        iap.RestorePurchases();
        // Calls made before the store exists leave no event, even after two frames.
        Frames(2);
        Assert.Equal("", ev);
        foreach (var buy in buys) { buy(); Frames(2); }
        // Once initialized, each declined buy hides the screen, unhides it and reports failure.
        Assert.Equal("HUFHUFHUFHUF", ev);
        foreach (var id in new[] { "ra", "uh", "ru", "ninja" }) Assert.Contains($"Store: purchase of {P}{id} declined", logs);
        Assert.Equal("000:", State());
        ev = "";
        iap.RestorePurchases();
        Assert.Equal("HU", ev);
    }

    [Fact]
    public void PaidPurchaseFailingLocalVerifyMarksPirate()
    {
        Frames(1);
        string receipt = JsonSerializer.Serialize(new { Store = "GooglePlay", TransactionID = "t1",
            Payload = JsonSerializer.Serialize(new { json = "{\"orderId\":\"o1\"}", signature = "AAAA" }) });
        var product = new Product(new ProductDefinition(P + "ra", ProductType.NonConsumable), UnityPurchasing.catalog[P + "ra"], receipt);
        Assert.Equal(PurchaseProcessingResult.Pending, iap.ProcessPurchase(new PurchaseEventArgs(product)));
        Assert.Contains($"Store: confirmed {P}ra", logs);
        Assert.True(Toolbox.Instance.parseManager.IsPirate);
        Assert.Equal("U", ev);
        Assert.Equal("000:", State());
    }

    [Theory]
    [InlineData("ra", "100:", "FB.LogPurchase: 3.98 USD totalscore=42", "AppsFlyer.trackRichEvent: af_purchase af_currency=USD, af_revenue=3.98, af_quantity=1")]
    [InlineData("uh", "010:Runner Ninja Pirate", null, null)]
    [InlineData("ru", "101:Runner Ninja Pirate", null, null)]
    [InlineData("ninja", "000:Ninja*", null, null)]
    [InlineData("pirate", "000:Pirate", "FB.LogPurchase: 4.98 EUR totalscore=42", "AppsFlyer.trackRichEvent: af_purchase af_currency=EUR, af_revenue=4.98, af_quantity=1")]
    public void VerifiedPurchaseIsDeliveredAndLogged(string id, string state, string fb, string af)
    {
        Frames(1);
        // Rows without expected analytics lines run as a debug build, and the last assertion needs
        // exactly the listed lines.
        Debug.isDebugBuild = fb == null;
        // Logged revenue is price times LogPurchaseFactor: 1.99 × 2 = 3.98 USD and 2.49 × 2 = 4.98
        // EUR.
        sp.LogPurchaseFactor = 2;
        sp.TotalScore = 42;
        iap.OnVerifySuccess(new Product(new ProductDefinition(P + id, ProductType.NonConsumable), UnityPurchasing.catalog[P + id]));
        // ru sets the first and third flags and opens everyone; ninja opens only Ninja, with its
        // special enabled.
        Assert.Equal(state, State());
        Assert.Equal("BU", ev);
        Assert.Equal(new[] { fb, af }.Where(l => l != null), logs.Where(l => l.StartsWith("FB.") || l.StartsWith("AppsFlyer.")));
    }
}
