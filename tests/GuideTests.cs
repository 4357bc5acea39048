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
		s.Execute("call guide_rabbit.runAnimationEvent Guide_elem2bottle_crush");
		Assert.DoesNotContain(effect.transform.Cast<Transform>(), t => t.name.StartsWith("Guide_elem2bottle_crush"));

		s.Execute("call guide_rabbit.runAnimationEvent Guide_elem2bottle_crush:0,1");
		Assert.Equal(2, effect.transform.Cast<Transform>().Count(t => t.name.StartsWith("Guide_elem2bottle_crush")));
		var water = Game.Find("GuidInfoPanel(Clone)/m_goSoda1").GetComponent<Water2DScript>();
		Assert.True(water.m_bGuideFlag);
		Assert.Equal(95f, water.m_fGuideWaterTop);
		s.Execute("wait 1.5");
		Assert.DoesNotContain(effect.transform.Cast<Transform>(), t => t.name.StartsWith("Guide_elem2bottle_crush"));
	}
}
