using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Buys through the app store. A paid answer is credited and saved: a hero product ("...heroN")
/// unlocks hero N, tokensN adds N tokens, gemsN adds N x 1000 gems and comboN adds both. An unpaid
/// answer credits nothing.
/// </summary>
public static class NBPurchaseManager
{
	public static string PriceStringForProduct(string productId)
	{
		return AppStore.PriceForProduct(productId);
	}

	public static string DescriptionForProduct(string productId)
	{
		return AppStore.DescriptionForProduct(productId);
	}

	public static void MakePurchase(string storeId)
	{
		TDGame.Log("MakePurchase: " + storeId);
		AppStore.Purchase(storeId, HandlePurchase);
	}

	static void HandlePurchase(string storeId, bool paid)
	{
		if (!paid)
		{
			TDGame.Log("Purchase not completed: " + storeId);
			return;
		}
		Match m = Regex.Match(storeId, @"(hero|tokens|gems|combo)(\d+)$");
		int n = int.Parse(m.Groups[2].Value);
		switch (m.Groups[1].Value)
		{
			case "hero":
				UnlockHero(n);
				break;
			case "tokens":
				TDGame.crystals += n;
				break;
			case "gems":
				TDGame.gems += n * 1000;
				break;
			default:
				TDGame.crystals += n;
				TDGame.gems += n * 1000;
				break;
		}
		NBSoundManager.PlaySound("crystal_pickup");
		TDGame.instance.SaveGameData();
	}

	static void UnlockHero(int heroId)
	{
		if (!TDGame.unlockedCharList.Contains(heroId))
		{
			TDGame.unlockedChars[heroId] = true;
			TDGame.unlockedCharList.Add(heroId);
		}
	}

	/// <summary>Unlocks the heroes among the purchases the store says were made before.</summary>
	public static void RestorePurchases()
	{
		AppStore.RestorePurchases(delegate (List<string> storeIds)
		{
			foreach (string storeId in storeIds)
			{
				Match m = Regex.Match(storeId, @"hero(\d+)$");
				if (m.Success)
				{
					UnlockHero(int.Parse(m.Groups[1].Value));
				}
			}
			TDGame.Log("Restored purchases: " + storeIds.Count);
			TDGame.instance.SaveGameData();
		});
	}
}
