using System.Globalization;
using System.Linq;
using SODA;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

public class PlayTests
{
	/// <summary>Opens a level from the map (the ones before it passed), starts it with the game's randomness seeded,
	/// closes its walk-through, and waits until the board takes moves.</summary>
	static Session Play(int level, int seed = 1, System.Action setUp = null)
	{
		var s = Game.Map(() =>
		{
			DBHandler.instance.dailyReward = true;
			DBHandler.instance.SetMaxPassedLevel(level - 1);
			setUp?.Invoke();
		});
		s.Execute("click Child" + (level - 1) + "(Clone)");
		UnityEngine.Random.seed = seed;
		s.Execute("call OnStartClicked");
		s.Execute("wait 4");
		if (Game.Script<GuidInfoPanelScript>() != null) s.Execute("call GuidInfoPanelScript.OnStartClicked");
		s.Execute("wait 1");
		return s;
	}

	static TileMap Map { get { return LevelDataMapUtil.instance.m_curTileMap; } }
	static int Width { get { return (int)Map.MapSize.x; } }
	static Tile At(int row, int col) { return Map.m_dictTileLayers["elem"].Tiles[row * Width + col]; }
	static string TagAt(int row, int col) { Tile t = At(row, col); return t == null ? null : t.m_strTag; }
	static int Moves { get { return LevelDataMapUtil.instance.m_nCurMoves; } }

	/// <summary>Puts a piece on a cell through the game's own functions, a special with its type.</summary>
	static Tile Put(int row, int col, string tag)
	{
		SodaUtil.InitTileMapInstance(Map);
		Tile tile = SodaUtil.getTileByTag(tag);
		tile.m_enumPropType = tag.EndsWith("_4H") ? enumPROPTYPE.PropType_4H : tag.EndsWith("_4V") ? enumPROPTYPE.PropType_4V
			: tag.EndsWith("_T") ? enumPROPTYPE.PropType_T : tag.EndsWith("_fish") ? enumPROPTYPE.PropType_FISH
			: tag == "elem_5" ? enumPROPTYPE.PropType_5 : enumPROPTYPE.PropType_NULL;
		SodaUtil.replaceTileSrcToDes(At(row, col), ref tile);
		return tile;
	}

	/// <summary>Every element of the board from a pattern of elem1 to elem6 with no match, moves, and no match made
	/// by columns falling after one (rows: 1 2 5 6 3 4 1 ..., then 4 5 2 3 6 1 4 ..., in turn).</summary>
	static void Fill()
	{
		for (int row = 0; row < Map.MapSize.y; row++)
			for (int col = 0; col < Width; col++)
				if (At(row, col) != null) Put(row, col, "elem" + ((3 * row + col + 2 * (col / 2)) % 6 + 1));
	}

	static void AssertNoMatch()
	{
		for (int row = 0; row < Map.MapSize.y; row++)
			for (int col = 0; col < Width; col++)
				Assert.False(SwapCookieUtil.isCanMatch3(At(row, col)), "a match at " + row + "," + col);
	}

