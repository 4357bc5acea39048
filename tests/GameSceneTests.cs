/*
 * Checks the game scene that the map's start panel or Levels.Play loads: the board, the goal, move
 * and title texts, the boosters, sliding between sub-levels, panning on a big board, the fallback
 * for climb and missing levels, the in-game settings, and the loader's rules. Several tests
 * rewrite a level's file with Levels.Write inside a using block, so the original bytes come back
 * when the block ends. HasMatch runs the map through SodaUtil's init and then asks SwapCookieUtil
 * for chains, so a starting board that already holds a match can be detected.
 */
using System.IO;
using System.Linq;
using SODA;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

public class GameSceneTests
{
	static LevelDataMapUtil Level { get { return LevelDataMapUtil.instance; } }

	/// <summary>
	/// True when any elem tile with a non-empty same-kind tag is in a row or column chain of at
	/// least 3. Null cells and tiles without a kind are skipped. Each chain call gets its own new
	/// list.
	/// </summary>
	static bool HasMatch(TileMap map)
	{
		SodaUtil.InitTileMapInstance(map);
		return map.m_dictTileLayers["elem"].Tiles.Where(t => t != null && t.m_strSamekindSubTag != "")
			.Any(t => SwapCookieUtil.getHorizontalChain(t, new System.Collections.Generic.List<Tile>()) >= 3
				|| SwapCookieUtil.getVerticalChain(t, new System.Collections.Generic.List<Tile>()) >= 3);
	}

	[Fact]
	public void StartPanelStartsTheLevelWithItsBoardGoalsAndPreview()
	{
		var s = Game.Map(() => DBHandler.instance.dailyReward = true);
		s.Execute("click Child0(Clone)");
		// The start click and the 4-second wait are joined, so texts set during the preview are
		// included in what is checked.
		string shown = s.Execute("call OnStartClicked") + s.Execute("wait 4");
		Assert.Contains("scene GameScene", shown);

		Assert.Equal(1, Level.m_nLevelID);
		TileMap map = Level.m_curTileMap;
		Tile[] elems = map.m_dictTileLayers["elem"].Tiles;
		// Every cell of level 1's elem layer holds a tile.
		Assert.All(Enumerable.Range(0, elems.Length), i => Assert.NotNull(elems[i]));
		Assert.False(HasMatch(map));
		Assert.Contains("gameTargetPrefab(Clone)/TargetCount = 2", shown);
		// Level 1 shows 2 rabbit targets, 22 moves and three stars.
		Assert.Contains("MoveCount = 22", shown);
		Assert.Contains("LevelTitle = Level 1", shown);
		Assert.Contains("singleTargetPrefab(Clone)/tagetCountText = 2", shown);
		Assert.Equal("rabbit_target", Game.Find("targetContainer/gameTargetPrefab(Clone)").GetComponent<Image>().sprite.name);
		Assert.Equal("background1", Game.Script<GameSceneUIScript>().backImage.sprite.name);
		Assert.Equal(3, Game.Find("StarsContainer").transform.childCount);
		// No booster is unlocked on level 1.
		Assert.All(Game.Find("gameItemContainer").transform.Cast<Transform>(), t => Assert.False(t.gameObject.activeSelf));
	}

	[Fact]
	public void BoostersShowOnceUnlocked()
	{
		Levels.Play(12);
		// On level 12 the first two booster slots are unlocked and the third is not.
		Assert.Equal(new[] { true, true, false }, Game.Find("gameItemContainer").transform.Cast<Transform>().Select(t => t.gameObject.activeSelf));
	}

	[Fact]
	public void SubLevelsSlideBeforePlayStartsOnTheFirst()
	{
		// After 1.5 s the sub-level slide is still running and no moves have been given; 4 s later
		// the preview is over, play is on "Tile Map", and the moves come from level 3's drop
		// parameters.
		var s = Levels.Play(3, 1.5f);
		Assert.True(Level.m_bSwitchSubLevelFlag);
		Assert.Equal(0, Level.m_nCurMoves);
		s.Execute("wait 4");
		Assert.False(Level.m_bPreviewMultiMapFlag);
		Assert.Same(Level.transform.Find("Tile Map").GetComponent<TileMap>(), Level.m_curTileMap);
		Assert.Equal(LevelDropParamLoader.getInstance().getDropParamByLevelID(3).nMoves, Level.m_nCurMoves);
		// The goal counts every sub-level's cookies.
		int cookies = Level.GetComponentsInChildren<TileMap>().Concat(new[] { Level.transform.Find("Tile Map1").GetComponent<TileMap>() }).Distinct()
			.Sum(m => m.m_dictTileLayers["cookie"].Tiles.Count(t => t != null));
		Assert.Equal(cookies, Level.m_targetInfoList.Single().targetCount);
	}

