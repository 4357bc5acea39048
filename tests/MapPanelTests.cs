/*
 * Opens the level map and checks its pop-up panels: the gem shop and its payment result, heart
 * refill paid in gems, asking friends for hearts, the message list that sends and takes hearts,
 * and the rate prompt. Game.Map builds the map from an optional setup lambda and Facebook data.
 * Panels open through call and click commands. Requests the game posts to Facebook are read back
 * through FB.API, whose callbacks run during the following wait.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

public class MapPanelTests
{
	[Fact]
	public void ShopSellsGemsOnlyWhenPaid()
	{
		var s = Game.Map();
		s.Execute("call OnAddGemClicked");
		// The shop has one row per IabScript.GEMS entry, in order.
		var rows = Game.Find("ShopPanel(Clone)/scrollContainerRectTransform").transform.Cast<Transform>().ToList();
		Assert.Equal(IabScript.GEMS.Length, rows.Count);
		Assert.Equal("100", rows[0].Find("Text").GetComponent<Text>().text);
		Assert.Equal("$0.99", rows[0].Find("buybutton/Text").GetComponent<Text>().text);

		GameObject loading = Game.Find("ShopPanel(Clone)/loading");
		// While billing is not paid, a purchase shows the loading cover and then hides it without
		// adding any gems.
		rows[1].GetComponent<Button>().onClick.Invoke();
		Assert.True(loading.activeSelf);
		s.Execute("wait 0.1");
		Assert.False(loading.activeSelf);
		Assert.Equal(0, DBHandler.instance.GetGemCount());

		// Once billing reports paid, the same row adds its gems and the log carries the new count.
		BillingService.SetPaidForTest(true);
		rows[1].GetComponent<Button>().onClick.Invoke();
		Assert.Contains("GemCountText = 550", s.Execute("wait 0.1"));
		Assert.False(loading.activeSelf);
	}

	[Fact]
	public void RefillHeartsWithGems()
	{
		// The player starts with five gems more than a refill costs, so exactly 5 are left after
		// one refill.
		var s = Game.Map(() => DBHandler.instance.AddGem(Config.REFILL_HEART_GEM + 5));
		s.Execute("call OnRefillHeartClicked");
		// With full lives the purchase is refused with a notice.
		Assert.Contains("Your lives are full!", s.Execute("call OnBuyClicked"));
		s.Execute("call NoticePanelScript.OnCloseClicked");

		DBHandler.instance.ReduceOneLife();
		DBHandler.instance.ReduceOneLife();
		// With two lives lost, buying closes every panel, takes the price and fills lives to the
		// maximum.
		Assert.Contains("panels (none)", s.Execute("call OnBuyClicked"));
		Assert.Equal(5, DBHandler.instance.GetGemCount());
		Assert.Equal(Config.MAX_LIFE_COUNT, DBHandler.instance.GetLifeInfo().lifeCount);

		DBHandler.instance.ReduceOneLife();
		s.Execute("call OnRefillHeartClicked");
		// With only 5 gems left, buying opens the shop on top of the refill panel.
		Assert.Contains("panels RefillHeartScript > ShopScript", s.Execute("call OnBuyClicked"));
	}

	[Fact]
	public void AskFriendsForHearts()
	{
		var s = Game.Map();
		s.Execute("call OnRefillHeartClicked");
		// Without a Facebook login, asking only shows a notice.
		Assert.Contains("Please log in with Facebook first!", s.Execute("call OnAskFriendsClicked"));

		s = Game.Map(null, Game.Friends);
		s.Execute("call OnRefillHeartClicked");
		s.Execute("call OnAskFriendsClicked");
		string asked = null;
		// Friend 2002's request list must contain the ask-heart key, which shows the ask was
		// posted to that friend.
		Facebook.Unity.FB.API("/2002/apprequests", Facebook.Unity.HttpMethod.GET, r => asked = r.RawResult);
		s.Execute("wait 0.1");
		Assert.Contains(Config.FB_ASKHEART_KEY, asked);
	}

	[Fact]
	public void MessagesSendHeartsAndTakeGifts()
	{
		// The graph holds one heart gift and one heart ask to the player, both from Ann. The setup
		// drops one life so the gift has room to add a heart.
		const string graph = @"{ ""me"": {""id"": ""1000"", ""name"": ""Me""}, ""friends"": [ {""id"": ""2001"", ""name"": ""Ann""} ],
			""requests"": [ {""id"": ""r1"", ""to"": ""1000"", ""from"": {""id"": ""2001"", ""name"": ""Ann""}, ""message"": ""m"", ""data"": ""{\""fb_send_heart\"": 1}""},
			                {""id"": ""r2"", ""to"": ""1000"", ""from"": {""id"": ""2001"", ""name"": ""Ann""}, ""message"": ""m"", ""data"": ""{\""fb_ask_heart\"": 1}""} ] }";
		var s = Game.Map(() => DBHandler.instance.ReduceOneLife(), graph);
		Assert.Equal("2", Game.Text("MessageCountText"));
		string opened = s.Execute("call OnMessageClicked");
		Assert.Contains("Description = gave you one heart!", opened);
		Assert.Contains("Description = asked you for one heart!", opened);

		// Checking all and sending takes the gift, answers the ask with a heart, closes the panels
		// and hides the badge. Request r1 is expected to be gone from the player's list.
		s.Execute("call OnCheckAllClicked");
		string sent = s.Execute("call OnSendClicked");
		Assert.Contains("panels (none)", sent);
		Assert.Contains("hide Canvas/MessageCountTextGroup", sent);
		Assert.Equal(Config.MAX_LIFE_COUNT, DBHandler.instance.GetLifeInfo().lifeCount);
		string gifts = null;
		Facebook.Unity.FB.API("/2001/apprequests", Facebook.Unity.HttpMethod.GET, r => gifts = r.RawResult);
		Facebook.Unity.FB.API("/1000/apprequests", Facebook.Unity.HttpMethod.GET, r => Assert.DoesNotContain("\"r1\"", r.RawResult));
		s.Execute("wait 0.1");
		Assert.Contains(Config.FB_SENDHEART_KEY, gifts);
	}

	[Fact]
	public void RatePromptGivesGemsOnce()
	{
		// dailyReward is set so the daily bonus panel does not come first, and every level is
		// passed so the clicked level is open.
		var s = Game.Map(() => { DBHandler.instance.dailyReward = true; DBHandler.instance.SetMaxPassedLevel(Config.MAX_LEVEL_COUNT); });
		// Level buttons are named from zero, so ratePopStartLevel - 1 is that level's button.
		string opened = s.Execute("click Child" + (DBHandler.instance.ratePopStartLevel - 1) + "(Clone)");
		Assert.Contains("panels RatePanelScript", opened);
		Assert.Contains("you will get " + Config.RATE_BONUS_GEM + " gems", opened);

		s.Execute("call OnRateClicked");
		Assert.Equal(Config.RATE_BONUS_GEM, DBHandler.instance.GetGemCount());
		Assert.True(DBHandler.instance.rated);
		// Rating opens exactly one URL, and afterwards the prompt no longer shows.
		Assert.Equal("market://details?id=YOUR_PACKAGE_ID", Engine.OpenedURLs.Single());
		// Rated: the level opens its start panel.
		Assert.Contains("panels StartPanelScript", s.Execute("click Child" + (DBHandler.instance.ratePopStartLevel - 1) + "(Clone)"));
	}

	[Fact]
	public void RatePromptWaitsItsIntervalAndFollowsBonusWording()
	{
		var s = Game.Map(() => { DBHandler.instance.dailyReward = true; DBHandler.instance.SetMaxPassedLevel(Config.MAX_LEVEL_COUNT); PlayerPrefs.SetInt("rateBonus", 1); });
		// With the rateBonus pref set, the prompt shows the plain rate text instead of the gem
		// offer.
		Assert.Contains("Please rate the game five stars!", s.Execute("click Child9(Clone)"));
		s.Execute("call OnCloseClicked");
		// Closing without rating starts the wait between prompts, so the same click right after
		// opens the start panel.
		Assert.Contains("panels StartPanelScript", s.Execute("click Child9(Clone)"));
		// Below the start level the prompt never opens.
		s.Execute("call OnCloseClicked");
		// ratePopSecond is zeroed so the interval cannot be what skips the prompt on level 1.
		PlayerPrefs.SetInt("ratePopSecond", 0);
		Assert.Contains("panels StartPanelScript", s.Execute("click Child0(Clone)"));
	}
}