	static string Cell(int row, int col)
	{
		Vector2 p = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(col, row));
		return p.x.ToString(CultureInfo.InvariantCulture) + " " + p.y.ToString(CultureInfo.InvariantCulture);
	}

	static string Drag(Session s, int row1, int col1, int row2, int col2) { return s.Execute("drag " + Cell(row1, col1) + " " + Cell(row2, col2)); }
	static string Tap(Session s, int row, int col) { return s.Execute("tap " + Cell(row, col)); }

	static string Dump()
	{
		var sb = new System.Text.StringBuilder();
		for (int row = (int)Map.MapSize.y - 1; row >= 0; row--)
		{
			for (int col = 0; col < Width; col++) { Tile t = At(row, col); sb.Append((t == null ? "." : t.m_strTag + (t.m_bIsNeedRemove ? "*" : "") + (t.m_bStableFlag ? "" : "~")).PadRight(14)); }
			sb.AppendLine();
		}
		return sb.ToString();
	}

	static bool Full()
	{
		for (int row = 0; row < Map.MapSize.y; row++)
			for (int col = 0; col < Width; col++)
				if (At(row, col) == null && !SodaUtil.isMetaGrid(row, col)) return false;
		return true;
	}

	// ---- the jobs of the game loop ----

	[Fact]
	public void SwapThatMatchesRemovesDropsRefillsAndSpendsAMove()
	{
		var s = Play(2);
		Fill();
		Tile[] matched = { Put(1, 3, "elem7"), Put(2, 3, "elem7"), Put(3, 2, "elem7") };
		Tile above = At(4, 3);
		AssertNoMatch();
		Drag(s, 3, 2, 3, 3);
		s.Execute("wait 2");

		Assert.All(matched, t => Assert.True(t == null));
		Assert.Same(above, At(1, 3));
		Assert.True(Full());
		Assert.Equal(23, Moves);
		Assert.Equal("23", Game.Text("MoveCount"));
		Assert.False(LevelDataMapUtil.instance.m_GameSceneUI.m_bNoOperateFlag);
		int score = LevelDataMapUtil.instance.m_nTotalScore;
		Assert.True(score >= 3 * 6 + 2 * 200);
		Assert.Equal(score / 4200f, Game.Find("Progress").GetComponent<Image>().fillAmount, 3);
	}

	[Fact]
	public void SwapThatMatchesNothingBouncesBackAndCostsNothing()
	{
		var s = Play(2);
		Fill();
		Tile left = At(0, 1), right = At(0, 2);
		Drag(s, 0, 1, 0, 2);
		s.Execute("wait 1");

		Assert.Same(left, At(0, 1));
		Assert.Same(right, At(0, 2));
		Assert.Equal((Vector2)SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(1, 0)), (Vector2)left.transform.position);
		Assert.Equal(24, Moves);
		Assert.Equal(0, LevelDataMapUtil.instance.m_nTotalScore);
		Assert.True(LevelDataMapUtil.instance.m_GameSceneUI.m_bNoOperateFlag);
	}

	[Fact]
	public void MeetingTheGoalsTurnsMovesIntoSpecialsAndEndsWithTheCompletePanel()
	{
		var s = Play(1);
		Assert.Equal(4, DBHandler.instance.GetLifeInfo().lifeCount);
		Fill();
		Put(1, 0, "elem7"); Put(1, 1, "elem7"); Put(0, 2, "elem7");
		AssertNoMatch();
		Drag(s, 0, 2, 1, 2);
		s.Execute("wait 2");
		Assert.Equal(enumGameStatus.STATUS_RUNNING, Map.m_enumGameStatus);
		Assert.Equal("1", Game.Text("TargetCount"));

		Fill();
		Put(3, 3, "elem7"); Put(4, 3, "elem7"); Put(5, 2, "elem7");
		AssertNoMatch();
		Drag(s, 5, 2, 5, 3);
		s.Execute("wait 1.5");
		Assert.True(LevelDataMapUtil.instance.isLevelTargetFinished());
		Assert.Equal(enumGameStatus.STATUS_PASS, Map.m_enumGameStatus);
		s.Execute("wait 10");

		Assert.Equal(enumGameStatus.STATUS_OVER_PASS, Map.m_enumGameStatus);
		Assert.Equal(0, Moves);
		Assert.Equal("0", Game.Text("MoveCount"));
		Assert.True(LevelDataMapUtil.instance.m_nTotalScore >= 20 * 80);
		// ShowLevelComplete gives back the life the level took.
		Assert.Equal(5, DBHandler.instance.GetLifeInfo().lifeCount);
	}

	[Fact]
	public void TheLastMoveWithGoalsLeftEndsWithTheOutOfMovesPanel()
	{
		var s = Play(2);
		LevelDataMapUtil.instance.m_nCurMoves = 1;
		Fill();
		Put(1, 3, "elem7"); Put(2, 3, "elem7"); Put(3, 2, "elem7");
		Drag(s, 3, 2, 3, 3);
		s.Execute("wait 2");

		Assert.Equal(0, Moves);
		Assert.False(LevelDataMapUtil.instance.isLevelTargetFinished());
		Assert.Equal(enumGameStatus.STATUS_OVER_OUTMOVE, Map.m_enumGameStatus);
		// No more moves are taken.
		Put(4, 0, "elem7"); Put(4, 1, "elem7"); Put(3, 2, "elem7");
		Tile tile = At(3, 2);
		Drag(s, 3, 2, 4, 2);
		Assert.Same(tile, At(3, 2));
	}

	[Fact]
	public void TappingASpecialFiresItForAMove()
	{
		var s = Play(2);
		Fill();
		Tile[] row = Enumerable.Range(0, Width).Select(col => At(3, col)).ToArray();
		Put(3, 4, "elem2_4H");
		s.Execute("wait 1");
		Tap(s, 3, 4);
		s.Execute("wait 2");

		Assert.All(row, t => Assert.True(t == null));
		Assert.True(Full());
		Assert.Equal(23, Moves);
		// The ice on the row went.
		Assert.Null(Map.m_dictTileLayers["ice"].Tiles[3 * Width + 2]);
		Assert.Null(Map.m_dictTileLayers["ice"].Tiles[3 * Width + 3]);
	}
}
