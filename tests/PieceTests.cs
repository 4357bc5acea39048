/*
 * Plays each goal piece on a real board. Some tests first write their own level layers through
 * Levels.Write, inside a using block. A test then fills the board and uses Put to place elements
 * so that one drag or tap makes a match. AssertNoMatch confirms nothing matched before the move.
 * The test then waits and reads the layers and the goal count. Play, Fill, Put, Drag, Tap, At,
 * TagAt, Full, Width and Steady come from PlayTests through using static, and cells are given as
 * (row, col).
 */
using System.Linq;
using SODA;
using UnityEngine;
using UnityStandIn;
using Xunit;
using static PlayTests;

/// <summary>Each goal piece as the board's rules have it, played by a drag or a tap, and its goal's count.</summary>
public class PieceTests
{
	/// <summary>
	/// Layer tiles are stored row-major, so (row, col) is index row * Width + col; on a 7-wide
	/// board, (4, 3) is 31.
	/// </summary>
	static Tile Cover(string layer, int row, int col) { return Map.m_dictTileLayers[layer].Tiles[row * Width + col]; }
	static string Count { get { return Game.Text("TargetCount"); } }
	/// <summary>
	/// Counts the layer's tiles that carry the tag, skipping null entries, which are empty cells.
	/// </summary>
	static int Covers(string layer, string tag) { return Map.m_dictTileLayers[layer].Tiles.Count(t => t != null && t.m_strTag == tag); }
	/// <summary>Rows of a level's elem layer with no match, "." at the cells given.</summary>
	internal static string[] Elems(int width, int height, params (int row, int col)[] holes)
	{
		// Each row is a space-joined line of cell tags. Steady picks the element for each cell,
		// and the listed holes are left as ".".
		return Enumerable.Range(0, height).Select(row => string.Join(" ", Enumerable.Range(0, width)
			.Select(col => holes.Contains((row, col)) ? "." : "elem" + Steady(row, col)))).ToArray();
	}
	internal static string[] Layer(int width, int height, string tag, params (int row, int col)[] cells)
	{
		// Same row format, with the tag at the listed cells and "." everywhere else.
		return Enumerable.Range(0, height).Select(row => string.Join(" ", Enumerable.Range(0, width)
			.Select(col => cells.Contains((row, col)) ? tag : "."))).ToArray();
	}

	[Fact]
	public void ARabbitOfTwoCellsIsFoundOnlyWhenBothIcesAreGone()
	{
		var s = Play(1);
		Fill();
		// Dragging (5, 3) up completes row 4 from column 1 to 3, over the ice at (4, 3). The
		// rabbit spans two cells, so with only that ice gone it stays at (3, 3) and the count
		// stays 2.
		Put(4, 1, "elem7"); Put(4, 2, "elem7"); Put(5, 3, "elem7");
		AssertNoMatch();
		Drag(s, 5, 3, 4, 3);
		s.Execute("wait 2");
		Assert.Null(Cover("ice", 4, 3));
		Assert.NotNull(Cover("bear", 3, 3));
		Assert.Equal("2", Count);

		Fill();
		Put(3, 1, "elem7"); Put(3, 2, "elem7"); Put(2, 3, "elem7");
		AssertNoMatch();
		// The second match clears the ice at (3, 3), so the rabbit is found and the count drops to
		// 1.
		Drag(s, 2, 3, 3, 3);
		s.Execute("wait 2");
		Assert.Null(Cover("bear", 3, 3));
		Assert.Equal("1", Count);
	}

	[Fact]
	public void IceOfTwoLayersTakesTwoHitsAndCountsOnce()
	{
		// Level 2 is rewritten as a plain 7 by 7 board with one two-layer ice at (0, 2).
		using (Levels.Write(2,
			("elem", Elems(7, 7)), ("ice", Layer(7, 7, "ice2", (0, 2)))))
		{
			var s = Play(2);
			Fill();
			Assert.Equal("ice2", Cover("ice", 0, 2).m_strTag);
			Put(0, 0, "elem7"); Put(0, 1, "elem7"); Put(1, 2, "elem7");
			AssertNoMatch();
			Drag(s, 1, 2, 0, 2);
			s.Execute("wait 2");
			// The first hit turns ice2 into ice1, and the second removes it for a single collect.
			Assert.Equal("ice1", Cover("ice", 0, 2).m_strTag);

			Fill();
			Put(0, 0, "elem7"); Put(0, 1, "elem7"); Put(1, 2, "elem7");
			AssertNoMatch();
			Drag(s, 1, 2, 0, 2);
			s.Execute("wait 2");
			Assert.Null(Cover("ice", 0, 2));
			Assert.Equal(1, LevelDataMapUtil.instance.m_targetInfoList[0].collectCount);
		}
	}

