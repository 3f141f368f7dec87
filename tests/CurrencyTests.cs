/*
 * Tests the item and point rules on shipped content or on the small shop in ShopXml: dropping,
 * restoring and equipping items, hiding unequipped items, merging defaults, saving and loading,
 * first-start freebies, selling, and the New Game+ reset. Each test begins with TestWorld.Fresh(),
 * then loads content before building any CurrencyModel, since the models read the rules from
 * ContentModel.Singleton. GlobalModel.singleton and the Host folders carry state between the steps
 * of a test, and one test reuses the data folder to act as a second session.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Rules of items, points and saved progress through CurrencyModel, GlobalModel,
/// ItemPurchaser and NewGamePlus.
/// </summary>
public class CurrencyTests {
	// Blades whose tags carry numbers (an optional group, so only mergeWithDefault equips them)
	// and a charm whose price halves to a fraction.
	const string ShopXml = @"<?xml version=""1.0""?>
<ContentModel version=""1"">
  <Figure key=""SellPriceNumerator"" type=""int"" value=""1""/>
  <Figure key=""SellPriceDenominator"" type=""int"" value=""2""/>
  <CurrencyGroup tag=""blades"" displayName=""Blades"" mustEquip=""false""/>
  <Currency tag=""sword1"" group=""blades"" displayName=""Short Sword"" cost=""10""/>
  <Currency tag=""sword3"" group=""blades"" displayName=""Long Sword"" cost=""30""/>
  <Currency tag=""sword12"" group=""blades"" displayName=""Great Sword"" cost=""120""/>
  <Currency tag=""charm"" displayName=""Charm"" cost=""25"" freebies=""1""/>
</ContentModel>";

	/// <summary>Loads ShopXml through the game's loader as the content model.</summary>
	static void LoadShop () {
		// Keeps the shipped folder so it can be put back once the shop is loaded; later loads in
		// the same test still find the shipped files.
		string shipped = Host.resourcesFolder;
		Host.resourcesFolder = TestWorld.NewDir();
		Directory.CreateDirectory(Host.resourcesFolder);
		File.WriteAllText(Path.Combine(Host.resourcesFolder, "Shop.xml"), ShopXml);
		// Replaces the singleton, so every CurrencyModel built after this call sees only the
		// shop's items and groups.
		ContentModel.Singleton = new ContentModel();
		ContentModel.Singleton.LoadContentModelFromXML("Shop");
		Host.resourcesFolder = shipped;
	}

	[Fact]
	public void VerifyStateDropsTransientsKeepsAlwaysHaveAndEquipsAnOwnedMustEquipItem () {
		TestWorld.Fresh();
		TestWorld.LoadContent();
		CurrencyModel m = new CurrencyModel();
		Assert.Equal(1, m.getCurrency("hero"));
		Assert.Equal("hero", m.equipList["heroes"]);

		// Sets up one case for each rule: fury is dropped, hero returns to 1, and veteran is an
		// owned item that can fill the now empty heroes slot.
		m.setCurrency("fury", 3);
		m.setCurrency("hero", 0);
		m.setCurrency("veteran", 1);
		m.setCurrency("shield", 1);
		m.equipList.Remove("heroes");
		m.verifyState();
		Assert.False(m.model.ContainsKey("fury"));
		Assert.Equal(1, m.getCurrency("hero"));
		Assert.Equal("veteran", m.equipList["heroes"]); // the last owned one in content order
		Assert.False(m.equipList.ContainsKey("gear")); // an optional group is left alone

		// With veteran at 0, verifyState replaces the equipped item that is no longer owned, and
		// only hero is left to take its place.
		m.setCurrency("veteran", 0); // the equipped hero is gone
		m.verifyState();
		Assert.Equal("hero", m.equipList["heroes"]);
	}

	[Fact]
	public void MaskHidesUnequippedMustEquipItemsAndAlwaysHaveItemsStayAtOne () {
		TestWorld.Fresh();
		TestWorld.LoadContent();
		CurrencyModel m = new CurrencyModel();
		m.setCurrency("veteran", 1);
		m.setCurrency("shield", 1);
		// Setting the flag takes a snapshot of the equip list, so owned items of a must-equip
		// group that are not equipped read as 0 and cannot be spent.
		m.equipMasked = true; // hero equipped
		Assert.Equal(0, m.getCurrency("veteran"));
		Assert.False(m.mayAlterCurrency("veteran", -1));
		Assert.Equal(1, m.getCurrency("hero"));
		Assert.Equal(1, m.getCurrency("shield")); // gear need not be equipped

		m.equipList["heroes"] = "veteran";
		Assert.Equal(0, m.getCurrency("veteran")); // the mask is a snapshot
		m.grantCurrency("veteran", 1); // a grant adds to the hidden count
		Assert.Equal(2, m.model["veteran"]);
		// Setting the flag again takes a new snapshot: veteran is now the equipped hero, so its
		// stored 2 shows and hero reads 0.
		m.equipMasked = true;
		Assert.Equal(2, m.getCurrency("veteran"));
		Assert.Equal(0, m.getCurrency("hero"));
		m.equipMasked = false;

		// Hero cannot go below 1 while its count is 1. After a grant raises it to 2, one spend is
		// allowed and leaves 1.
		Assert.False(m.mayAlterCurrency("hero", -1));
		Assert.False(m.spendCurrency("hero", 1));
		m.grantCurrency("hero", 1);
		Assert.True(m.spendCurrency("hero", 1));
		Assert.Equal(1, m.getCurrency("hero"));

		m.setCurrency("lifepotion", 3);
		Assert.Equal(3, m.spendCurrencyPermitPartial("lifepotion", 1)); // the balance before
		Assert.Equal(2, m.getCurrency("lifepotion"));
		// Asking for 5 with only 2 left still succeeds: it returns 2 and leaves 0, where
		// spendCurrency would refuse.
		Assert.Equal(2, m.spendCurrencyPermitPartial("lifepotion", 5)); // spends what there is
		Assert.Equal(0, m.getCurrency("lifepotion"));
	}

	[Fact]
	public void MergeWithDefaultRaisesCountsAndEquipsTheHigherNumberedTag () {
		TestWorld.Fresh();
		LoadShop();
		CurrencyModel m = new CurrencyModel();
		m.setCurrency("sword3", 1);
		m.setCurrency("charm", 5);
		m.equipList["blades"] = "sword3";

		CurrencyModel d = new CurrencyModel();
		d.setCurrency("sword1", 1);
		d.setCurrency("charm", 7);
		d.setCurrency("dagger", 1); // unknown to the content: only a warning
		// Counts are raised to the default's value when lower. For charm, 5 and 7 give 7. The
		// equipped blade stays sword3 because the number in sword1's tag is lower.
		m.mergeWithDefault(d);
		Assert.Contains("warning: Default currency given referred to unknown currency 'dagger'", TestWorld.Lines);
		Assert.False(m.model.ContainsKey("dagger"));
		Assert.Equal(7, m.getCurrency("charm"));
		Assert.Equal(1, m.getCurrency("sword1"));
		Assert.Equal("sword3", m.equipList["blades"]);

		d = new CurrencyModel();
		d.setCurrency("sword12", 1);
		d.setCurrency("charm", 2);
		// sword12 wins the blades slot because 12 > 3. Charm stays at 7 because 2 is lower.
		m.mergeWithDefault(d);
		Assert.Equal(7, m.getCurrency("charm")); // never lowered
		Assert.Equal(1, m.getCurrency("sword12"));
		Assert.Equal("sword12", m.equipList["blades"]); // 12 > 3
	}

	[Fact]
	public void ProgressIsSavedWithoutEmptyCountsAndReadBack () {
		TestWorld.Fresh();
		TestWorld.LoadContent();
		CurrencyModel m = new CurrencyModel();
		m.setCurrency("veteran", 1);
		m.setCurrency("shield", 0);
		m.setCurrency("lifepotion", 3);
		m.equipList["heroes"] = "veteran";
		m.syncToDisk("save");
		// Reading the raw text shows that a zero count is left out of the saved file.
		Assert.DoesNotContain("shield", File.ReadAllText(Path.Combine(Host.dataPath, "save.dat")));

		CurrencyModel back = new CurrencyModel();
		back.syncFromDisk("save");
		Assert.False(back.model.ContainsKey("shield"));
		Assert.Equal(3, back.getCurrency("lifepotion"));
		Assert.Equal(1, back.getCurrency("veteran"));
		// Hero was never saved as a count, yet reads back as 1.
		Assert.Equal(1, back.getCurrency("hero"));
		Assert.Equal("veteran", back.equipList["heroes"]);

		// A fresh start: GlobalModel's first frame after the content loads grants the freebies.
		GlobalModel g = GlobalModel.singleton;
		Host.Frame();
		Assert.Equal(2, g.currencies.getCurrency("lifepotion"));
		Assert.Equal("hero", g.currencies.equipList["heroes"]);
		g.currencies.spendCurrency("lifepotion", 1);
		g.points += 150;
		g.purchasedPoints = 100;
		// Added points are held as pending until flush moves them into the saved total.
		Assert.Equal(150, g.pendingPoints);
		g.flush();
		Assert.Equal(0, g.pendingPoints);
		Assert.Equal(150, g.points);

		// The next session on the same data folder.
		string data = Host.dataPath;
		TestWorld.Fresh();
		// Fresh starts a new world, but putting the old data folder back lets this session load
		// what the previous one flushed.
		Host.dataPath = data;
		TestWorld.LoadContent();
		g = GlobalModel.singleton;
		Host.Frame();
		Assert.Equal(150, g.points);
		Assert.Equal(100, g.purchasedPoints);
		Assert.Equal(1, g.currencies.getCurrency("lifepotion")); // no second freebies
	}

	static GameObject Obj (string name) {
		GameObject o = new GameObject();
		o.name = name;
		return o;
	}

	static UILabel Label (string name) {
		return Obj(name).AddComponent<UILabel>();
	}

	[Fact]
	public void SaleRefundsHalfThePriceRoundedDownAndSoftResetKeepsPurchasedPoints () {
		TestWorld.Fresh();
		LoadShop();
		NewGamePlus.refresh();
		// The scene builder names the panel "charm" so that GameObject.Find can reach it and send
		// it taps once the shop scene opens.
		Host.RegisterScene("Item Shop", () => {
			GameObject hints = Obj("StrokePanel");
			hints.AddComponent<OldGesture>();
			StrokePanel strokes = hints.AddComponent<StrokePanel>();
			ItemPurchaser ip = Obj("charm").AddComponent<ItemPurchaser>();
			ip.currencyGroupTag = "charm";
			ip.strokePanel = strokes;
			ip.nameLabel = Label("name");
			ip.descriptionLabel = Label("description");
			ip.costLabel = Label("cost");
			ip.purchasedLabel = Label("purchased");
			ip.equipButton = Obj("equip");
			ip.equipped = Obj("equipped");
			ip.buyButton = Obj("buy");
			ip.sell = Obj("sell");
			ip.practiceButton = Obj("practice");
		});
		GameObject kit = Obj("GameEvents");
		kit.AddComponent<LoadingState>();
		kit.AddComponent<GameEvents>();
		GlobalModel g = GlobalModel.singleton;
		Host.Frame(); // a fresh save: one free charm
		g.points += 100;
		GameEvents.Singleton.Add(new PointStoreEvent(g.currencies));
		GameEvents.Singleton.LaunchNextGameEvent();
		// Two frames let the launched store event load the Item Shop scene.
		Host.Frame();
		Host.Frame();
		Assert.Contains("scene: Item Shop", TestWorld.Lines);

		GameObject panel = GameObject.Find("charm");
		panel.SendMessage("OnTapSell");
		Assert.Equal(0, g.currencies.getCurrency("charm"));
		// The sell price is cost × 1 / 2 in integer maths: 25 × 1 / 2 = 12, and 100 + 12 = 112.
		Assert.Equal(112, g.points); // 100 + 25 * 1 / 2
		panel.SendMessage("OnTapSell"); // nothing left to sell
		Assert.Equal(112, g.points);

		NewGamePlus.iterate();
		// After one iteration, transformPoints adds 10000 to the value passed in.
		Assert.Equal(10050, NewGamePlus.transformPoints(50));
		g.purchasedPoints = 300;
		g.purchasedPoints = 200; // purchased points only grow
		// A soft reset sets the points to the kept purchased total, 300, and returns the iteration
		// to 0. The full reset below clears both totals.
		g.reset(false);
		Assert.Equal(300, g.points);
		Assert.Equal(0, NewGamePlus.iteration);
		g.reset(true);
		Assert.Equal(0, g.points);
		Assert.Equal(0, g.purchasedPoints);
	}
}
