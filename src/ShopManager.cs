/*
 * Runs the shop screen: a Buy or Sell method rebuilds the item rows from pData.allGear, sorted by
 * cost, and sets which comparison tables show. Hovering a row calls FillGear, which writes the
 * item's stats and the stat change each equipped slot would see into the label arrays. Selecting a
 * row records its index in buyingItem and opens the confirmation window; BuyItem or CancelBuy then
 * ends in CloseConfirm, which re-enables the rows and resets buyingItem to -1. The buying and
 * checkingBearer flags are shared by all these steps: one picks price and filter, the other picks
 * whose loadout the stats compare against.
 */
using System;
using UnityEngine;

public class ShopManager : MonoBehaviour
{
	public UISprite bearerSprite, ergoSprite;
	public Animator wanderer;
	public UIButtonKeys defaultButton;
	public MenuBack escBlocker;
	public InteractArea talk, shopTalk;
	public DropPickup velezProfile;
	public UILabel currentSouls;
	public UIDraggablePanel itemsDragPanel;
	public UIButtonKeys baseItem;
	public MenuBack itemsBack;
	public UIButtonKeys titleButton;
	public UILabel buySellLabel, itemBuySellLabel;
	public UILabel[] shopGear, equipedGear1, equipedGear2, equipedGear3;
	public UIScrollBar shopScroll;
	public ActiveAnimation hoverBlocker;
	public GameObject confirmation;
	public UILabel[] confirmationText;
	public UISprite[] confirmationSprite;
	public MenuBack confirmBack;
	public AudioClip confirmWndSound, buySound, noMoneySound;

	/// <summary>
	/// Placeholder row for an empty list, recognised later by reference (g == gearNone) rather than
	/// by its id of -1.
	/// </summary>
	Gear gearNone;
	UIButtonKeys[] itemList = new UIButtonKeys[0];
	Gear[] gearList = new Gear[0];
	PersistentData pData;
	TextManager txtMgr;
	LevelEnemies lvlEnemies;
	bool buying = true;
	/// <summary>
	/// Vertical spacing of rows in panel-local units; row i sits at y = -70 * i.
	/// </summary>
	float localItemHeight = 70;
	bool checkingBearer = true;
	/// <summary>
	/// buyingItem is the row whose confirmation is open, or -1 when none is. currentTier caps which
	/// gear tiers can be listed or bought.
	/// </summary>
	int buyingItem = -1, currentTier;
	GameObject hoveredGob;

	void Awake()
	{
		pData = PersistentData.FindPersistenData();
		txtMgr = TextManager.FindTextManager();
		lvlEnemies = LevelEnemies.GetLevelEnemies();
		gearNone = new Gear();
		gearNone.id = -1;
		gearNone.name = Translate("None");
	}

	void OnEnable()
	{
		// With cheats on, every tier up to 4 is allowed; otherwise the tier is the owned amount of
		// gear 98.
		currentTier = (pData.cheatsActive) ? 4 : pData.getGear(98).amount;
		UpdateGold();
		checkingBearer = pData.usingBearer;
		bearerSprite.gameObject.SetActive(checkingBearer);
		ergoSprite.gameObject.SetActive(!checkingBearer);
		wanderer.SetBool("visible", true);
		// The shop's own interact prompt is hidden while the screen is open and allowed again in
		// OnDisable.
		if (shopTalk != null && shopTalk.gameObject.activeSelf)
		{
			shopTalk.HideInteractText();
		}
		lvlEnemies.ShowCursor(true);
	}

	void OnDisable()
	{
		if (shopTalk != null && shopTalk.gameObject.activeSelf)
		{
			shopTalk.AllowInteractText();
		}
		lvlEnemies.ShowCursor(false);
		if (velezProfile != null)
		{
			velezProfile.ForceEnter();
		}
	}

	public void HideWanderer()
	{
		wanderer.SetBool("visible", false);
	}

	public void StartTalk()
	{
		defaultButton.transform.parent.gameObject.SetActive(false);
		talk.ActivateCutscene();
	}

	public void RestoreShop()
	{
		defaultButton.transform.parent.gameObject.SetActive(true);
		lvlEnemies.ShowCursor(true);
	}
	
	/// <summary>
	/// The coin count is shown as a plain number with no formatting.
	/// </summary>
	public void UpdateGold()
	{
		currentSouls.text = string.Empty + pData.coins;
	}

