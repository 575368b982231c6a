/*
 * Lists nine upgrades as buttons and sells their next levels for gems through a confirm dialog.
 * The static tables run in parallel by index, and NextLevelCost, read from the saved upgrade
 * level, drives each label, the dialog and the buy. A buy deducts the gems, raises the level,
 * saves and refreshes the labels. HandleUpdate also lets back, select and left or right drive the
 * page without touch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The shop: power-up and gem upgrades bought with gems. Each button shows its upgrade's level and
/// what the next level costs.
/// </summary>
public class TDShopPage : TDPage
{
	/// <summary>The upgrades in shop order, their names, and the gem price of each level.</summary>
	public static string[] upgrades = { "powerup_bomb", "powerup_shield", "powerup_attack", "powerup_magnet", "powerup_loot", "powerup_blizzard", "powerup_health", "2gem_1", "3gem_1" };
	static string[] _names = { "Bomb", "Shield", "Attack", "Magnet", "Chest", "Blizzard", "Health", "Blue Gems", "Red Gems" };
	static string[] _icons = { "powerup_bomb", "powerup_shield", "powerup_attack", "powerup_magnet", "powerup_loot", "powerup_blizzard", "powerup_health", "gem_blue", "gem_red" };
	static int[] _powerupPrices = { 250, 500, 1000, 2000, 4000 };
	/// <summary>
	/// The seven power-ups share the five-step ladder and the two gem upgrades have one level each,
	/// so MaxLevel is 5 or 1.
	/// </summary>
	static int[][] _prices = { _powerupPrices, _powerupPrices, _powerupPrices, _powerupPrices, _powerupPrices, _powerupPrices, _powerupPrices, new int[] { 2500 }, new int[] { 5000 } };

	TDButton _backButton;
	TDGemLabel _gemLabel;
	FLabel _title;
	List<TDButton> _items = new List<TDButton>();
	List<FLabel> _itemLabels = new List<FLabel>();
	/// <summary>
	/// Back comes first, then the items in shop order; _btnIdx walks this list, so index 0 is back
	/// and i + 1 is item i.
	/// </summary>
	List<TDButton> _buttons = new List<TDButton>();
	int _btnIdx = 0;
	/// <summary>
	/// Kept between the item press and the dialog's answer, which arrives later through
	/// HandleBuyDialog.
	/// </summary>
	int _buyIdx;

	public TDShopPage(Dictionary<string, object> args) : base(args)
	{
		TDGame.Log("TDShopPage()");
	}

	public static int MaxLevel(int index)
	{
		return _prices[index].Length;
	}

	/// <summary>The gems the next level of an upgrade costs, or -1 at its top level.</summary>
	public static int NextLevelCost(int index)
	{
		int level = TDGame.GetUpgradeLevel(upgrades[index]);
		// A level at or past the top gives -1: bomb at level 2 costs 1000, and at level 5 it gives
		// -1.
		return level < MaxLevel(index) ? _prices[index][level] : -1;
	}

	/// <summary>How many upgrades below their top level the player's gems can buy now.</summary>
	public static int AffordableUnlockableItems()
	{
		int count = 0;
		for (int i = 0; i < upgrades.Length; i++)
		{
			int cost = NextLevelCost(i);
			// With 600 gems and every upgrade at level 0, the seven power-ups count (250 each) and
			// neither gem upgrade does.
			if (cost >= 0 && cost <= TDGame.gems)
			{
				count++;
			}
		}
		return count;
	}

	public override void Start()
	{
		AddFrame();

		_title = new FLabel("TDGameFont", "Upgrades");
		AddChild(_title);

		_gemLabel = new TDGemLabel(TDGame.gems);
		AddChild(_gemLabel);

		_backButton = new TDButton("button_back");
		_buttons.Add(_backButton);
		AddChild(_backButton);
		_backButton.SignalRelease += HandleBackButton;

		for (int i = 0; i < upgrades.Length; i++)
		{
			TDButton item = new TDButton("shop_item");
			FSprite icon = new FSprite(_icons[i]);
			// The icon sits 6 in from the item's left edge, and the left-anchored label starts 4
			// past the icon.
			icon.x = -item.width / 2 + icon.width / 2 + 6;
			item.AddChild(icon);
			FLabel label = new FLabel("TDGameFont", string.Empty);
			label.anchorX = 0;
			label.x = icon.x + icon.width / 2 + 4;
			item.AddChild(label);
			item.SignalRelease += HandleItemButton;
			_items.Add(item);
			_itemLabels.Add(label);
			_buttons.Add(item);
			AddChild(item);
		}

		UpdateItems();
		DoLayout();
	}

	void UpdateItems()
	{
		for (int i = 0; i < upgrades.Length; i++)
		{
			int cost = NextLevelCost(i);
			// For example, Bomb at level 2 reads Bomb 2/5 with 1000 gems below; at the top level
			// the second line is MAX.
			_itemLabels[i].text = _names[i] + " " + TDGame.GetUpgradeLevel(upgrades[i]) + "/" + MaxLevel(i) + "\n" + (cost < 0 ? "MAX" : cost + " gems");
		}
		_gemLabel.SetScore(TDGame.gems);
	}

	void HandleResize(bool fromOrientation)
	{
		DoLayout();
	}

	void DoLayout()
	{
		LayoutFrame();

		_gemLabel.x = -_gemLabel.width / 2;
		_gemLabel.y = Futile.screen.halfHeight - 8;
		_title.y = _gemLabel.y - _gemLabel.height - 12;

		_backButton.x = -Futile.screen.halfWidth + 16 + _backButton.sprite.width / 2;
		_backButton.y = -Futile.screen.halfHeight + 8 + _backButton.sprite.height / 2;

		// Three columns of three, centred under the title.
		for (int i = 0; i < _items.Count; i++)
		{
			TDButton item = _items[i];
			// Index 4 gives column 0, the centre, in row 1; index 0 gives column -1, one item
			// width plus 8 to the left.
			item.x = (i % 3 - 1) * (item.width + 8);
			item.y = _title.y - 12 - item.height / 2 - (i / 3) * (item.height + 6);
		}
	}

	void HandleItemButton(TDButton button)
	{
		_buyIdx = _items.IndexOf(button);
		int cost = NextLevelCost(_buyIdx);
		if (cost < 0)
		{
			TDDialogQueue.addDialog(new TDDialog(_names[_buyIdx] + " is at its top level.", "Continue", false));
			return;
		}
		bool notEnoughGems = cost > TDGame.gems;
		TDDialog dlg = new TDDialog("Upgrade " + _names[_buyIdx] + " to level " + (TDGame.GetUpgradeLevel(upgrades[_buyIdx]) + 1) + " for " + cost + " gems?",
			notEnoughGems ? "Cancel,Get Gems" : "Cancel,Upgrade", false);
		dlg.SignalSelection += HandleBuyDialog;
		TDDialogQueue.addDialog(dlg);
	}

	void HandleBuyDialog(TDDialog dlg)
	{
		if (dlg.buttonIdx != 1) return;
		// The cost is read again when the answer comes; if the gems are still too few, the
		// purchase page opens instead of buying.
		int cost = NextLevelCost(_buyIdx);
		if (cost > TDGame.gems)
		{
			TDGame.instance.ShowPurchasePage(1);
			return;
		}
		TDGame.gems -= cost;
		TDGame.SetUpgradeLevel(upgrades[_buyIdx], TDGame.GetUpgradeLevel(upgrades[_buyIdx]) + 1);
		TDGame.instance.SaveGameData();
		// Gem upgrades change which gems the cache holds.
		TDGamePage.ClearGemCache();
		NBSoundManager.PlaySound("hero_unlock");
		UpdateItems();
	}

	void HandleBackButton(TDButton button)
	{
		TDGame.instance.GoToPage(TDPageType.MainMenu, new Dictionary<string, object>());
	}

	public override void HandleAddedToStage()
	{
		Futile.screen.SignalResize += HandleResize;
		Futile.instance.SignalUpdate += HandleUpdate;
		base.HandleAddedToStage();
	}

	public override void HandleRemovedFromStage()
	{
		// The screen and Futile outlive the page, so each handler added on stage is removed here.
		Futile.screen.SignalResize -= HandleResize;
		Futile.instance.SignalUpdate -= HandleUpdate;
		base.HandleRemovedFromStage();
	}

	void HandleUpdate()
	{
		// Refreshed every frame, so any change to TDGame.gems shows at once.
		_gemLabel.SetScore(TDGame.gems);
		if (TDDialogQueue.currentDialog() != null)
		{
			return;
		}
		if (NBUtils.selectSelected())
		{
			if (_buttons[_btnIdx] == _backButton)
				HandleBackButton(_backButton);
			else
				HandleItemButton(_buttons[_btnIdx]);
		}
		else if (NBUtils.backSelected())
		{
			HandleBackButton(_backButton);
		}
		else if (NBUtils.rightSelected() || NBUtils.leftSelected())
		{
			foreach (TDButton b in _buttons)
			{
				b.sprite.alpha = 0.5f;
			}
			// Left and right step through the buttons with wrap; the chosen one is fully opaque.
			_btnIdx = (_btnIdx + (NBUtils.rightSelected() ? 1 : _buttons.Count - 1)) % _buttons.Count;
			_buttons[_btnIdx].sprite.alpha = 1;
		}
	}
}