	[Fact]
	public void ABottleABlastHitsCountsAndRaisesTheSodaAndItsWater()
	{
		var s = Play(4);
		Fill();
		// The bottle sits on row 6, in the path of the line blast tapped at (6, 4).
		Put(6, 1, "elem1_bottle");
		int line = SodaUtil.getSodaLine();
		Water2DScript water = LevelDataMapUtil.instance.m_goSoda1.GetComponent<Water2DScript>();
		float top = water.m_fWaterTop;
		Put(6, 4, "elem2_4H");
		s.Execute("wait 1");
		Tap(s, 6, 4);
		s.Execute("wait 3");

		Assert.Equal("3", Count);
		// Hitting one bottle raises the soda line by one row and the water top by 1.
		Assert.Equal(line + 1, SodaUtil.getSodaLine());
		Assert.Equal(top + 1, water.m_fWaterTop);
	}

	[Fact]
	public void AMatchThroughANetFreesTheElementAndCounts()
	{
		var s = Play(5);
		Fill();
		// Put returns the placed tile, so the netted element can be followed after the board
		// settles.
		Tile netted = Put(3, 2, "elem7");
		Put(2, 2, "elem7"); Put(4, 1, "elem7");
		AssertNoMatch();
		Drag(s, 4, 1, 4, 2);
		s.Execute("wait 2");

		Assert.Null(Cover("net", 3, 2));
		// The netted element stays, free: the pieces above it go, and it falls.
		Assert.Same(netted, At(2, 2));
		// The count is compared with the nets still on the board rather than with a fixed number.
		Assert.Equal(Covers("net", "net").ToString(), Count);
	}

	[Fact]
	public void NetTerrainNotHitGrowsAtTheTurnsEnd()
	{
		var s = Play(8);
		Fill();
		Put(5, 0, "elem7"); Put(5, 1, "elem7"); Put(6, 2, "elem7");
		AssertNoMatch();
		Drag(s, 6, 2, 5, 2);
		s.Execute("wait 3");

		// The match touches no net terrain, so it spreads at the end of the turn; 7 cells are
		// expected, and the count with them.
		Assert.Equal(7, Covers("netTerrain", "netTerrain"));
		Assert.Equal("7", Count);
	}

	[Fact]
	public void ACookieOfTwoLayersNextToAMatchCrumblesToOne()
	{
		// Level 3 is rewritten with an empty cell at (0, 2) under a two-layer cookie, and the
		// count starts at 1.
		using (Levels.Write(3,
			("elem", Elems(7, 7, (0, 2))), ("cookie", Layer(7, 7, "cookie2", (0, 2)))))
		{
			var s = Play(3);
			Fill();
			Assert.Equal("1", Count);
			Put(1, 1, "elem7"); Put(1, 3, "elem7"); Put(2, 2, "elem7");
			AssertNoMatch();
			// The match on row 1 touches the cookie. Losing one layer leaves the count at 1, and
			// only the second match removes the cookie.
			Drag(s, 2, 2, 1, 2);
			s.Execute("wait 2");
			Assert.Equal("cookie1", Cover("cookie", 0, 2).m_strTag);
			Assert.Equal("1", Count);

			Fill();
			Put(1, 1, "elem7"); Put(1, 3, "elem7"); Put(2, 2, "elem7");
			AssertNoMatch();
			Drag(s, 2, 2, 1, 2);
			s.Execute("wait 2");
			Assert.Null(Cover("cookie", 0, 2));
		}
	}

	[Fact]
	public void ABalloonNextToAMatchPops()
	{
		var s = Play(11);
		Fill();
		// TagAt reads the element tag, so the balloon is an element itself at (3, 3), beside the
		// matched row 2.
		Assert.Equal("balloon", TagAt(3, 3));
		Put(2, 2, "elem7"); Put(2, 4, "elem7"); Put(1, 3, "elem7");
		AssertNoMatch();
		Drag(s, 1, 3, 2, 3);
		s.Execute("wait 2");

		Assert.NotEqual("balloon", TagAt(3, 3));
		Assert.Equal(1, LevelDataMapUtil.instance.m_targetInfoList[0].collectCount);
	}

	[Fact]
	public void ARainbowCakeNextToAMatchIsHit()
	{
		var s = Play(12);
		Fill();
		Tile cake = At(3, 2);
		Put(2, 1, "elem7"); Put(2, 3, "elem7"); Put(1, 2, "elem7");
		AssertNoMatch();
		Drag(s, 1, 2, 2, 2);
		s.Execute("wait 2");

		// Either the cake's tile was destroyed, which Unity's == compares as null, or its cell now
		// holds another tag.
		Assert.True(cake == null || TagAt(3, 2) != "rainbowcake");
		Assert.Equal("1", Count);
	}