	/// <summary>
	/// Each Buy method and Sell set the mode flag, write the Buy or Sell caption to three labels,
	/// rebuild the list, and pick a comparison table layout: 0 for none, 1 for weapon slots, 2 for
	/// artifact slots.
	/// </summary>
	public void BuyWeapons()
	{
		buying = true;
		UILabel titleLabel = titleButton.transform.Find("Title").GetComponent<UILabel>();
		string txt = TextManager.Translate("Buy");
		itemBuySellLabel.text = txt;
		buySellLabel.text = txt;
		titleLabel.text = txt;
		FillWith(GearType.Weapon, false);
		ComparativeTables(1);
		ShowFaces();
	}

	public void BuyArtifacts()
	{
		buying = true;
		UILabel titleLabel = titleButton.transform.Find("Title").GetComponent<UILabel>();
		string txt = TextManager.Translate("Buy");
		itemBuySellLabel.text = txt;
		buySellLabel.text = txt;
		titleLabel.text = txt;
		FillWith(GearType.Artifact, false);
		ComparativeTables(2);
		ShowFaces();
	}

	public void BuyItems()
	{
		buying = true;
		UILabel titleLabel = titleButton.transform.Find("Title").GetComponent<UILabel>();
		string txt = TextManager.Translate("Buy");
		itemBuySellLabel.text = txt;
		buySellLabel.text = txt;
		titleLabel.text = txt;
		FillWith(GearType.Consumable, false);
		ComparativeTables(0);
		ShowFaces();

	}

	public void BuySpecial()
	{
		buying = true;
		UILabel titleLabel = titleButton.transform.Find("Title").GetComponent<UILabel>();
		string txt = TextManager.Translate("Buy");
		itemBuySellLabel.text = txt;
		buySellLabel.text = txt;
		titleLabel.text = txt;
		FillWith(GearType.Other, false);
		ComparativeTables(0);
		ShowFaces();

	}

	/// <summary>
	/// GearType.Other is passed only because FillWith needs a type; with useOwned set, the type is
	/// ignored and every sellable owned item is listed.
	/// </summary>
	public void Sell()
	{
		buying = false;
		UILabel titleLabel = titleButton.transform.Find("Title").GetComponent<UILabel>();
		string txt = TextManager.Translate("Sell");
		itemBuySellLabel.text = txt;
		buySellLabel.text = txt;
		titleLabel.text = txt;
		FillWith(GearType.Other, true);
		ComparativeTables(0);
		ShowFaces();
	}

	void StopShop()
	{
		foreach(UIButtonKeys itm in itemList)
		{
			itm.GetComponent<Collider>().enabled = false;
		}
	}

	/// <summary>
	/// The character face is hidden while selling, because sold items are not compared against a
	/// loadout.
	/// </summary>
	void ShowFaces()
	{
		bearerSprite.gameObject.SetActive(checkingBearer && buying);
		ergoSprite.gameObject.SetActive(!checkingBearer && buying);
	}

	/// <summary>
	/// Outside the DLC, any state above 0 shows both tables. In the DLC, state 1 shows only the
	/// second table (one weapon slot) and state 2 shows all three (three artifact slots), which
	/// matches the labels FillGear writes.
	/// </summary>
	void ComparativeTables(int state)
	{
		if (pData.IsDlc)
		{
			equipedGear1[0].transform.parent.gameObject.SetActive(state >= 2);
			equipedGear2[0].transform.parent.gameObject.SetActive(state >= 1);
			equipedGear3[0].transform.parent.gameObject.SetActive(state >= 2);
		}
		else
		{
			equipedGear1[0].transform.parent.gameObject.SetActive(state > 0);
			equipedGear2[0].transform.parent.gameObject.SetActive(state > 0);
		}
	}

	void StopPanel()
	{
		itemsDragPanel.GetComponent<SpringPanel>().StopPanel();
		itemsDragPanel.panel.clipRange = new Vector4(0, -291.83f, 2000, 708.2f);
		itemsDragPanel.transform.localPosition = new Vector3(1113.781f, 285.1941f, 0);
	}

