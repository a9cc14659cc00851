/*
 * Verifies a Google Play purchase locally. The Unity IAP receipt's Payload holds the JSON that
 * Google signed and its signature, and the JSON's UTF-8 bytes are checked against that signature
 * with the app's RSA public key, using SHA1 and PKCS#1 v1.5 padding. Exactly one of onSuccess or
 * onFail is called, before the method returns.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Checks a purchase's receipt before InAppManager delivers it.
/// </summary>
[Serializable]
public class InAppVerifier
{
    public enum VerificationStrenght
    {
        LocalVerify
    }

    /// <summary>The app's Google Play licence key (base64 X.509 public key), set in the inspector.</summary>
    [SerializeField]
    private string _googlePlayPublicKey = "";

    [Serializable]
    public class GooglePlayPayload
    {
        public string json;
        public string signature;
    }

    public void VerifyPurchaseAndroidGoogle(Product product, Action<Product> onSuccess, Action<Product> onFail, Action<Product> onServerError, VerificationStrenght strength)
    {
        bool valid = false;
        // Any failure to parse the receipt, decode the base64 or import the key is caught and
        // logged, and valid stays false, so the purchase goes to onFail.
        try
        {
            InAppManager.ReceiptInfo receipt = JsonUtility.FromJson<InAppManager.ReceiptInfo>(product.receipt);
            GooglePlayPayload payload = JsonUtility.FromJson<GooglePlayPayload>(receipt.Payload);
            using (RSA rsa = RSA.Create())
            {
                // The key must be the base64 DER SubjectPublicKeyInfo, the form that Google Play
                // shows as the licence key.
                rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(_googlePlayPublicKey), out _);
                valid = rsa.VerifyData(Encoding.UTF8.GetBytes(payload.json), Convert.FromBase64String(payload.signature), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
            }
        }
        catch (Exception e)
        {
            MyDebug.Log("InAppVerifier: receipt not verified: " + e.Message);
        }

        if (valid)
        {
            onSuccess(product);
        }
        else
        {
            onFail(product);
        }
    }
}
