/*
 * Each flag is a SecurePlayerPrefs int, 1 for true, and every set saves at once. A key never
 * written reads 0, so it gives false. Character flags are keyed by prefix plus name, so Ninja's
 * open flag is "sp.kCharOpen_Ninja", and two CharInfo entries with the same name share their
 * flags. Purchases find characters by iapPostfix.
 */
using System;
using SecPlayerPrefs;
using UnityEngine;

/// <summary>
/// The player's persisted state: the characters that are open, their specials, the purchase flags
/// and the total score.
/// </summary>
public class StatePersister : MonoBehaviour
{
    public enum OpensFor
    {
        Coins,
        Money,
        CoinsAndMoney
    }

    [Serializable]
    public class CharInfo
    {
        public string name;
        public OpensFor opensFor;
        public string iapPostfix;
        public bool hasSpecial;

        public bool IsOpen
        {
            // As a nested class, CharInfo uses the outer class's private key prefixes and its
            // static flag helpers.
            get { return GetFlag(kCharOpenPrefix + name); }
            set { SetFlag(kCharOpenPrefix + name, value); }
        }

        public bool SpecialEnabled
        {
            get { return GetFlag(kCharSpecialPrefix + name); }
            set { SetFlag(kCharSpecialPrefix + name, value); }
        }
    }

    const string kCharOpenPrefix = "sp.kCharOpen_";
    const string kCharSpecialPrefix = "sp.kCharSpecial_";
    const string kRemoveAllAds = "sp.kRemoveAllAds";
    const string kUnlockAllHeroes = "sp.kUnlockAllHeroes";
    const string kUnlockAllHeroesRemoveAds = "sp.kUnlockAllHeroesRemoveAds";
    const string kTotalScore = "sp.kTotalScore";

    public CharInfo[] chars;

    /// <summary>Multiplies the price of a purchase logged to analytics.</summary>
    public float LogPurchaseFactor = 1f;

    void Awake()
    {
        Toolbox.Instance.statePersister = this;
    }

    public bool RemoveAllAdsBought
    {
        get { return GetFlag(kRemoveAllAds); }
        set { SetFlag(kRemoveAllAds, value); }
    }

    public bool UnlockAllHeroesBought
    {
        get { return GetFlag(kUnlockAllHeroes); }
        set { SetFlag(kUnlockAllHeroes, value); }
    }

    public bool UnlockAllHeroesRemoveAdsBought
    {
        get { return GetFlag(kUnlockAllHeroesRemoveAds); }
        set { SetFlag(kUnlockAllHeroesRemoveAds, value); }
    }

    public int TotalScore
    {
        get { return SecurePlayerPrefs.GetInt(kTotalScore); }
        set
        {
            // Saving on every set keeps the score on disk even if the app stops right after.
            SecurePlayerPrefs.SetInt(kTotalScore, value);
            SecurePlayerPrefs.Save();
        }
    }

    public void OpenAllChars()
    {
        // chars must be set before this runs; a null array throws here.
        foreach (CharInfo c in chars)
        {
            c.IsOpen = true;
        }
    }

    public void OpenCharByIAPPostfix(string iapPostfix)
    {
        // Array.Find returns the first character with that postfix, and a postfix that no
        // character has changes nothing.
        CharInfo c = Array.Find(chars, ch => ch.iapPostfix == iapPostfix);
        if (c != null)
        {
            c.IsOpen = true;
        }
    }

    public void CheckIfNeedToEnableSpecialForChar(string iapPostfix)
    {
        CharInfo c = Array.Find(chars, ch => ch.iapPostfix == iapPostfix);
        // The special is turned on only for a character that is already open, so calling this
        // before the character is opened leaves the special off.
        if (c != null && c.hasSpecial && c.IsOpen)
        {
            c.SpecialEnabled = true;
        }
    }

    static bool GetFlag(string key)
    {
        return SecurePlayerPrefs.GetInt(key) == 1;
    }

    static void SetFlag(string key, bool value)
    {
        SecurePlayerPrefs.SetInt(key, value ? 1 : 0);
        SecurePlayerPrefs.Save();
    }
}