	/// <summary>
	/// Rows are fully rebuilt on every call. The old rows are destroyed and both arrays are reset,
	/// so itemList and gearList stay index-aligned: row i always shows gearList[i].
	/// </summary>
	void FillWith(GearType type, bool useOwned)
	{
		UICamera.keyboardHover = true;
		itemsDragPanel.panel.clipRange = new Vector4(0, -291.83f, 2000, 708.2f);
		itemsDragPanel.transform.localPosition = new Vector3(1113.781f, 285.1941f, 0);

		for (int i = itemList.Length - 1; i >= 0; i--)
		{
			if (itemList[i] != null)
				Destroy(itemList[i].gameObject);
		}
		itemList = new UIButtonKeys[0];
		gearList = new Gear[0];
		// In buy mode a gear is listed if its type matches and MeetsRequisites passes; Other items
		// also appear in the Consumable list. In sell mode it is listed if it can be sold and at
		// least one unequipped copy is owned.
		foreach (Gear g in pData.allGear)
		{
			if (
				(!useOwned && ((g.gearType == type || g.gearType == GearType.Other && type == GearType.Consumable) && MeetsRequisites(g)))
				|| (useOwned && HasItemsToSell(g) && g.canBeSold)
			 )
			{
				Array.Resize(ref gearList, gearList.Length + 1);
				gearList[gearList.Length - 1] = g;
			}
		}
		// Insertion sort by ascending cost. The comparison is strict, so items with equal costs
		// keep their allGear order; for example, costs 50, 20, 50 become 20, 50, 50.
		for (int i = 1; i < gearList.Length; i++)
		{
			Gear key = new Gear(gearList[i]);
			for (int j = i - 1; j >= 0; j--)
			{
				if (key.coste < gearList[j].coste)
				{
					gearList[j + 1] = gearList[j];
					gearList[j] = key;
				}
				else break;
			}
		}
		if (gearList.Length > 0)
		{
			foreach (Gear gear in gearList)
			{
				AddItemToList(gear);
			}
			ResizeItemList();
		}
		else
		{
			// An empty list still gets one visible row, the stripped gearNone row. All stat labels
			// are cleared, and the FillGear(0) below then does nothing because gearList is empty.
			AddItemToList(gearNone);
			foreach (UILabel lbl in shopGear)
			{
				lbl.text = string.Empty;
			}
			foreach (UILabel lbl in equipedGear1)
			{
				lbl.text = string.Empty;
			}
			foreach (UILabel lbl in equipedGear2)
			{
				lbl.text = string.Empty;
			}
			foreach (UILabel lbl in equipedGear3)
			{
				lbl.text = string.Empty;
			}

		}
		FillGear(0);
	}

	/// <summary>
	/// Counts how many copies of g are equipped across both characters' loadouts and reports true
	/// only if more are owned than equipped. For example, amount 2 with one copy equipped leaves
	/// one to sell.
	/// </summary>
	bool HasItemsToSell(Gear g)
	{
		int tmp = 0;
		foreach (int i in pData.GetGear(true))
		{
			if (i == g.id)
			{
				tmp++;
			}
		}
		foreach (int i in pData.GetGear(false))
		{
			if (i == g.id)
			{
				tmp++;
			}
		}
		return g.amount > tmp;
	}

	/// <summary>
	/// Re-lays out the rows after the list changes. Only the first row starts selected, up/down
	/// navigation wraps from end to start, and every row is moved back onto the 70-unit grid.
	/// </summary>
	void ResizeItemList()
	{
		int firstIndex = -1;
		bool indexSelected = false;
		for (int i = 0; i < itemList.Length; i++)
		{
			itemList[i].startsSelected = !indexSelected;
			if (!indexSelected)
			{
				firstIndex = i;
				indexSelected = true;
			}
			// Row 0 goes up to the last row and the last row goes down to row 0, so keyboard
			// navigation cycles.
			itemList[i].selectOnUp = (i > 0) ? itemList[i - 1] : itemList[itemList.Length - 1];
			itemList[i].selectOnDown = (i < itemList.Length - 1) ? itemList[i + 1] : itemList[0];
			itemList[i].transform.localPosition = new Vector3(0, -localItemHeight * i, 0);
		}
		// The drag panel's height is the world-space distance from the base row to the point n
		// rows below it, so scrolling covers the whole list at the current scale.
		itemsDragPanel.manualHeight = Mathf.Abs(baseItem.transform.position.y - baseItem.transform.TransformPoint(new Vector3(0, -localItemHeight * itemList.Length, 0)).y);
		itemsDragPanel.GetComponent<UIGrid>().repositionNow = true;
		// firstIndex is 0 whenever any row exists, so the first row's stats are shown. An emptied
		// list clears all labels instead.
		if (firstIndex > -1)
			FillGear(firstIndex);
		else
		{
			foreach (UILabel lbl in shopGear)
			{
				lbl.text = string.Empty;
			}
			foreach (UILabel lbl in equipedGear1)
			{
				lbl.text = string.Empty;
			}
			foreach (UILabel lbl in equipedGear2)
			{
				lbl.text = string.Empty;
			}
			foreach (UILabel lbl in equipedGear3)
			{
				lbl.text = string.Empty;
			}
		}
	}