	[Fact]
	public void BubblesABlastCrossesBurst()
	{
		var s = Play(15);
		Fill();
		// A line blast tapped at (4, 0) is expected to burst every bubble, six of them.
		Put(4, 0, "elem2_4H");
		s.Execute("wait 1");
		Tap(s, 4, 0);
		s.Execute("wait 3");

		Assert.Equal(0, Covers("bubble", "bubble"));
		Assert.Equal(6, LevelDataMapUtil.instance.m_targetInfoList[0].collectCount);
	}

	[Fact]
	public void AMatchOnJamSpreadsItOverTheMatch()
	{
		var s = Play(7);
		Fill();
		Assert.Null(Cover("jam", 3, 1));
		// Jam is checked absent at (3, 1) first, so the jam found there afterwards comes from the
		// match spreading over column 1, rows 2 to 4.
		Put(2, 1, "elem6"); Put(3, 1, "elem6"); Put(4, 0, "elem6");
		AssertNoMatch();
		Drag(s, 4, 0, 4, 1);
		s.Execute("wait 3");

		Assert.NotNull(Cover("jam", 3, 1));
		Assert.NotNull(Cover("jam", 4, 1));
		Assert.Equal(2, LevelDataMapUtil.instance.m_targetInfoList[0].collectCount);
	}

	[Fact]
	public void ANutFallsToTheBottomAndLeaves()
	{
		var s = Play(14);
		Fill();
		// The match on row 0 lets the nut leave the board, and its destroyed tile then compares
		// equal to null.
		Tile nut = Put(1, 1, "nut1");
		Put(0, 0, "elem7"); Put(0, 2, "elem7"); Put(0, 3, "elem7");
		AssertNoMatch();
		Drag(s, 0, 0, 0, 1);
		s.Execute("wait 3");

		Assert.True(nut == null);
		Assert.Equal(1, LevelDataMapUtil.instance.m_targetInfoList[0].collectCount);
	}

	[Fact]
	public void BlackCocNotHitGrowsAtTheTurnsEnd()
	{
		var s = Play(9);
		Fill();
		Put(5, 0, "elem7"); Put(5, 1, "elem7"); Put(6, 2, "elem7");
		AssertNoMatch();
		Drag(s, 6, 2, 5, 2);
		s.Execute("wait 3");

		// As with net terrain, black coc that is not hit grows at the end of the turn; 5 are
		// expected, matching the count.
		Assert.Equal(5, Covers("coc", "blackcoc"));
		Assert.Equal("5", Count);
	}

