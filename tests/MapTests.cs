/*
 * Builds the level map for a guest or a Facebook player and checks what it shows from saved data:
 * level buttons with stars and locks, gem and heart counts with countdowns, and friends' avatars.
 * It also covers settings, the back key, the start panel with its friend ranking, and the outcome
 * played on return from a level. Saved state is seeded through DBHandler and PlayerPrefs, mostly
 * in the setup lambda. The helpers find a level's button and lit stars by its zero-based Child
 * name.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

public class MapTests
{
	/// <summary>
	/// Level n is the child named Child(n - 1). ComponentsOf lists the object's components, and
	/// exactly one Button is required.
	/// </summary>
	static Button LevelButton(int level) { return Engine.ComponentsOf(Game.Find("levelsContainer/Child" + (level - 1) + "(Clone)")).OfType<Button>().Single(); }

	static int Stars(int level)
	{
		// Counts only active star objects, so a level with 2 stars counts 2 whatever the number of
		// star slots.
		return Game.Find("levelsContainer/Child" + (level - 1) + "(Clone)/StarsContainer").transform.Cast<Transform>().Count(t => t.gameObject.activeSelf);
	}

	[Fact]
	public void MapShowsLevelsStarsGemsAndHearts()
	{
		Game.Map(() =>
		{
			DBHandler.instance.SetMaxPassedLevel(2);
			DBHandler.instance.SetScore(1, 99999);
			DBHandler.instance.SetScore(2, 1500);
			DBHandler.instance.AddGem(42);
			PlayerPrefs.SetInt("lifeCount", 3);
			// With 3 lives and the life time 100 seconds in the past, the countdown is expected at
			// 28:20, or 28:19 if a second passes before it is read.
			PlayerPrefs.SetInt("lifeTime", Util.GetSecondNow() - 100);
		});

		Assert.Equal(Config.MAX_LEVEL_COUNT + 1, Game.Find("levelsContainer").transform.childCount);
		Assert.Equal(3, Stars(1));
		// A score of 99999 on level 1 lights 3 stars, and 1500 on level 2 lights 1.
		Assert.Equal(1, Stars(2));
		// With 2 levels passed, level 3 is open and level 4 is locked: grey material and a
		// disabled button.
		Assert.True(LevelButton(3).enabled);
		Assert.Equal("ui_gray", Engine.ComponentsOf(LevelButton(4).gameObject).OfType<Image>().Single().material.name);
		Assert.False(LevelButton(4).enabled);
		Assert.Equal("42", Game.Text("GemCountText"));
		Assert.Equal("3", Game.Text("HeartCountText"));
		Assert.Contains(Game.Text("HeartCountDownText"), new[] { "28:20", "28:19" });
		// The player's avatar stands on the next level to play.
		Assert.Equal(Game.Find("levelsContainer/Child2(Clone)").GetComponent<RectTransform>().anchoredPosition.y + 70,
			Game.Find("selfAvatarRectTransform").GetComponent<RectTransform>().anchoredPosition.y);
	}

	[Fact]
	public void UnlimitedLivesShowTheirCountdown()
	{
		// 3725 seconds is 1 hour, 2 minutes and 5 seconds, so the countdown reads 1:02:05, or
		// 1:02:04 a second later. The infinity logo replaces the heart count.
		Game.Map(() => PlayerPrefs.SetInt("unlimitedLifeEnd", Util.GetSecondNow() + 3725));
		Assert.Contains(Game.Text("HeartCountDownText"), new[] { "1:02:05", "1:02:04" });
		Assert.True(Game.Find("InfinityLogo").activeSelf);
		Assert.False(Game.Find("HeartCountText").activeSelf);
	}

	[Fact]
	public void LoggedInMapShowsFriendsAvatarsAndMessageBadge()
	{
		Game.Map(null, Game.Friends);
		// Game.Friends is expected to give two avatars on the map and one pending message.
		Assert.Equal(2, Game.Find("avatarsContainer").transform.childCount);
		Assert.Equal("1", Game.Text("MessageCountText"));
		Assert.True(Game.Find("MessageCountTextGroup").activeSelf);
	}

	[Fact]
	public void SettingsToggleAndPersist()
	{
		var s = Game.Map();
		s.Execute("call OnSettingClicked");
		Assert.True(Game.Find("SettingContainer").GetComponent<Animator>().GetBool("isShow"));
		s.Execute("call OnSoundClicked");
		s.Execute("call OnMusicClicked");
		s.Execute("call OnInfoClicked");
		Assert.IsType<InfoScript>(PopPanel.popPanels.Peek());

		// A new start with kept prefs must restore sound and music as off and mute every
		// AudioSource on the DontDestroy object.
		Game.Start(keepPrefs: true).Execute("call OnGuestBtnClicked");
		Assert.False(DBHandler.instance.soundOn);
		Assert.False(DBHandler.instance.musicOn);
		var sources = Engine.ComponentsOf(GameObject.Find("DontDestroy")).OfType<AudioSource>().ToList();
		Assert.All(sources, a => Assert.True(a.mute));
	}

	[Fact]
	public void EscapeClosesTopPanelThenAsksToQuit()
	{
		var s = Game.Map(() => DBHandler.instance.dailyReward = true);
		s.Execute("click Child0(Clone)");
		// The first Escape closes the open start panel. The second, with no panel open, asks to
		// quit, and confirming requests the quit.
		Assert.Contains("panels (none)", s.Execute("key Escape"));
		Assert.Contains("Do you want to quit the game?", s.Execute("key Escape"));
		s.Execute("call OnConfirmClicked");
		Assert.True(Engine.QuitRequested);
	}

	[Fact]
	public void LevelButtonOpensStartPanelOrRefill()
	{
		var s = Game.Map(() => DBHandler.instance.dailyReward = true);
		Assert.Contains("panels StartPanelScript", s.Execute("click Child0(Clone)"));
		Assert.Equal("Level 1", Game.Text("StartPanel(Clone)/levelTitle"));
		Assert.Equal("Break the ice to find the rabbits!", Game.Text("StartPanel(Clone)/targetDescription"));
		s.Execute("call OnCloseClicked");

		// With no lives and the life time set to now, the level button opens the refill panel
		// instead of the start panel.
		PlayerPrefs.SetInt("lifeCount", 0);
		PlayerPrefs.SetInt("lifeTime", Util.GetSecondNow());
		Assert.Contains("panels RefillHeartScript", s.Execute("click Child0(Clone)"));
	}

	[Fact]
	public void StartPanelAsksDailyBonusFirstAndStopsAtMaxLevel()
	{
		var s = Game.Map();
		// Until the daily reward is taken, a level click shows the daily bonus first, and taking
		// it sets dailyReward.
		Assert.Contains("panels DailyBonusScript", s.Execute("click Child0(Clone)"));
		s.Execute("call OnTakeClicked");
		Assert.True(DBHandler.instance.dailyReward);

		// A start panel for one past the last level shows the coming-soon notice instead of a
		// level.
		StartPanelScript.CreateAndShow(Game.Script<SelectLevelScript>().transform, null, Config.MAX_LEVEL_COUNT + 1);
		Assert.Contains("More levels are coming soon!", s.Execute("wait 0.1"));
	}

	[Fact]
	public void StartPanelRanksFriendsWhenLoggedIn()
	{
		var s = Game.Map(() => { DBHandler.instance.dailyReward = true; DBHandler.instance.SetMaxPassedLevel(2); DBHandler.instance.SetScore(1, 3500); }, Game.Friends);
		s.Execute("click Child0(Clone)");
		Assert.True(Game.Find("StartPanel(Clone)/HasLogin").activeSelf);
		Assert.False(Game.Find("StartPanel(Clone)/NotLogin").activeSelf);
		var names = Game.Find("StartPanel(Clone)/scrollContent").transform.Cast<Transform>()
			.Where(t => t.name.StartsWith("RankItemPrefab")).Select(t => t.Find("FBName").GetComponent<Text>().text).ToList();
		// The player's 3500 on level 1 ranks above Ann, whose first entry in Game.Friends is 3200.
		Assert.Equal(new[] { "Me", "Ann", "Bob" }, names);

		// Nobody has a score on level 3: one long invite, however often the scores sync, gone once a rank comes.
		s.Execute("call OnCloseClicked");
		s.Execute("click Child2(Clone)");
		// Syncing twice must not add a second invite.
		s.Execute("call FBTopListScript.OnSynScoreSuccessNotifictation");
		s.Execute("call FBTopListScript.OnSynScoreSuccessNotifictation");
		Assert.Single(Game.Find("StartPanel(Clone)/HasLogin").transform.Cast<Transform>(), t => t.name.StartsWith("RankInviteLong"));
		// Friend 2001's list gets a third entry, a score on level 3, so the next sync shows a rank
		// and removes the invite.
		SynDataHandler.instance.friendScores["2001"].Add(5000);
		s.Execute("call FBTopListScript.OnSynScoreSuccessNotifictation");
		Assert.DoesNotContain(Game.Find("StartPanel(Clone)/HasLogin").transform.Cast<Transform>(), t => t.name.StartsWith("RankInviteLong"));
	}

	[Fact]
	public void StartSpendsALifeAndLoadsTheLevel()
	{
		var s = Game.Map(() => { DBHandler.instance.dailyReward = true; DBHandler.instance.SetMaxPassedLevel(1); DBHandler.instance.SetScore(1, 2500); });
		s.Execute("click Child0(Clone)");
		Assert.Contains("scene GameScene", s.Execute("call OnStartClicked"));
		// Starting takes one life, leaving 4, and stores the level and its best star count, 2 for
		// a score of 2500, for the game scene.
		Assert.Equal(4, DBHandler.instance.GetLifeInfo().lifeCount);
		Assert.Equal(1, RamData.level);
		Assert.Equal(2, RamData.lastBestStarCount);
	}

	[Fact]
	public void BackFromALevelPlaysItsOutcome()
	{
		// A new level passed: its stars pop in one after the other, the avatar walks on and the next level's start panel opens.
		var s = Game.Start();
		// State is set after Start but before the guest login, so the map built on login plays a
		// PassNewLevel outcome for level 1.
		DBHandler.instance.dailyReward = true;
		DBHandler.instance.SetMaxPassedLevel(1);
		DBHandler.instance.SetScore(1, 2500);
		RamData.level = 1;
		RamData.enterSelectLevel = EnterSelectLevel.PassNewLevel;
		s.Execute("call OnGuestBtnClicked");
		// Stars appear over time: after half a second, the second star of level 1 has been shown.
		Assert.Contains("show Canvas/levelsContainer/Child0(Clone)/StarsContainer/Child1", s.Execute("wait 0.5"));
		Assert.Equal(2, Stars(1));
		// Two seconds later, level 2's start panel is open and its button is enabled.
		Assert.Contains("Level 2", s.Execute("wait 2"));
		Assert.True(LevelButton(2).enabled);

		// Retry without lives opens the refill panel instead.
		PlayerPrefs.SetInt("lifeCount", 0);
		PlayerPrefs.SetInt("lifeTime", Util.GetSecondNow());
		RamData.enterSelectLevel = EnterSelectLevel.Retry;
		// Panels left from the previous map are removed from the static pop stack before the scene
		// reloads with a Retry outcome.
		PopPanel.popPanels.Clear();
		Application.LoadLevel("SelectLevelScene");
		Assert.Contains("RefillHeartScript", s.Execute("wait 0.5"));
	}
}