	/// <summary>
	/// Clones the hidden template row under the same parent, places it at the next grid slot and
	/// fills in its name and price. In sell mode the price shown is a quarter of the cost, using
	/// integer division.
	/// </summary>
	void AddItemToList(Gear g)
	{
		int newLength = itemList.Length;
		Array.Resize(ref itemList, newLength + 1);
		itemList[newLength] = ((GameObject)Instantiate(baseItem.gameObject)).GetComponent<UIButtonKeys>();
		itemList[newLength].transform.parent = baseItem.transform.parent;
		itemList[newLength].transform.localPosition = new Vector3(0, -localItemHeight * newLength, 0);
		itemList[newLength].transform.localScale = new Vector3(1, 1, 1);

		itemList[newLength].transform.Find("Name").GetComponent<UILabel>().text = (g == gearNone) ? Translate("None") : Translate(g.name);
		itemList[newLength].transform.Find("Cost").GetComponent<UILabel>().text = string.Empty + g.coste / (buying ? 1 : 4);
		// The placeholder row loses its click target, price, sprite and all select and hover
		// notifiers, so choosing it never opens a confirmation.
		if (g == gearNone)
		{
			itemList[newLength].selectOnClick = null;
			itemList[newLength].transform.Find("Cost").gameObject.SetActive(false);
			itemList[newLength].transform.Find("Buy").GetComponent<UILabel>().text = string.Empty;
			itemList[newLength].transform.Find("Sprite").GetComponent<UISprite>().enabled = false;
			UIOnSelectNotify[] onSelect = itemList[newLength].GetComponents<UIOnSelectNotify>();
			foreach (UIOnSelectNotify evt in onSelect)
			{
				Destroy(evt);
			}
			UIOnHoverNotify[] onHover = itemList[newLength].GetComponents<UIOnHoverNotify>();
			foreach (UIOnHoverNotify evt in onHover)
			{
				Destroy(evt);
			}
		}
		itemList[newLength].gameObject.SetActive(true);
	}

	/// <summary>
	/// The listing filter is the same as CanPayForIt minus the coin check, so unaffordable items
	/// are still listed and only rejected on selection.
	/// </summary>
	bool MeetsRequisites(Gear g)
	{
		return g.CanHaveMore() && g.tier <= currentTier && g.CanBuyMore();
	}

	void Update()
	{
		// Character switching is only possible outside the DLC, and only 0.25 s after
		// UISetKey.started and 0.25 s after the last UI input, so one press does not toggle twice.
		if (!pData.IsDlc && UISetKey.started >= 0 && Time.realtimeSinceStartup >= UISetKey.started + 0.25f && UICamera.lastInputAt + 0.25f < Time.realtimeSinceStartup)
		{
			if (pData.GetKeyWithoutPad("transformation", PressStyle.DOWN) || InputManager.PadRTriggerPressed())
			{
				checkingBearer = !checkingBearer;
				ShowFaces();
				// The hovered row is re-processed so its comparison stats are recomputed against
				// the newly chosen character's loadout.
				if (hoveredGob != null)
				{
					OnHoverItem(hoveredGob);
				}
				UICamera.lastInputAt = Time.realtimeSinceStartup;
			}
		}
	}

	string Translate(string textId)
	{
		return TextManager.Translate(textId);
	}