	[Fact]
	public void BigBoardPansToItsFirstSubBoard()
	{
		// Two seconds in, the big board is still panning; Engine.Run(6) lets it finish on
		// sub-board 0 at a new position.
		Levels.Play(13, 2);
		Assert.True(Level.m_bBigBoardFlag);
		Assert.True(Level.m_curTileMap.m_bBigBoardMovingFlag);
		Vector3 start = Level.m_curTileMap.transform.position;
		Engine.Run(6);
		Assert.False(Level.m_curTileMap.m_bBigBoardMovingFlag);
		Assert.NotEqual(start, Level.m_curTileMap.transform.position);
		Assert.Equal(0, Level.m_curTileMap.m_nCurSubBoardIndex);

		// A single sub-board has nowhere to pan: play starts on it.
		using (Levels.Write(13, ("elem", PieceTests.Elems(9, 12)), ("ice", PieceTests.Layer(9, 12, "ice1", (8, 4))),
			("boardNum", PieceTests.Layer(9, 12, "board0", (7, 4)))))
		{
			Levels.Play(13, 6);
			Assert.False(Level.m_curTileMap.m_bBigBoardMovingFlag);
			// With a single sub-board, play starts at (0, -1.5) with that sub-board starting at
			// row 3, and no pan happens.
			Assert.Equal(new Vector2(0, -1.5f), (Vector2)Level.m_curTileMap.transform.position);
			Assert.Equal(3, Level.m_curTileMap.getSubBoardStartY());
		}
		// With no sub-board and no nut to follow, the scene still starts, on the top window.
		using (Levels.Write(13, ("elem", PieceTests.Elems(9, 12)), ("ice", PieceTests.Layer(9, 12, "ice1", (8, 4))),
			("boardNum", PieceTests.Layer(9, 12, "board0"))))
		{
			Levels.Play(13, 2);
			// Here the boardNum layer marks no cell; the level still shows 26 moves and opens on
			// the window starting at row 0.
			Assert.Equal("26", Game.Text("MoveCount"));
			Assert.Equal(0, Level.m_curTileMap.m_gridSubBoardStart.nRow);
		}
	}

	[Fact]
	public void ClimbLevelsLoadFromTheirFolderAndMissingLevelsFallBack()
	{
		// Climb level 905 keeps its id but is titled "Level 1"; a level past
		// Config.MAX_LEVEL_COUNT loads level 1 instead.
		var s = Levels.Play(905, 1);
		Assert.Equal(905, Level.m_nLevelID);
		Assert.Equal("Level 1", Game.Text("LevelTitle"));

		Levels.Play(Config.MAX_LEVEL_COUNT + 1, 1);
		Assert.Equal(1, Level.m_nLevelID);
	}

	[Fact]
	public void InGameSettingsToggleAndQuitAsks()
	{
		var s = Levels.Play(2);
		// Each toggle is clicked once and both settings end up off, so a fresh game starts with
		// sound and music on.
		s.Execute("call GameSceneUIScript.OnSoundClicked");
		s.Execute("call GameSceneUIScript.OnMusicClicked");
		Assert.False(DBHandler.instance.soundOn);
		Assert.False(DBHandler.instance.musicOn);
		Assert.Contains("panels QuitPanelScript", s.Execute("call GameSceneUIScript.OnQuitClicked"));
		// The short wait lets the quit panel fill in its description before the text is read.
		Assert.Contains("Leave the level?", s.Execute("wait 0.1") + Game.Text("descriptionText"));
		Assert.Contains("scene SelectLevelScene", s.Execute("call OnLeaveClicked"));
	}

	[Fact]
	public void LoaderRules()
	{
		// Prop types come from the tags' suffixes; cells without a dir tile flow down their column.
		using (Levels.Write(2,
			("elem", new[] { "elem1_4H elem2_4V elem3_T", "elem4_fish elem_5 .", ". . ." }),
			("dir", new[] { ". . .", ". . .", ". . dir1" })))
		{
			// Tiles are stored row by row, so the first five cells are row 0 columns 0-2, then row
			// 1 columns 0-1, the five suffixed tags in the order written.
			Levels.Play(2, 1);
			Tile[] elems = Level.m_curTileMap.m_dictTileLayers["elem"].Tiles;
			Assert.Equal(new[] { enumPROPTYPE.PropType_4H, enumPROPTYPE.PropType_4V, enumPROPTYPE.PropType_T, enumPROPTYPE.PropType_FISH, enumPROPTYPE.PropType_5 },
				elems.Take(5).Select(t => t.m_enumPropType));
			var dirs = Level.m_curTileMap.m_dictTilesDir;
			// Only one dir tile is authored, yet the 3-wide board yields the three keys dir1 to
			// dir3.
			Assert.Equal(new[] { "dir1", "dir2", "dir3" }, dirs.Keys.OrderBy(k => k));
			// dir1 holds its own column and the authored dir1 cell at column 2, higher column first at equal fall index.
			Assert.Equal(new[] { 2, 0, 0, 0 }, dirs["dir1"].Select(t => t.m_nCol));
		}
	}
}
