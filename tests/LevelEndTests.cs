/*
 * Calls the game scene UI's level-complete and out-of-moves handlers directly and checks what they
 * save to DBHandler and which outcome they leave in RamData.enterSelectLevel for the map. The
 * lambda passed to Levels.Play seeds the saved data for each case.
 */
using UnityEngine;
using UnityStandIn;
using Xunit;

/// <summary>The level's end as the board reports it to the game scene.</summary>
public class LevelEndTests
{
	static GameSceneUIScript UI { get { return Game.Script<GameSceneUIScript>(); } }

	[Fact]
	public void CompleteSavesTheBestAndTellsTheMap()
	{
		var s = Levels.Play(2, 1, () => DBHandler.instance.SetMaxPassedLevel(1));
		UI.ShowLevelComplete(2, 2900);
		Assert.Equal(2900, DBHandler.instance.GetScore(2));
		Assert.Equal(2, DBHandler.instance.GetMaxPassedLevel());
		Assert.Equal(EnterSelectLevel.PassNewLevel, RamData.enterSelectLevel);

		// A replay: a lower score is not saved; more stars than before are played on the map.
		s = Levels.Play(2, 1, () => { DBHandler.instance.SetMaxPassedLevel(2); DBHandler.instance.SetScore(2, 2900); });
		// MoreStars is expected while the stored best is 1 star. Once it is set to 2 the same
		// score of 2000 gives None, so the map replays stars only when the new count is above the
		// stored best.
		RamData.lastBestStarCount = 1;
		UI.ShowLevelComplete(2, 2000);
		Assert.Equal(2900, DBHandler.instance.GetScore(2));
		Assert.Equal(EnterSelectLevel.MoreStars, RamData.enterSelectLevel);
		s.Execute("wait 0.1");
		RamData.lastBestStarCount = 2;
		// The first complete panel is still on the static pop stack. Clearing the stack, and the
		// private current-panel name through reflection, lets the second call open a panel of its
		// own.
		PopPanel.popPanels.Clear();
		typeof(PopPanel).GetField("m_strCurPopPanelName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, "");
		UI.ShowLevelComplete(2, 2000);
		Assert.Equal(EnterSelectLevel.None, RamData.enterSelectLevel);
	}

	[Fact]
	public void ClimbWinTakesAStepAndLossStartsOver()
	{
		// A climb win spends one step, so 3 left becomes 2. Neither the map outcome nor the normal
		// level progress changes.
		var s = Levels.Play(906, 1, () => DBHandler.instance.nClimbLevelLeft = 3);
		UI.ShowLevelComplete(3, 5000);
		Assert.Equal(2, DBHandler.instance.nClimbLevelLeft);
		Assert.Equal(EnterSelectLevel.None, RamData.enterSelectLevel);
		Assert.Equal(0, DBHandler.instance.GetMaxPassedLevel());

		s = Levels.Play(907, 1, () => DBHandler.instance.nClimbLevelLeft = 2);
		var targets = LevelDataMapUtil.instance.m_targetInfoList;
		UI.ShowOutMove(ref targets, true);
		Assert.Contains("The gingerman ran away!", s.Execute("wait 0.1"));
		// A climb loss resets the remaining steps to 5 even though 2 were left.
		Assert.Equal(5, DBHandler.instance.nClimbLevelLeft);
		s.Execute("call OnRetryClicked");
		Assert.Equal(EnterSelectLevel.None, RamData.enterSelectLevel);
	}
}