	/// <summary>
	/// Writes one stat table. otherGearIndex is the gear whose slot is described, gearRefIndex is
	/// the shop item swapped into the hypothetical loadout, currGearIndex only supplies the title,
	/// and thirdGearIndex is the extra artifact slot. Label layout: 0 title, 1-2 first stat, 3-4
	/// second stat, 5-6 crit damage, 7-8 crit chance, 9 special, 10 description, 11 amount.
	/// </summary>
	void FillGearInfo(UILabel[] infoLabels, int otherGearIndex, int gearRefIndex, int currGearIndex, int thirdGearIndex)
	{
		Gear currGear = pData.getGear(currGearIndex);
		Gear otherGear = pData.getGear(otherGearIndex);
		Gear thirdGear = pData.getGear(thirdGearIndex);
		Gear gearRef = pData.getGear(gearRefIndex);

		string gearName = (currGearIndex != -1) ? Translate(currGear.name) : Translate("None");
		// For the shop's own table gearRef is the -1 lookup, so the type comes from the item
		// itself. For equipped tables it comes from the shop item, so an empty slot still gets the
		// right rows.
		GearType gType = (gearRef != null) ? gearRef.gearType : otherGear.gearType;
		otherGear = (otherGear == null) ? new Gear() : otherGear;
		infoLabels[0].text = gearName;
		infoLabels[1].text = (gType == GearType.Weapon) ? Translate("Dmg") : (gType == GearType.Artifact) ? Translate("PArm") : string.Empty;
		infoLabels[2].text = (gType == GearType.Weapon) ? CompareDamage(otherGear, gearRef) : (gType == GearType.Artifact) ? CompareArmor(otherGear, gearRef, thirdGear) : string.Empty;
		infoLabels[3].text = (gType == GearType.Weapon) ? Translate("Mag") : (gType == GearType.Artifact) ? Translate("MArm") : string.Empty;
		infoLabels[4].text = (gType == GearType.Weapon) ? CompareMagicDamage(otherGear, gearRef) : (gType == GearType.Artifact) ? CompareMagicArmor(otherGear, gearRef, thirdGear) : string.Empty;
		infoLabels[7].text = (gType == GearType.Weapon) ? Translate("Crit") : string.Empty;
		infoLabels[8].text = (gType == GearType.Weapon) ? CompareCritChance(otherGear, gearRef) : string.Empty;
		infoLabels[5].text = (gType == GearType.Weapon) ? Translate("C.Dm") : string.Empty;
		infoLabels[6].text = (gType == GearType.Weapon) ? CompareCritDamage(otherGear, gearRef) : string.Empty;
		infoLabels[9].text = CompareSpecials(currGear, otherGear, gearRef, thirdGear);
		if (infoLabels.Length > 10)
		{
			// Gear 99 uses a fixed shop description key instead of its own description.
			infoLabels[10].text = (otherGear.id != 99) ? Translate(otherGear.description) : Translate("Paper Scrap desc shop");
		}
		if (infoLabels.Length > 11)
		{
			// Only tables with twelve labels show owned/maximum, for example "1/3".
			infoLabels[11].text = string.Empty + otherGear.amount + "/" + otherGear.maxAmount;
		}
	}

	/// <summary>
	/// Without a reference gear, the raw multiplier is shown as a percentage above 100, so 1.25
	/// shows as 25. With one, damage is computed for a two-weapon loadout of the shop item plus the
	/// kept weapon and compared with the character's current loadout; for example, 135 against 120
	/// shows a coloured "+15".
	/// </summary>
	string CompareDamage(Gear currGear, Gear comparedGear)
	{
		if (comparedGear == null)
		{
			return string.Empty + Mathf.Round(currGear.physicDamage * 100 - 100);
		}
		int[] gearsAux = { comparedGear.id, currGear.id };
		float lowStat = Mathf.Round(pData.CalculatePDamage(gearsAux) * 100);
		float highStat = Mathf.Round(pData.CalculatePDamage(pData.GetGear(checkingBearer)) * 100);
		float val = Mathf.Round(lowStat - highStat);
		// Only positive differences get an explicit "+"; negative ones already carry their minus
		// sign, and zero shows as plain 0.
		return InventoryManager.GetColor(highStat, lowStat, "[FFFFFF]") + (val > 0 ? "+" : string.Empty) + val + InventoryManager.GetColor();
	}

	/// <summary>
	/// Armor compares a three-slot loadout. Slots with no gear are passed as -1, so the
	/// two-artifact setup outside the DLC uses the same path, and the raw value is shown only when
	/// both other slots are null.
	/// </summary>
	string CompareArmor(Gear currGear, Gear comparedGear, Gear comparedGear2)
	{
		if (comparedGear == null && comparedGear2 == null)
		{
			return string.Empty + Mathf.Round(currGear.pArmor * 100);
		}
		int[] gearsAux = { (comparedGear != null) ? comparedGear.id : -1, (currGear != null) ? currGear.id : -1, (comparedGear2 != null) ? comparedGear2.id : -1 };
		float lowStat = Mathf.Round(pData.getMult(MultType.PhysicalArmor, gearsAux) * 100);
		float highStat = Mathf.Round(pData.getMult(MultType.PhysicalArmor, pData.GetGear(checkingBearer)) * 100);
		float val = Mathf.Round(lowStat - highStat);
		return InventoryManager.GetColor(highStat, lowStat, "[FFFFFF]") + (val > 0 ? "+" : string.Empty) + val + InventoryManager.GetColor();
	}

