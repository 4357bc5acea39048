/*
 * Plays level 6 through Levels.Play and uses the guide panel's start to reach the booster row. It
 * then checks that a chosen booster can be cancelled, and that buying one costs gems or opens the
 * shop, against the stored item and gem counts. Booster(i) turns the i-th slot of
 * gameItemContainer into a full path, so a Session "click" command can reach it.
 */
using UnityEngine;
using UnityStandIn;
using Xunit;

public class BoosterTests
{
	static string Booster(int i) { return Session.PathOf(Game.Find("gameItemContainer").transform.GetChild(i).gameObject); }

	[Fact]
	public void ChosenBoosterShowsAndATapOutsideTheBoardCancels()
	{
		// Two booster1 items are stored before the map loads, so the first slot has stock and a
		// click selects it rather than opening the purchase panel.
		var s = Levels.Play(6, 4, () => DBHandler.instance.AddGameItem("booster1", 2));
		s.Execute("call GuidInfoPanelScript.OnStartClicked");
		s.Execute("click " + Booster(0));
		Assert.True(Game.Find(Booster(0) + "/Particle").activeSelf);
		Assert.True(Game.Find("useItemGrayImage").activeSelf);
		// A tap at (50, 50) falls outside the board: the chosen key returns to "", the gray
		// overlay hides, and the count stays at 2, so choosing alone spends nothing.
		s.Execute("tap 50 50");
		Assert.Equal("", LevelDataMapUtil.instance.m_GameSceneUI.getCurGameItemKey());
		Assert.False(Game.Find("useItemGrayImage").activeSelf);
		Assert.Equal(2, DBHandler.instance.GetGameItemCount("booster1"));
	}

	[Fact]
	public void BoosterBoughtWithGemsOrTheShopOpens()
	{
		var s = Levels.Play(6, 4, () => DBHandler.instance.AddGem(Config.GAMEITEM_PRICE));
		s.Execute("call GuidInfoPanelScript.OnStartClicked");
		Assert.Contains("panels PurchaseItemScript", s.Execute("click " + Booster(0)));
		string bought = s.Execute("call PurchaseItemScript.OnBuyClicked");
		Assert.Contains("panels (none)", bought);
		Assert.Contains("CountText = " + Config.GAMEITEM_BUY_COUNT, bought);
		Assert.Equal(0, DBHandler.instance.GetGemCount());

		// Taking the bought items back leaves the slot empty again, but now with no gems, so the
		// purchase panel hands over to the shop.
		DBHandler.instance.AddGameItem("booster1", -Config.GAMEITEM_BUY_COUNT);
		s.Execute("wait 0.5");
		s.Execute("click " + Booster(0));
		Assert.Contains("panels PurchaseItemScript > ShopScript", s.Execute("call PurchaseItemScript.OnBuyClicked"));
	}
}
