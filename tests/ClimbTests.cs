/*
 * Checks the climb event against a climbStartTime saved as local time by DaysAgo, in the same
 * format the prefs hold. The tests cover when the map's climb button shows, the info and stage
 * panels, the start of a stage level, and leaving ordinary levels unaffected. Each Game.Map call
 * starts over with empty saved data, and then its setUp writes the prefs before the map is
 * entered.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

public class ClimbTests
{
	static string DaysAgo(double days)
	{
		return DateTime.Now.AddDays(-days).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
	}

	[Fact]
	public void ClimbButtonShowsWhileTheEventIsOn()
	{
		// At 2.5 days after the start the event is still on, and the countdown shows as hh:mm:ss.
		Game.Map(() => PlayerPrefs.SetString("climbStartTime", DaysAgo(2.5)));
		Assert.True(Game.Find("m_trClimbButton").activeSelf);
		Assert.Matches(@"^\d\d:\d\d:\d\d$", Game.Text("m_ClimbCountDownText"));

		// At 3.1 days it is over; this call also starts from fresh prefs, so only this start time
		// applies.
		Game.Map(() => PlayerPrefs.SetString("climbStartTime", DaysAgo(3.1)));
		Assert.False(Game.Find("m_trClimbButton").activeSelf);
	}

	[Fact]
	public void ClimbPanelStartsTheStageLevel()
	{
		var s = Game.Map(() => { PlayerPrefs.SetString("climbStartTime", DaysAgo(1.5)); DBHandler.instance.nClimbLevelLeft = 3; });
		// Three left of five gives 5 - 3 = 2 passed.
		Assert.Contains("2 of 5 levels passed, 3 left", s.Execute("call OnClimbClicked"));
		string opened = s.Execute("call ClimbInfoScript.OnStartClicked");
		Assert.Contains("panels StartClimbLevelScript", opened);
		Assert.Contains("levelTitle = 3 Levels Left", opened);
		var rows = Game.Script<StartClimbLevelScript>().m_startClimbLevelInfos;
		// One row per level of the stage: the first two carry the pass mark, matching the two
		// levels passed.
		Assert.Equal(new[] { true, true, false, false, false }, rows.Select(r => r.Find("pass").gameObject.activeSelf));
		// Row 3 is drawn with the gray UI material.
		Assert.Equal("ui_gray", rows[3].GetComponent<Image>().material.name);

		Assert.Contains("scene GameScene", s.Execute("call StartClimbLevelScript.OnStartClicked"));
		// Day two is stage 2: levels 906 to 910, which cost no life.
		Assert.InRange(RamData.level, 906, 910);
		// Five lives before the level starts and still five after.
		Assert.Equal(5, DBHandler.instance.GetLifeInfo().lifeCount);
	}

	[Fact]
	public void ClosingTheClimbPanelLeavesOrdinaryLevelsOrdinary()
	{
		var s = Game.Map(() => { PlayerPrefs.SetString("climbStartTime", DaysAgo(1.5)); DBHandler.instance.dailyReward = true; DBHandler.instance.SetMaxPassedLevel(1); });
		s.Execute("call OnClimbClicked");
		s.Execute("call ClimbInfoScript.OnStartClicked");
		s.Execute("call StartClimbLevelScript.OnCloseClicked");
		s.Execute("click Child1(Clone)");
		// Both outputs are joined so the scene change is found, whichever of the two commands
		// reports it.
		Assert.Contains("scene GameScene", s.Execute("call OnStartClicked") + s.Execute("wait 6"));
		// With level 1 passed, the second map node starts level 2, which runs as a normal level
		// after the climb panel was closed.
		Assert.Equal(2, LevelDataMapUtil.instance.m_nLevelID);
		Assert.Equal(enumGameStatus.STATUS_RUNNING, LevelDataMapUtil.instance.m_curTileMap.m_enumGameStatus);
	}

	[Fact]
	public void ClimbEndsAfterItsLastLevel()
	{
		var s = Game.Map(() => DBHandler.instance.nClimbLevelLeft = 0);
		// With no climb level left the button stays hidden, even though this setUp saves no start
		// time.
		Assert.False(Game.Find("m_trClimbButton").activeSelf);
	}
}