	string CompareMagicDamage(Gear currGear, Gear comparedGear)
	{
		if (comparedGear == null)
		{
			return string.Empty + Mathf.Round(currGear.magicDamage * 100 - 100);
		}

		int[] gearsAux = { comparedGear.id, currGear.id };
		float lowStat = Mathf.Round(pData.CalculateMDamage(gearsAux) * 100);
		float highStat = Mathf.Round(pData.CalculateMDamage(pData.GetGear(checkingBearer)) * 100);
		float val = Mathf.Round(lowStat - highStat);
		return InventoryManager.GetColor(highStat, lowStat, "[FFFFFF]") + (val > 0 ? "+" : string.Empty) + val + InventoryManager.GetColor();
	}

	string CompareMagicArmor(Gear currGear, Gear comparedGear, Gear comparedGear2)
	{
		if (comparedGear == null && comparedGear2 == null)
		{
			return string.Empty + Mathf.Round(currGear.mArmor * 100);
		}
		int[] gearsAux = { (comparedGear != null) ? comparedGear.id : -1, (currGear != null) ? currGear.id : -1, (comparedGear2 != null) ? comparedGear2.id : -1 };
		float lowStat = Mathf.Round(pData.getMult(MultType.MagicalArmor, gearsAux) * 100);
		float highStat = Mathf.Round(pData.getMult(MultType.MagicalArmor, pData.GetGear(checkingBearer)) * 100);
		float val = Mathf.Round(lowStat - highStat);
		return InventoryManager.GetColor(highStat, lowStat, "[FFFFFF]") + (val > 0 ? "+" : string.Empty) + val + InventoryManager.GetColor();
	}

	/// <summary>
	/// Crit values are shifted by 100 so a multiplier of 1.1 reads as 10%. Both loadouts are
	/// shifted the same way, so the difference is unaffected.
	/// </summary>
	string CompareCritChance(Gear currGear, Gear comparedGear)
	{
		if (comparedGear == null)
		{
			return Mathf.Round(currGear.critical * 100 - 100) + "%";
		}

		int[] gearsAux = { comparedGear.id, currGear.id };
		float lowStat = Mathf.Round(pData.getMult(MultType.Critical, gearsAux) * 100 - 100);
		float highStat = Mathf.Round(pData.getMult(MultType.Critical, pData.GetGear(checkingBearer)) * 100 - 100);
		float val = Mathf.Round(lowStat - highStat);
		return InventoryManager.GetColor(highStat, lowStat, "[FFFFFF]") + (val > 0 ? "+" : string.Empty) + val + "%" + InventoryManager.GetColor();
	}

	string CompareCritDamage(Gear currGear, Gear comparedGear)
	{
		if (comparedGear == null)
		{
			return Mathf.Round(currGear.criticalDmg * 100 - 100) + "%";
		}
		int[] gearsAux = { comparedGear.id, currGear.id };
		float lowStat = Mathf.Round(pData.getMult(MultType.CriticalDamage, gearsAux) * 100 - 100);
		float highStat = Mathf.Round(pData.getMult(MultType.CriticalDamage, pData.GetGear(checkingBearer)) * 100 - 100);
		float val = Mathf.Round(lowStat - highStat);
		return InventoryManager.GetColor(highStat, lowStat, "[FFFFFF]") + (val > 0 ? "+" : string.Empty) + val + "%" + InventoryManager.GetColor();
	}

	/// <summary>
	/// Non-weapon, non-artifact gear shows no special line. Equipped tables show the short "Sp"
	/// form for the slot's gear, or the None placeholder's text if the slot is empty; the shop's
	/// own table shows the full text on a new line.
	/// </summary>
	string CompareSpecials(Gear currGear, Gear secondaryGear, Gear comparedGear, Gear thirdGear)
	{
		if (secondaryGear.gearType != GearType.Weapon && secondaryGear.gearType != GearType.Artifact)
		{
			return string.Empty;
		}
		return (comparedGear != null) ? Translate("Sp") + ": " + Translate((currGear != null ? currGear : gearNone).SpecialText()) : Translate("Special") + ": " + Environment.NewLine + Translate(secondaryGear.SpecialText());
	}

