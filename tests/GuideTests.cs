/*
 * Drives whole levels through a scripted session and checks the in-level tutorial panels: the
 * walk-through that opens with a level, its animation events, the one-time hint shown after
 * idling, and the step panels with their masks. Each test starts a level with Levels.Play. It then
 * sends text commands through Session.Execute, such as call, wait and drag, and reads the scene
 * back through Game.Find, Game.Text and the shared LevelDataMapUtil.instance tile map. Execute
 * returns a change log, and some asserts search it for objects that were shown.
 */
using System.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;

public class GuideTests
{
	[Fact]
	public void WalkThroughOpensAfterThePreviewAndStartCloses()
	{
		var s = Levels.Play(1, 4);
		Assert.True(LevelDataMapUtil.instance.m_curTileMap.m_bGuidTime);
		Assert.Equal("The rabbits are hidden below the ice cubes, can you find them?", Game.Text("GuidInfoPanel(Clone)/m_strGuidInfoText"));
		Assert.Equal("Start", Game.Text("GuidInfoPanel(Clone)/m_strGuidButtonText"));
		Assert.False(Game.Find("Button_setting").activeSelf);

		// OnStartClicked closes the panel, and the returned log is expected to show the settings
		// button again.
		string closed = s.Execute("call GuidInfoPanelScript.OnStartClicked");
		Assert.Contains("show Canvas/Button_settingGroup/Button_setting", closed);
		Assert.False(LevelDataMapUtil.instance.m_curTileMap.m_bGuidTime);
		Assert.Null(Game.Find("GuidInfoPanel(Clone)"));
	}

	[Fact]
	public void AnimationEventPlaysEffectsAndRaisesTheWater()
	{
		var s = Levels.Play(1, 4);
		GameObject effect = Game.Find("GuidInfoPanel(Clone)/guideEffects/guide_rabbit");
		// The plain event name spawns no effect, while the suffixed form in the next call is
		// expected to spawn the two copies counted below.
		s.Execute("call guide_rabbit.runAnimationEvent Guide_elem2bottle_crush");
		Assert.DoesNotContain(effect.transform.Cast<Transform>(), t => t.name.StartsWith("Guide_elem2bottle_crush"));

		s.Execute("call guide_rabbit.runAnimationEvent Guide_elem2bottle_crush:0,1");
		Assert.Equal(2, effect.transform.Cast<Transform>().Count(t => t.name.StartsWith("Guide_elem2bottle_crush")));
		var water = Game.Find("GuidInfoPanel(Clone)/m_goSoda1").GetComponent<Water2DScript>();
		Assert.True(water.m_bGuideFlag);
		Assert.Equal(95f, water.m_fGuideWaterTop);
		// After 1.5 seconds the spawned effects are expected to have removed themselves.
		s.Execute("wait 1.5");
		Assert.DoesNotContain(effect.transform.Cast<Transform>(), t => t.name.StartsWith("Guide_elem2bottle_crush"));
	}

	[Fact]
	public void OperateGuideShowsOnceWhenThePlayerWaitsOnALevelWithNoWalkThrough()
	{
		var s = Levels.Play(8);
		// On a level with no walk-through, ten idle seconds open the hint in the same panel prefab
		// with other text.
		s.Execute("wait 10");
		Assert.True(Map.m_bGuidTime);
		Assert.Equal("Tap on 2 or more matched gummies to smash them!", Game.Text("GuidInfoPanel(Clone)/m_strGuidInfoText"));
		Assert.Equal("Continue", Game.Text("GuidInfoPanel(Clone)/m_strGuidButtonText"));

		s.Execute("call GuidInfoPanelScript.OnStartClicked");
		Assert.False(Map.m_bGuidTime);
		// Fifteen more idle seconds do not bring the panel back, so the hint shows once per level.
		s.Execute("wait 15");
		Assert.Null(Game.Find("GuidInfoPanel(Clone)"));
	}

	static TileMap Map { get { return LevelDataMapUtil.instance.m_curTileMap; } }

	/// <summary>Makes a move the board allows, as the player would.</summary>
	static void Move(Session s)
	{
		// The swap finder works on the util's tile map instance, so it is pointed at the current
		// map first. isMatch3Enable then returns two tiles whose swap makes a match, and their
		// world positions become the ends of the drag.
		SODA.SodaUtil.InitTileMapInstance(Map);
		Assert.True(SODA.SwapCookieUtil.isMatch3Enable(out Tile a, out Tile b, false));
		Vector3 p1 = a.transform.position, p2 = b.transform.position;
		// InvariantCulture keeps the decimal separator a dot in the command whatever the machine's
		// locale, so the session reads the numbers as written.
		s.Execute(string.Format(System.Globalization.CultureInfo.InvariantCulture, "drag {0} {1} {2} {3}", p1.x, p1.y, p2.x, p2.y));
	}

	[Fact]
	public void GuideStepsShowWithTheirMaskAndTheMoveClosesThem()
	{
		var s = Levels.Play(4, 4);
		s.Execute("call GuidInfoPanelScript.OnStartClicked");
		s.Execute("wait 1");
		var masks = LevelDataMapUtil.instance.m_mapGuideMaskTiles;
		Assert.True(Map.m_bGuid2Time);
		Assert.Equal("Now tap a match of 7 gummies!", Game.Text("guide4_1(Clone)/m_strGuidInfoText"));
		Assert.True(Game.Find("guide4_1(Clone)/m_goGuideHand").activeSelf);
		// The hand must sit over the middle tile of the first mask list, compared on x and y only;
		// for five tiles that is index 5 / 2 = 2.
		Assert.Equal((Vector2)masks["guideMask1"][masks["guideMask1"].Count / 2].transform.position, (Vector2)Game.Find("guide4_1(Clone)/m_goGuideHand").transform.position);
		Assert.All(masks["guideMask1"], t => Assert.True(t.gameObject.activeSelf));
		Assert.All(masks["guideMask2"], t => Assert.False(t.gameObject.activeSelf));

		Move(s);
		// The move closes the first step at once. After four seconds the second step is up and the
		// two mask lists have swapped visibility.
		Assert.Null(Game.Find("guide4_1(Clone)"));
		s.Execute("wait 4");
		Assert.Equal("Excellent! Tap the bomb to clear its neighbors!", Game.Text("guide4_2(Clone)/m_strGuidInfoText"));
		Assert.All(masks["guideMask1"], t => Assert.False(t.gameObject.activeSelf));
		Assert.All(masks["guideMask2"], t => Assert.True(t.gameObject.activeSelf));
	}

	[Fact]
	public void LevelSevenGuideStartsWithItsButton()
	{
		var s = Levels.Play(7, 4);
		s.Execute("call GuidInfoPanelScript.OnStartClicked");
		s.Execute("wait 1");
		Assert.Equal("Bring the pandas to the ground to collect them!", Game.Text("guide7_1(Clone)/m_strGuidInfoText"));
		// This step shows a start button instead of a hand, and the guide ends on that button
		// rather than on a move.
		Assert.True(Game.Find("guide7_1(Clone)/m_goStartButton").activeSelf);
		Assert.False(Game.Find("guide7_1(Clone)/m_goGuideHand").activeSelf);
		s.Execute("call GuidInfo2PanelScript.OnStartClicked");
		Assert.False(Map.m_bGuid2Time);
	}
}
