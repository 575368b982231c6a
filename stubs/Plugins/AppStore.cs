// Stand-in for the app store's billing plug-in. It answers unpaid; only a test's own call to
// SetPaidForTests makes it answer paid. It knows no prices or descriptions.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class AppStore
{
    static bool _paid;
    static List<string> _owned = new List<string>();

    public static void SetPaidForTests(bool paid) { _paid = paid; }

    public static string PriceForProduct(string productId) { return string.Empty; }
    public static string DescriptionForProduct(string productId) { return string.Empty; }

    /// <summary>Asks to buy a product; the answer comes through the callback (product, paid).</summary>
    public static void Purchase(string productId, Action<string, bool> answer)
    {
        Debug.Log("AppStore: purchase " + productId + (_paid ? " paid" : " unpaid"));
        if (_paid && !_owned.Contains(productId)) _owned.Add(productId);
        answer(productId, _paid);
    }

    /// <summary>The products bought before, as the store answers a restore.</summary>
    public static void RestorePurchases(Action<List<string>> answer)
    {
        answer(new List<string>(_owned));
    }
}