	void OnHoverItem(UnityEngine.Object obj)
	{
		// Hover is ignored while the hoverBlocker animation plays. On the hovered row only, the
		// Buy caption and sprite are shown, and its stats are filled.
		if (!hoverBlocker.isPlaying && obj != null)
		{
			hoveredGob = (GameObject)obj;
			for (int i = 0; i < itemList.Length; i++)
			{
				itemList[i].transform.Find("Buy").gameObject.SetActive(hoveredGob == itemList[i].gameObject);
				itemList[i].transform.Find("Sprite").gameObject.SetActive(hoveredGob == itemList[i].gameObject);
				if (hoveredGob == itemList[i].gameObject)
				{
					FillGear(i);
					// The scrollbar follows only keyboard or pad navigation, so mouse hovering
					// does not move the list under the cursor.
					if (UICamera.keyboardHover && itemsDragPanel.moveVerticallyForced)
					{
						shopScroll.value = CalculateScroll(i);
					}
					itemsDragPanel.GetComponent<UIGrid>().repositionNow = true;
				}
			}
		}
	}

	/// <summary>
	/// The shop item's table is always filled. Equipped tables follow the loadout layout used here:
	/// indices 0-1 are weapons, 2-3 are artifacts, and 4 is the DLC's third artifact.
	/// </summary>
	void FillGear(int index)
	{
		if (index < gearList.Length)
		{
			int[] gears = pData.GetGear(checkingBearer);
			FillGearInfo(shopGear, gearList[index].id, -1, gearList[index].id, -1);
			if (gearList[index].gearType == GearType.Weapon)
			{
				if (pData.IsDlc)
				{
					FillGearInfo(equipedGear2, gears[1], gearList[index].id, gears[0], -1);
				}
				else
				{
					// Outside the DLC each weapon table replaces the other slot. equipedGear1
					// keeps gears[1] and is titled with gears[0], the weapon being replaced, while
					// equipedGear2 does the reverse.
					FillGearInfo(equipedGear1, gears[1], gearList[index].id, gears[0], -1);
					FillGearInfo(equipedGear2, gears[0], gearList[index].id, gears[1], -1);
				}
			}
			else if (gearList[index].gearType == GearType.Artifact)
			{
				FillGearInfo(equipedGear1, gears[3], gearList[index].id, gears[2], (pData.IsDlc) ? gears[4] : -1);
				FillGearInfo(equipedGear2, gears[2], gearList[index].id, gears[3], (pData.IsDlc) ? gears[4] : -1);
				if (pData.IsDlc)
				{
					// The third artifact table replaces slot 4 and keeps slots 2 and 3.
					FillGearInfo(equipedGear3, gears[2], gearList[index].id, gears[4], gears[3]);
				}
			}
		}
	}

	/// <summary>
	/// Keeps the selected row inside a 10-row window by clamping the scroll value between the
	/// smallest and largest values that still show row i. For example, with 30 rows and i = 15: max
	/// = 15/20 = 0.75 and min = 6/20 = 0.3, so a current value of 0.2 becomes 0.3.
	/// </summary>
	float CalculateScroll(int i)
	{
		float showItems = 10;
		float max = (localItemHeight * i) / (localItemHeight * (itemList.Length - showItems));
		float min = Mathf.Min(localItemHeight * (i - showItems + 1) / (localItemHeight * (itemList.Length - showItems)), 1);
		// A bar size of 1 or more means every row fits, so the list stays at the top.
		if (shopScroll.barSize >= 1)
		{
			return 0;
		}
		if (shopScroll.value <= max && shopScroll.value >= min)
		{
			return shopScroll.value;
		}
		else if (shopScroll.value < min)
		{
			return min;
		}
		else if (shopScroll.value > max)
		{
			return max;
		}
		return 0;
	}

	bool CanPayForIt(Gear g)
	{
		return pData.coins >= g.coste && g.CanHaveMore() && g.tier <= currentTier && g.CanBuyMore();
	}