	[Fact]
	public void AWheelTurnsItsFourPiecesAtTheTurnsEnd()
	{
		using (Levels.Write(2, ("elem", Elems(7, 7)), ("wheel", Layer(7, 7, "wheel", (4, 3))), ("ice", Layer(7, 7, "ice1", (6, 0)))))
		{
			var s = Play(2);
			Fill();
			// The four cells of the square starting at the wheel, listed in order around it.
			Tile[] square = { At(4, 3), At(4, 4), At(5, 4), At(5, 3) };
			Put(0, 0, "elem7"); Put(0, 1, "elem7"); Put(1, 2, "elem7");
			AssertNoMatch();
			Drag(s, 1, 2, 0, 2);
			s.Execute("wait 3");

			// Each cell takes the piece from the cell before it in that list; (4, 3) gets the
			// piece from (5, 3), and the piece from (4, 3) moves to (4, 4).
			Assert.Equal(new[] { square[3], square[0], square[1], square[2] }, new[] { At(4, 3), At(4, 4), At(5, 4), At(5, 3) });
			// The moved piece's transform must stand at its new cell's world position, not only in
			// its new slot.
			Assert.Equal((Vector2)SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(4, 4)), (Vector2)square[0].transform.position);
		}
	}

	[Fact]
	public void APretzelStopsALineBlastAndGoes()
	{
		var s = Play(2);
		Fill();
		Tile pretzel = Put(3, 3, "pretzel");
		Tile[] beyond = { At(3, 4), At(3, 5), At(3, 6) };
		// The pretzel at (3, 3) lies on the line of the blast tapped at (3, 0), and the three
		// pieces past it must keep their places.
		Put(3, 0, "elem2_4H");
		s.Execute("wait 1");
		Tap(s, 3, 0);
		s.Execute("wait 3");

		Assert.True(pretzel == null);
		Assert.Equal(beyond, new[] { At(3, 4), At(3, 5), At(3, 6) });
	}

	[Fact]
	public void PiecesFallAlongAFlowThatCrossesColumns()
	{
		// A flow down column 1 to row 4, on from row 2 of column 5; every other cell in its column's flow, from
		// the top row down.
		string[] dir = Enumerable.Range(0, 7).Select(row => string.Join(" ", Enumerable.Range(0, 7).Select(col =>
			col == 1 && row >= 4 ? "dir8@" + (6 - row) : col == 5 && row <= 2 ? "dir8@" + (5 - row)
			: col == 1 ? "dir2@" + (3 - row) : col == 5 ? "dir6@" + (6 - row) : "dir" + (col + 1) + "@" + (6 - row)))).ToArray();
		using (Levels.Write(2, ("elem", Elems(7, 7)), ("ice", Layer(7, 7, "ice1", (6, 0))), ("dir", dir)))
		{
			var s = Play(2);
			Fill();
			// After the match clears column 5, rows 0 to 2, these three pieces are expected at
			// those cells in the same order, carried there by the flow.
			Tile[] above = { At(4, 1), At(5, 1), At(6, 1) };
			Tile stays = At(3, 5);
			Put(0, 5, "elem7"); Put(1, 5, "elem7"); Put(2, 4, "elem7");
			AssertNoMatch();
			Drag(s, 2, 4, 2, 5);
			s.Execute("wait 3");

			Assert.Equal(above, new[] { At(0, 5), At(1, 5), At(2, 5) });
			// Column 5 from row 3 upward is not part of the flow into the cleared cells, so its
			// piece stays.
			Assert.Same(stays, At(3, 5));
			// Full() requires that no cell is left empty after the falls.
			Assert.True(Full());
		}
	}

	[Fact]
	public void NewPiecesComeInThroughAPortalExitAndTurnDownItsFlow()
	{
		// Column 5 is fed from the top right cell, a portal exit, whose flow turns left into it; column 6 starts a row lower.
		string[] dir = Enumerable.Range(0, 7).Select(row => string.Join(" ", Enumerable.Range(0, 7).Select(col =>
			row == 6 && col == 6 ? "dir6" : col == 5 ? "dir6@" + (7 - row) : col == 6 ? "dir7@" + (5 - row) : "dir" + (col + 1) + "@" + (6 - row)))).ToArray();
		using (Levels.Write(2, ("elem", Elems(7, 7)), ("ice", Layer(7, 7, "ice1", (6, 0))), ("dir", dir), ("portal", Layer(7, 7, "portalOut", (6, 6)))))
		{
			var s = Play(2);
			Fill();
			Put(0, 5, "elem7"); Put(1, 5, "elem7"); Put(2, 4, "elem7");
			AssertNoMatch();
			// These are the tiles present before the move, kept so the new pieces can be told
			// apart.
			var old = Map.m_dictTileLayers["elem"].Tiles.Where(t => t != null).ToList();
			Drag(s, 2, 4, 2, 5);
			Vector2 exit = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(6, 6));
			var seen = new System.Collections.Generic.List<Vector2>();
			// Runs 90 frames one at a time and records every new piece's position each frame, so
			// the path is checked and not only where the pieces end.
			for (int i = 0; i < 90; i++)
			{
				Engine.Step(Session.FrameTime);
				seen.AddRange(Map.m_dictTileLayers["elem"].Tiles.Where(t => t != null && !old.Contains(t)).Select(t => (Vector2)t.transform.position));
			}

			// They enter from above the exit, not from beside it along the flow, and go on left and down column 5.
			Assert.Contains(seen, p => p.x == exit.x && p.y > exit.y);
			// No new piece is ever to the right of the exit's column.
			Assert.DoesNotContain(seen, p => p.x > exit.x);
			// Cells (5, 5) and (6, 5) must hold new pieces after the fall.
			Assert.DoesNotContain(At(5, 5), old);
			Assert.DoesNotContain(At(6, 5), old);
		}
	}

	[Fact]
	public void AMatchNextToAnElementBearFreesItAndItsCellFills()
	{
		var s = Play(10);
		Fill();
		Assert.NotNull(Cover("elemBear", 4, 1));
		// The element bear covers (4, 1), and no element is in that cell.
		Assert.Null(At(4, 1));
		Put(3, 0, "elem7"); Put(3, 2, "elem7"); Put(2, 1, "elem7");
		AssertNoMatch();
		Drag(s, 2, 1, 3, 1);
		s.Execute("wait 3");

		Assert.Null(Cover("elemBear", 4, 1));
		// Once the bear is freed, its cell fills and the count drops to 2.
		Assert.NotNull(At(4, 1));
		Assert.Equal("2", Count);
	}
}
