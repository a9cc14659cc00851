/*
 * Keeps a pirate flag in PlayerPrefs. RegisterPirate stores 1 and saves, and IsPirate is true only
 * for 1, so a missing key reads 0 and gives false. Awake hands the instance to Toolbox.
 */
using UnityEngine;

public class ParseManager : MonoBehaviour
{
    const string kPirateKey = "pm.kPirate";

    public bool IsPirate
    {
        get { return PlayerPrefs.GetInt(kPirateKey) == 1; }
    }

    void Awake()
    {
        Toolbox.Instance.parseManager = this;
    }

    public void RegisterPirate()
    {
        PlayerPrefs.SetInt(kPirateKey, 1);
        PlayerPrefs.Save();
        MyDebug.Log("ParseManager: Pirate registered");
    }
}