	void OnSelectItem(UnityEngine.Object obj)
	{
		GameObject gOb = (GameObject)obj;
		for (int i = 0; i < itemList.Length; i++)
		{
			if (gOb == itemList[i].gameObject)
			{
				buyingItem = i;
				// The gear is looked up in pData.allGear using its id as the index. Selling skips
				// the payment check entirely.
				if (CanPayForIt(pData.allGear[gearList[buyingItem].id]) || ! buying)
				{
					// Row colliders are disabled so the list cannot be clicked while the
					// confirmation window is open; CloseConfirm turns them back on.
					foreach (UIButtonKeys itm in itemList)
					{
						itm.GetComponent<Collider>().enabled = false;
					}
					GetComponent<AudioSource>().PlayOneShot(confirmWndSound, GameConfig.Instance.SfxVolume * GameConfig.Instance.SfxMusicVolumes);
					confirmation.SetActive(true);
				}
				else
				{
					GetComponent<AudioSource>().PlayOneShot(noMoneySound, GameConfig.Instance.SfxVolume * GameConfig.Instance.SfxMusicVolumes);
				}
				break;
			}
		}
	}

	void CancelBuy()
	{
		GetComponent<AudioSource>().PlayOneShot(noMoneySound, GameConfig.Instance.SfxVolume * GameConfig.Instance.SfxMusicVolumes);
		CloseConfirm();
	}

	void CloseConfirm()
	{
		confirmation.SetActive(false);
		confirmBack.EnableEsc();
		foreach (UIButtonKeys itm in itemList)
		{
			itm.GetComponent<Collider>().enabled = true;
		}
		if (itemList.Length > 0)
		{
			// After a row has been removed, buyingItem can equal the new length; hover then falls
			// back to the row above, which is now the last row.
			UICamera.hoveredObject = (itemList.Length > buyingItem) ? itemList[buyingItem].gameObject : itemList[buyingItem - 1].gameObject;
		}
		buyingItem = -1;
	}

	/// <summary>
	/// Must run while buyingItem still indexes the confirmed row, because CloseConfirm resets it to
	/// -1.
	/// </summary>
	void BuyItem()
	{
		Gear pickedGear = pData.allGear[gearList[buyingItem].id];
		if (buying)
		{
			pData.AddToInventory(pickedGear.id);
			// Items limited by a switch also advance that switch by one, which CanBuyMore can then
			// take into account.
			if (pickedGear.limitedAmountBySwitch != E_PSwitchs.PS_NULL)
			{
				pData.Switchs.IncreaseBy(pickedGear.limitedAmountBySwitch, 1);
			}
			pData.coins -= pickedGear.coste;
			UpdateGold();
			// The row is removed once no more can be bought or held. Later rows and gears are
			// shifted down one place, so both arrays stay aligned, and then the list is laid out
			// again.
			if (!pickedGear.CanBuyMore() || !pickedGear.CanHaveMore())
			{
				DestroyImmediate(itemList[buyingItem].gameObject);
				for (int i = buyingItem; i < itemList.Length - 1; i++)
				{
					itemList[i] = itemList[i + 1];
					gearList[i] = gearList[i + 1];
				}
				Array.Resize(ref itemList, itemList.Length - 1);
				Array.Resize(ref gearList, gearList.Length - 1);
				ResizeItemList();
			}
		}
		else
		{
			pickedGear.amount -= 1;
			// Selling pays a quarter of the cost, rounded down by integer division; for example,
			// cost 150 pays 37.
			pData.coins += pickedGear.coste / 4;
			UpdateGold();
			// The row stays while unequipped copies remain. Equipped copies are never offered,
			// because HasItemsToSell counts them out.
			if (! HasItemsToSell(pickedGear))
			{
				Destroy(itemList[buyingItem].gameObject);
				for (int i = buyingItem; i < itemList.Length - 1; i++)
				{
					itemList[i] = itemList[i + 1];
					gearList[i] = gearList[i + 1];
				}
				Array.Resize(ref itemList, itemList.Length - 1);
				Array.Resize(ref gearList, gearList.Length - 1);
				ResizeItemList();
			}
		}
		GetComponent<AudioSource>().PlayOneShot(buySound, GameConfig.Instance.SfxVolume * GameConfig.Instance.SfxMusicVolumes);
		CloseConfirm();
	}

	/// <summary>
	/// Element 0 is the confirm option and element 1 is cancel. Hovering one shows it white and
	/// greys out the other.
	/// </summary>
	void CancelHover()
	{
		confirmationText[0].color = Color.grey;
		confirmationText[1].color = Color.white;
		confirmationSprite[0].color = Color.black;
		confirmationSprite[1].color = Color.white;
	}

	void ConfirmHover()
	{
		confirmationText[1].color = Color.grey;
		confirmationText[0].color = Color.white;
		confirmationSprite[1].color = Color.black;
		confirmationSprite[0].color = Color.white;
	}
}
