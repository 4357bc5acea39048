/*
 * Drives the match-three game through a scripted Session to check its game loop from end to end.
 * Play opens a level from the map and waits until the board runs. The board helpers then rewrite
 * pieces, drag or tap cells at their world positions, and read back tiles, moves, score and UI
 * text. Every helper reads the current tile map through Map, so none of them works before Play has
 * loaded a level. Most tests follow one order: play, lay the board out by a pattern, place the few
 * pieces one swap completes, act, wait for the board to settle, then assert.
 */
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
	internal static Session Play(int level, System.Action setUp = null)
	{
		var s = Game.Map(() =>
		{
			DBHandler.instance.dailyReward = true;
			DBHandler.instance.rated = true;
			// Marking level - 1 as passed makes the asked level the newest on the map; Play(2)
			// marks level 1 passed.
			DBHandler.instance.SetMaxPassedLevel(level - 1);
			setUp?.Invoke();
		});
		// Map buttons count from zero, so Play(2) clicks "Child1(Clone)".
		s.Execute("click Child" + (level - 1) + "(Clone)");
		// Seeding just before OnStartClicked keeps the board the level builds the same from run to
		// run.
		UnityEngine.Random.seed = 1;
		s.Execute("call OnStartClicked");
		// Up to 40 rounds while the map is missing, not running or still in its guide time: a
		// guide panel's start is clicked if one is open, otherwise half a second passes, so
		// waiting alone tops out near 20 seconds.
		for (int i = 0; i < 40 && (Map == null || Map.m_enumGameStatus != enumGameStatus.STATUS_RUNNING || Map.m_bGuidTime); i++)
			s.Execute(Game.Script<GuidInfoPanelScript>() != null ? "call GuidInfoPanelScript.OnStartClicked" : "wait 0.5");
		s.Execute("wait 1");
		return s;
	}

	/// <summary>
	/// Null until LevelDataMapUtil exists; the helpers below dereference it without a check.
	/// </summary>
	internal static TileMap Map { get { return LevelDataMapUtil.instance == null ? null : LevelDataMapUtil.instance.m_curTileMap; } }
	internal static int Width { get { return (int)Map.MapSize.x; } }
	/// <summary>
	/// The "elem" layer is row-major: cell (3, 2) on a 7-wide board is entry 3 * 7 + 2 = 23. An
	/// entry is null where no piece stands.
	/// </summary>
	internal static Tile At(int row, int col) { return Map.m_dictTileLayers["elem"].Tiles[row * Width + col]; }
	internal static string TagAt(int row, int col) { Tile t = At(row, col); return t == null ? null : t.m_strTag; }
	internal static int Moves { get { return LevelDataMapUtil.instance.m_nCurMoves; } }

	/// <summary>Puts a piece on a cell through the game's own functions, a special with its type.</summary>
	internal static Tile Put(int row, int col, string tag)
	{
		// The game's helpers work on the map set here, and a sub-level swaps in a new map, so it
		// is set again on each put.
		SodaUtil.InitTileMapInstance(Map);
		Tile tile = SodaUtil.getTileByTag(tag);
		// The tag's ending picks the special type: "elem2_4H" gets PropType_4H, the exact tag
		// "elem_5" gets PropType_5, and a tag such as "elem7_bottle" matches no ending and gets
		// PropType_NULL.
		tile.m_enumPropType = tag.EndsWith("_4H") ? enumPROPTYPE.PropType_4H : tag.EndsWith("_4V") ? enumPROPTYPE.PropType_4V
			: tag.EndsWith("_T") ? enumPROPTYPE.PropType_T : tag.EndsWith("_fish") ? enumPROPTYPE.PropType_FISH
			: tag == "elem_5" ? enumPROPTYPE.PropType_5 : enumPROPTYPE.PropType_NULL;
		// The new tile goes in by ref, and the tile returned is that reference after the call.
		SodaUtil.replaceTileSrcToDes(At(row, col), ref tile);
		return tile;
	}

	/// <summary>Colours of elem1 to elem6 with no match, moves, and no match made by columns falling after one
	/// (rows: 1 2 5 6 3 4 1 ..., then 4 5 2 3 6 1 4 ..., in turn).</summary>
	internal static int Steady(int row, int col) { return (3 * row + col + 2 * (col / 2)) % 6 + 1; }
	/// <summary>elem1 to elem5 only, in pairs along a row, one up a row (1 1 2 2 3 3 4, then 2 2 3 3 4 4 5, ...).</summary>
	internal static int Pairs(int row, int col) { return (col / 2 + row) % 5 + 1; }
	/// <summary>elem1 to elem6 with no move at all (1 2 3 4 5 6 1, then 3 4 5 6 1 2 3, ...).</summary>
	internal static int Deadlock(int row, int col) { return (2 * row + col) % 6 + 1; }

	/// <summary>Every coloured element (and colour bomb) of the board by a pattern.</summary>
	internal static void Fill(System.Func<int, int, int> colour = null)
	{
		// Only cells whose tile has a same-kind subtag, or that hold elem_5, are rewritten; empty
		// cells and other pieces, such as a level's balloon, stay. The pattern is Steady unless
		// one is given, and its 1 to 6 becomes "elem1" to "elem6".
		for (int row = 0; row < Map.MapSize.y; row++)
			for (int col = 0; col < Width; col++)
				if (At(row, col) != null && (At(row, col).m_strSamekindSubTag != "" || At(row, col).m_strTag == "elem_5"))
					Put(row, col, "elem" + (colour ?? Steady)(row, col));
	}

	/// <summary>
	/// Each test calls this after its puts, so a failing swap can't come from a match that was
	/// already on the board; the message names the cell.
	/// </summary>
	internal static void AssertNoMatch()
	{
		for (int row = 0; row < Map.MapSize.y; row++)
			for (int col = 0; col < Width; col++)
				Assert.False(SwapCookieUtil.isCanMatch3(At(row, col)), "a match at " + row + "," + col);
	}

	/// <summary>
	/// The grid vector is (col, row), so x is the column. Invariant culture keeps a period as the
	/// decimal mark in the space-separated command text on any locale.
	/// </summary>
	internal static string Cell(int row, int col)
	{
		Vector2 p = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(col, row));
		return p.x.ToString(CultureInfo.InvariantCulture) + " " + p.y.ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Both cells' world positions go into one drag command.
	/// </summary>
	internal static string Drag(Session s, int row1, int col1, int row2, int col2) { return s.Execute("drag " + Cell(row1, col1) + " " + Cell(row2, col2)); }
	internal static string Tap(Session s, int row, int col) { return s.Execute("tap " + Cell(row, col)); }

	/// <summary>
	/// Prints the top row (highest index) first, each cell padded to 14 characters: "." for empty,
	/// then the tag, "*" if marked for removal and "~" if not yet stable.
	/// </summary>
	internal static string Dump()
	{
		var sb = new System.Text.StringBuilder();
		for (int row = (int)Map.MapSize.y - 1; row >= 0; row--)
		{
			for (int col = 0; col < Width; col++) { Tile t = At(row, col); sb.Append((t == null ? "." : t.m_strTag + (t.m_bIsNeedRemove ? "*" : "") + (t.m_bStableFlag ? "" : "~")).PadRight(14)); }
			sb.AppendLine();
		}
		return sb.ToString();
	}

	/// <summary>
	/// True when every cell holds a tile or is a meta grid cell by isMetaGrid; tests use it to
	/// check that refills filled the board.
	/// </summary>
	internal static bool Full()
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
		// No pattern makes elem7, so dragging (3, 2) to (3, 3) lines up exactly rows 1 to 3 of
		// column 3 and nothing else joins the match.
		Tile[] matched = { Put(1, 3, "elem7"), Put(2, 3, "elem7"), Put(3, 2, "elem7") };
		// With rows 1 to 3 of column 3 cleared, this piece falls three rows and is expected at (1,
		// 3).
		Tile above = At(4, 3);
		AssertNoMatch();
		Drag(s, 3, 2, 3, 3);
		s.Execute("wait 2");

		Assert.All(matched, t => Assert.True(t == null));
		Assert.Same(above, At(1, 3));
		Assert.True(Full());
		// Level 2 starts with 24 moves (see the bouncing swap below), and the match spends one.
		Assert.Equal(23, Moves);
		Assert.Equal("23", Game.Text("MoveCount"));
		// This flag is false after a match and true after a swap that bounces back.
		Assert.False(LevelDataMapUtil.instance.m_GameSceneUI.m_bNoOperateFlag);
		int score = LevelDataMapUtil.instance.m_nTotalScore;
		Assert.True(score >= 3 * 6 + 2 * 200);
		// The progress bar's fill must equal the score over 4200, to three decimals.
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
		// The piece must be back at its cell's world position, not only listed in its cell.
		Assert.Equal((Vector2)SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(1, 0)), (Vector2)left.transform.position);
		Assert.Equal(24, Moves);
		Assert.Equal(0, LevelDataMapUtil.instance.m_nTotalScore);
		Assert.True(LevelDataMapUtil.instance.m_GameSceneUI.m_bNoOperateFlag);
	}

	[Fact]
	public void MeetingTheGoalsTurnsMovesIntoSpecialsAndEndsWithTheCompletePanel()
	{
		var s = Play(1);
		// The level's start took a life: 4 here, 5 once the complete panel shows.
		Assert.Equal(4, DBHandler.instance.GetLifeInfo().lifeCount);
		Fill();
		// Swapping (0, 2) up into (1, 2) completes three elem7 along row 1; one goal is left
		// afterwards.
		Put(1, 0, "elem7"); Put(1, 1, "elem7"); Put(0, 2, "elem7");
		AssertNoMatch();
		Drag(s, 0, 2, 1, 2);
		s.Execute("wait 2");
		Assert.Equal(enumGameStatus.STATUS_RUNNING, Map.m_enumGameStatus);
		Assert.Equal("1", Game.Text("TargetCount"));

		Fill();
		// Rows 3 to 5 of column 3 once (5, 2) swaps right.
		Put(3, 3, "elem7"); Put(4, 3, "elem7"); Put(5, 2, "elem7");
		AssertNoMatch();
		Drag(s, 5, 2, 5, 3);
		s.Execute("wait 1.5");
		Assert.True(LevelDataMapUtil.instance.isLevelTargetFinished());
		Assert.Equal(enumGameStatus.STATUS_PASS, Map.m_enumGameStatus);
		// The bonus takes its own time: restMoveToProp seeds the randomness from the clock.
		for (int i = 0; i < 120 && Map.m_enumGameStatus == enumGameStatus.STATUS_PASS; i++) s.Execute("wait 0.5");

		Assert.Equal(enumGameStatus.STATUS_OVER_PASS, Map.m_enumGameStatus);
		Assert.Equal(0, Moves);
		Assert.Equal("0", Game.Text("MoveCount"));
		Assert.True(LevelDataMapUtil.instance.m_nTotalScore >= 20 * 80);
		// ShowLevelComplete gives back the life the level took.
		Assert.Equal(5, DBHandler.instance.GetLifeInfo().lifeCount);
		Assert.IsType<LevelCompleteScript>(PopPanel.popPanels.Peek());

		// Back on the map the level's stars show and the next level's start panel opens.
		string map = s.Execute("call OnContinueClicked") + s.Execute("wait 2");
		Assert.Contains("scene SelectLevelScene", map);
		Assert.Contains("levelTitle = Level 2", map);
		Assert.Equal(1, DBHandler.instance.GetMaxPassedLevel());
		Assert.True(Game.Find("levelsContainer/Child0(Clone)/StarsContainer/Child0").activeSelf);
	}

	[Fact]
	public void TheBonusSkipsABeesTargetAndEndsWithMoreMovesThanTiles()
	{
		var s = Play(2);
		var tiles = new System.Collections.Generic.List<Tile>();
		Map.getAllBasicTiles(ref tiles);
		Tile target = tiles[0];
		// The "dir" layer uses the same row-major index as "elem".
		Map.m_dictTileLayers["dir"].Tiles[target.m_nRow * Width + target.m_nCol].m_bFishTarget = true;
		// With Count + 5 moves the bonus turns every tile but the target into a line special,
		// Count - 1 moves, leaving 6.
		LevelDataMapUtil.instance.m_nCurMoves = tiles.Count + 5;
		// The choice of tiles runs at once; it must end once every tile is chosen or a bee's target.
		var choice = new System.Threading.Thread(() => SodaUtil.restMoveToProp()) { IsBackground = true };
		choice.Start();
		Assert.True(choice.Join(5000), "the choice never ends");
		// 0.2 seconds per tile plus one; 49 tiles wait 10.8 seconds.
		s.Execute("wait " + (tiles.Count * 0.2f + 1).ToString(CultureInfo.InvariantCulture));

		Assert.Equal(6, Moves);
		Assert.Same(target, At(target.m_nRow, target.m_nCol));
		Assert.Equal(tiles.Count - 1, Map.m_dictTileLayers["elem"].Tiles.Count(t => t != null && (t.m_strTag.EndsWith("_4H") || t.m_strTag.EndsWith("_4V"))));
	}

	[Fact]
	public void TheLastMoveWithGoalsLeftEndsWithTheOutOfMovesPanel()
	{
		var s = Play(2);
		// One move left, so this match spends the last one with the goals unmet.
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

		Assert.Contains("Out of moves!", Game.Text("titleText"));
		Assert.True(Game.Find("singleTargetPrefab(Clone)/crossImage").activeSelf);
		string map = s.Execute("call OnRetryClicked");
		Assert.Contains("scene SelectLevelScene", map);
		Assert.Contains("levelTitle = Level 2", map);
	}

	[Fact]
	public void AGingermanThatRunsAwayEndsTheLevel()
	{
		var s = Play(2);
		Fill();
		// The gingerman sits at (5, 3) beside the play; each turn ends by moving it up a row.
		Tile gingerman = Put(5, 3, "elem1man");
		Put(1, 0, "elem7"); Put(1, 1, "elem7"); Put(0, 2, "elem7");
		AssertNoMatch();
		Drag(s, 0, 2, 1, 2);
		s.Execute("wait 2");
		// A turn's end: the gingerman hops a row on.
		Assert.Same(gingerman, At(6, 3));
		Assert.Equal(SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(3, 6)), (Vector2)gingerman.transform.position);

		Fill();
		Put(1, 0, "elem7"); Put(1, 1, "elem7"); Put(0, 2, "elem7");
		Drag(s, 0, 2, 1, 2);
		s.Execute("wait 2");
		Assert.True(gingerman == null);
		Assert.Equal(enumGameStatus.STATUS_OVER_OUTMOVE, Map.m_enumGameStatus);
		// Two swaps spent two of the 24 moves.
		Assert.Equal(22, Moves);
		Assert.Equal("The gingerman ran away!", Game.Script<OutMoveScript>().titleText.text);
	}

	[Fact]
	public void TappingASpecialFiresItForAMove()
	{
		var s = Play(2);
		Fill();
		// Row 3 is kept before the special goes in, so the assert covers every piece the blast
		// should clear.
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

	[Fact]
	public void AColourBombQueuedByABlastAndFiredMeanwhileFiresOnce()
	{
		var s = Play(2);
		Fill();
		Tile bomb = Put(3, 3, "elem_5");
		s.Execute("wait 1");
		// A blast queues it, and the bonus fires it before the queue does.
		SodaUtil.useRemovePropInKey(3 * Width + 3);
		SodaUtil.useAutoProp();
		s.Execute("wait 4");

		Assert.True(bomb == null);
		// The queue must hold no bomb once both paths have run.
		Assert.Empty(Map.m_listActiveProp5s);
		Assert.True(Full());
	}

	[Fact]
	public void ABoosterChosenIsUsedOnTheTileTappedForNoMove()
	{
		// The booster count is written in the setup, before the level loads; after one use it is
		// 1.
		var s = Play(6, () => PlayerPrefs.SetInt("item_booster1", 2));
		// Entry 1 of the coc layer is row 0, column 1, the cell tapped below.
		Tile coc = Map.m_dictTileLayers["coc"].Tiles[1];
		Assert.Equal("6", Game.Text("TargetCount"));
		// Clicks the first booster button by the path Session.PathOf builds for it.
		s.Execute("click " + Session.PathOf(Game.Find("gameItemContainer").transform.GetChild(0).gameObject));
		Assert.Equal("booster1", LevelDataMapUtil.instance.m_GameSceneUI.getCurGameItemKey());
		Tap(s, 0, 1);
		s.Execute("wait 1");

		Assert.True(coc == null);
		Assert.Equal("5", Game.Text("TargetCount"));
		Assert.Equal(1, DBHandler.instance.GetGameItemCount("booster1"));
		Assert.Equal("", LevelDataMapUtil.instance.m_GameSceneUI.getCurGameItemKey());
		Assert.Equal(22, Moves);
	}

	[Fact]
	public void AMatchedGoalPieceCountsForItsGoal()
	{
		var s = Play(4);
		Fill();
		// The bottle is one of the three matched pieces, so its goal and the soda line both move.
		Put(1, 0, "elem7_bottle"); Put(1, 1, "elem7"); Put(0, 2, "elem7");
		AssertNoMatch();
		Drag(s, 0, 2, 1, 2);
		s.Execute("wait 2");

		Assert.Equal("3", Game.Text("TargetCount"));
		// The bottle raised the soda a row.
		Assert.Equal(0, SodaUtil.getSodaLine());
		Assert.True(Full());
	}

	[Fact]
	public void CocGrowsAtTheEndOfATurnThatDidNotHitIt()
	{
		var s = Play(6);
		Tile[] coc = Map.m_dictTileLayers["coc"].Tiles;
		Fill();
		Put(6, 0, "elem7"); Put(6, 1, "elem7"); Put(7, 2, "elem7");
		AssertNoMatch();
		Drag(s, 7, 2, 6, 2);
		s.Execute("wait 2");
		// Entries 1 to 6 are row 0, columns 1 to 6; this swap was made far off in rows 6 and 7.
		Assert.Equal(new[] { "coc2", "coc2", "coc1", "coc1", "coc1", "coc1" }, Enumerable.Range(1, 6).Select(col => coc[col].m_strTag));

		Fill();
		Put(1, 4, "elem7"); Put(1, 5, "elem7"); Put(2, 6, "elem7");
		AssertNoMatch();
		Drag(s, 2, 6, 1, 6);
		s.Execute("wait 2");
		// The second match in rows 1 and 2 cleared the coc above it in columns 4 to 6, taking the
		// goal to 3.
		Assert.Equal(new[] { "coc2", "coc2", "coc1", null, null, null }, Enumerable.Range(1, 6).Select(col => coc[col] == null ? null : coc[col].m_strTag));
		Assert.Equal("3", Game.Text("TargetCount"));

		// On a big board the window is smaller than the map: coc grows next to itself there too.
		using (Levels.Write(13, ("elem", PieceTests.Elems(9, 18)), ("coc", PieceTests.Layer(9, 18, "coc2", (15, 0))), ("ice", PieceTests.Layer(9, 18, "ice1", (17, 8))),
			("boardNum", PieceTests.Layer(9, 18, "board0", (13, 4))), ("boardNum", PieceTests.Layer(9, 18, "board1", (4, 4)))))
		{
			s = Play(13);
			coc = Map.m_dictTileLayers["coc"].Tiles;
			Fill();
			Put(10, 4, "elem7"); Put(10, 5, "elem7"); Put(11, 6, "elem7");
			AssertNoMatch();
			Drag(s, 11, 6, 10, 6);
			s.Execute("wait 4");
			// With width 9 these are rows 14 and 16 of column 0 and row 15 of column 1, the cells
			// around row 15, column 0; exactly two must have become coc1.
			Assert.Equal(2, new[] { 14 * 9, 15 * 9 + 1, 16 * 9 }.Count(i => coc[i] != null && coc[i].m_strTag == "coc1"));
		}
	}

	// ---- the rules ----

	[Fact]
	public void ChainsMakeTheSpecialsTheCodeNames()
	{
		// Each shape is played in turn on the same level.
		var s = Play(2);
		// shape: the cells put in elem6, the drag that completes it, the special made (the board's own
		// cascades are of the other colours)
		var shapes = new[]
		{
			(cells: new[] { (0, 6), (1, 6), (2, 5) }, from: (2, 5), to: (2, 6), special: "elem6"),
			(cells: new[] { (3, 0), (3, 1), (3, 3), (2, 2) }, from: (2, 2), to: (3, 2), special: "elem6_4V"),
			(cells: new[] { (1, 4), (2, 4), (4, 4), (3, 5) }, from: (3, 5), to: (3, 4), special: "elem6_4H"),
			(cells: new[] { (5, 0), (5, 1), (5, 3), (5, 4), (4, 2) }, from: (4, 2), to: (5, 2), special: "elem_5"),
			(cells: new[] { (1, 0), (1, 1), (2, 2), (3, 2), (0, 2) }, from: (0, 2), to: (1, 2), special: "elem6_T"),
			(cells: new[] { (3, 3), (3, 4), (4, 3), (4, 5) }, from: (4, 5), to: (4, 4), special: "elem6_fish"),
		};
		foreach (var shape in shapes)
		{
			// Pairs uses no elem6, so only the placed cells and the drag make the shape.
			Fill(Pairs);
			foreach (var cell in shape.cells) Put(cell.Item1, cell.Item2, "elem6");
			AssertNoMatch();
			Drag(s, shape.from.Item1, shape.from.Item2, shape.to.Item1, shape.to.Item2);
			// The specials are read after half a second, before they can fire or fall, then the
			// board gets three seconds to settle.
			s.Execute("wait 0.5");
			var specials = Enumerable.Range(0, Width * (int)Map.MapSize.y).Select(k => At(k / Width, k % Width))
				.Where(t => t != null && t.m_enumPropType != enumPROPTYPE.PropType_NULL && (t.m_strTag.StartsWith("elem6") || t.m_strTag == "elem_5")).ToList();
			// A plain three-in-a-row must leave no elem6 special.
			Assert.Equal(shape.special == "elem6" ? new string[0] : new[] { shape.special }, specials.Select(t => t.m_strTag));
			s.Execute("wait 3");
		}
	}

	[Fact]
	public void SwapsTheBoardRefuses()
	{
		var s = Play(5);
		Fill();
		// A piece in a net does not move.
		Put(4, 0, "elem7"); Put(4, 1, "elem7");
		Tile netted = Put(3, 2, "elem7");
		AssertNoMatch();
		Drag(s, 3, 2, 4, 2);
		s.Execute("wait 1");
		// The netted piece stays put and the refused swap costs nothing: 20 moves.
		Assert.Same(netted, At(3, 2));
		Assert.Equal(20, Moves);

		// While the board settles, a drag does nothing.
		Put(7, 0, "elem7"); Put(7, 1, "elem7"); Put(6, 2, "elem7");
		Put(1, 0, "elem6"); Put(1, 1, "elem6");
		Tile waiting = Put(2, 2, "elem6");
		AssertNoMatch();
		// The second drag comes while the first match still settles, so only one move is spent,
		// leaving 19.
		Drag(s, 6, 2, 7, 2);
		Drag(s, 2, 2, 1, 2);
		s.Execute("wait 2");
		Assert.Same(waiting, At(2, 2));
		Assert.Equal(19, Moves);
	}

	[Fact]
	public void TilesFallAlongTheirFlowsAndAroundWhatHoldsItsCell()
	{
		var s = Play(11);
		Fill();
		Tile balloon = At(3, 3);
		Assert.Equal("balloon", balloon.m_strTag);
		Tile[] matched = { Put(1, 2, "elem7"), Put(1, 4, "elem7"), Put(0, 3, "elem7") };
		Tile[] above = { At(2, 2), At(2, 3), At(2, 4) };
		AssertNoMatch();
		// Swapping (0, 3) up into (1, 3) matches columns 2 to 4 of row 1.
		Drag(s, 0, 3, 1, 3);
		s.Execute("wait 2");

		Assert.All(matched, t => Assert.True(t == null));
		// Down its own flow a piece falls straight; under the balloon, only from beside it.
		Assert.Equal(new[] { above[0], above[1], above[2] }, new[] { At(1, 2), At(1, 3), At(1, 4) });
		Assert.Same(balloon, At(3, 3));
		Assert.True(Full());
	}

	[Fact]
	public void ACascadeIsFoundWhenTheBoardFalls()
	{
		var s = Play(2);
		Fill(Pairs);
		// Dragging (2, 1) left completes rows 0 to 2 of column 0.
		Put(0, 0, "elem7"); Put(1, 0, "elem7"); Put(2, 1, "elem7");
		// Once column 0 falls, elem6 from row 3 lands at (0, 0) beside (0, 1) and (0, 2), making a
		// cascade the swap itself did not make.
		Tile[] cascade = { Put(3, 0, "elem6"), Put(0, 1, "elem6"), Put(0, 2, "elem6") };
		AssertNoMatch();
		Drag(s, 2, 1, 2, 0);
		s.Execute("wait 3");

		Assert.All(cascade, t => Assert.True(t == null));
		Assert.True(LevelDataMapUtil.instance.m_nTotalScore >= 6 * 6);
		Assert.Equal(23, Moves);
	}

	[Fact]
	public void ABoardWithNoMoveShuffles()
	{
		var s = Play(2);
		Fill(Deadlock);
		Tile tile1, tile2;
		Assert.False(SwapCookieUtil.isMatch3Enable(out tile1, out tile2, true));
		// The board is taken as 7 by 7: index k is row k / 7, column k % 7.
		var before = Enumerable.Range(0, 49).Select(k => At(k / 7, k % 7)).ToArray();
		Drag(s, 0, 0, 0, 1);
		s.Execute("wait 4");

		// The game's helpers are pointed at the map again before asking for a move.
		SodaUtil.InitTileMapInstance(Map);
		Assert.True(SwapCookieUtil.isMatch3Enable(out tile1, out tile2, true));
		Assert.True(Full());
		// At least one piece from before must now sit in a cell it did not hold before the
		// shuffle.
		Assert.Contains(before, t => t != null && At(t.m_nRow, t.m_nCol) == t && t != before[t.m_nRow * 7 + t.m_nCol]);
		Assert.Equal(24, Moves);
	}

	[Fact]
	public void TheScoreBarLightsTheStarsAtTheirScores()
	{
		var s = Play(2);
		Fill();
		// A score just under the test's range lets one match carry it past the first star.
		LevelDataMapUtil.instance.m_nTotalScore = 1390;
		Put(5, 0, "elem7"); Put(5, 1, "elem7"); Put(6, 2, "elem7");
		AssertNoMatch();
		Drag(s, 6, 2, 5, 2);
		s.Execute("wait 2");

		int score = LevelDataMapUtil.instance.m_nTotalScore;
		Assert.InRange(score, 1400, 2799);
		Assert.Equal(score / 4200f, Game.Find("Progress").GetComponent<Image>().fillAmount, 3);
		Transform stars = Game.Find("StarsContainer").transform;
		Assert.True(stars.GetChild(0).GetComponent<Animator>().GetBool("isShow"));
		Assert.False(stars.GetChild(1).GetComponent<Animator>().GetBool("isShow"));
		// The game's own star lookup must agree: one star.
		Assert.Equal(1, LevelDropParamLoader.getInstance().getStarByScore(2, score));
	}

	// ---- sub-levels and big boards ----

	[Fact]
	public void AFinishedSubLevelSlidesToTheNext()
	{
		var s = Play(3);
		TileMap first = Map;
		Fill();
		Put(1, 2, "elem7"); Put(1, 3, "elem7"); Put(2, 4, "elem7");
		AssertNoMatch();
		Drag(s, 2, 4, 1, 4);
		// Five seconds for the match, the goal and the slide to the next sub-level.
		s.Execute("wait 5");

		Assert.Equal(1, LevelDataMapUtil.instance.m_nCurMapIndex);
		// The next sub-level brings a new TileMap object.
		Assert.NotSame(first, Map);
		Assert.Equal(enumGameStatus.STATUS_RUNNING, Map.m_enumGameStatus);
		Assert.Equal("3", Game.Text("TargetCount"));
		Fill();
		Put(3, 0, "elem7"); Put(3, 1, "elem7"); Put(4, 2, "elem7");
		Drag(s, 4, 2, 3, 2);
		s.Execute("wait 1");
		Assert.Equal(24, Moves);
	}

	[Fact]
	public void AFinishedSubBoardPansToTheNext()
	{
		var s = Play(13);
		Assert.Equal(0, Map.m_nCurSubBoardIndex);
		Fill();
		// The horizontal special clears row 1, which finishes the first sub-board.
		Put(1, 4, "elem2_4H");
		Tap(s, 1, 4);
		s.Execute("wait 4");

		Assert.Equal(1, Map.m_nCurSubBoardIndex);
		// After the pan the map sits at (0, -4.5) and the window starts at row 9.
		Assert.Equal(new Vector2(0, -4.5f), (Vector2)Map.transform.position);
		Assert.Equal(9, Map.getSubBoardStartY());
		Assert.Equal("6", Game.Text("TargetCount"));
	}
}
