/*
 * Static helpers for a grid-based match game board, all working on the one TileMap stored in
 * m_tileMapInstance, which InitTileMapInstance must set before any other call. Every grid cell is
 * addressed by the key row * MapSize.x + col. Each layer (elem, coc, ice, net, soda, dir and
 * others) is a TileLayer whose Tiles array is indexed by that key and is fetched through
 * getLayerByName. Cells are chained by dir tags into ordered lists in m_dictTilesDir; getDirIndex,
 * getPreDirKey, getNextDirKey and getGridDropDir read those chains to decide which way tiles fall,
 * and the drop, refill and soda routines build on them. Tiles are created from tile sets by
 * getTileByTag and getRandomTile, and props fire through useProp, which hits cells via
 * useRemovePropInKey and markTileNeedRemove and chains LeanTween callbacks for the animations,
 * while other routines grow coc and netTerrain, move gingermen, shuffle tiles, pick targets for
 * the fish prop and turn leftover moves into props.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using SODA;


namespace SODA
{
    public class SodaUtil
    {
        /// <summary>
        /// Shared board that every method here reads. It stays null until InitTileMapInstance runs,
        /// so any call made before that throws on its first member access.
        /// </summary>
        public static TileMap m_tileMapInstance = null;
        public static int m_sCurUsedGOindex = 0;
        /// <summary>
        /// Base duration in seconds for the prop5 sequence. useProp delays the prop's stable flag
        /// by this value and scales the prop over this plus 0.1. The lightning and energy effects
        /// are removed after this plus 0.2, which is 1.4 s at the default 1.2.
        /// </summary>
        public static float m_fProp5Time = 1.2f;
        // -------------fixed the pos ... not cool but work -----------
        private static float m_fFixedOffsetX = 0.0f;
        /// <summary>
        /// Both offsets are added to half the map size whenever Config.EDITOR_FLAG is false, in
        /// IsInTileMap, TransformPositionToGridIndex and GetGridIndexPosInWorldSpace. All three
        /// therefore shift the grid by the same amount and stay inverse to each other. With these
        /// values the grid sits 0.5 lower on y and is not shifted on x.
        /// </summary>
        private static float m_fFixedOffsetY = 0.5f;
        
        /// <summary>
        /// Must run once the TileMap exists and before any other SodaUtil call. A later call
        /// replaces the map that every method uses.
        /// </summary>
        public static void InitTileMapInstance(TileMap tileMap)
        {
            m_tileMapInstance = tileMap;
        }

        /// <summary>
        /// Widens the point to a Vector3 with z = 0 and defers to the Vector3 overload, which
        /// ignores z.
        /// </summary>
        public static bool IsInTileMap(Vector2 pos)
        {
            var v3pos = new Vector3(pos.x, pos.y, 0.0f);
            return IsInTileMap(v3pos);
        }

        // Checks whether the position is inside the tilemap
        public static bool IsInTileMap(Vector3 pos)
        {
            var offsetX = 0.0f;
            var offsetY = 0.0f;
            var startX = 0.0f;
            var endX = 0.0f;
            var startY = 0.0f;
            var endY = 0.0f;

            

			// Big-board case: the bounds are a fixed 9 by 9 block around the world origin and
			// ignore both MapSize and the map's transform. With TileSize 1, offsetX = 4.5 and
			// offsetY = 5.0, so x must lie in [-4.5, 4.5] and y in [-5.0, 4.0]; points on the
			// edges count as inside.
			if (Config.EDITOR_FLAG == false && m_tileMapInstance.m_bBigBoardFlag)
			{
				offsetX = 9 / 2.0f + m_fFixedOffsetX;
				offsetY = 9 / 2.0f + m_fFixedOffsetY;

                var StartPosX = 0.0f;
				var StartPosY = 0.0f;

				startX = StartPosX - offsetX; //-4.5f; 
				endX = startX + 9 * m_tileMapInstance.TileSize.x;
				startY = StartPosY - offsetY; 
				endY = startY + 9 * m_tileMapInstance.TileSize.y;

				return pos.x >= startX && pos.x <= endX && pos.y >= startY && pos.y <= endY;

			}
			else
			{
				// In editor mode both offsets stay 0, so the rectangle starts at the map's
				// transform position. Otherwise it is shifted by half the map size plus the fixed
				// offsets, matching TransformPositionToGridIndex.
				if (Config.EDITOR_FLAG == false)
				{
					offsetX = m_tileMapInstance.MapSize.x / 2.0f + m_fFixedOffsetX;
					offsetY = m_tileMapInstance.MapSize.y / 2.0f + m_fFixedOffsetY;
				}

				startX = m_tileMapInstance.transform.position.x - offsetX;
				endX = startX + m_tileMapInstance.MapSize.x * m_tileMapInstance.TileSize.x;
				startY = m_tileMapInstance.transform.position.y - offsetY;
				endY = startY + m_tileMapInstance.MapSize.y * m_tileMapInstance.TileSize.y;

				return pos.x >= startX && pos.x <= endX && pos.y >= startY && pos.y <= endY;
			}
		}

        //-- Converts world position into local grid index
        public static Vector2 TransformPositionToGridIndex(Vector2 position)
        {
            var offsetX = 0.0f;
            var offsetY = 0.0f;

		    // Uses the same offsets as GetGridIndexPosInWorldSpace, so a cell centre converts back
		    // to its own index.
		    if (Config.EDITOR_FLAG == false)
		    {
				offsetX = m_tileMapInstance.MapSize.x / 2.0f + m_fFixedOffsetX;
				offsetY = m_tileMapInstance.MapSize.y / 2.0f + m_fFixedOffsetY;
			}

			// The int cast truncates toward zero. Example with a 9 by 9 map, TileSize 1, transform
			// at the origin and Config.EDITOR_FLAG false (offsets 4.5 and 5.0): position (0.2,
			// 0.1) gives 4.7 → 4 and 5.1 → 5, so column 4, row 5. x is the column and y the row.
			var gridIndex = new Vector2(
                (int)(((position.x - m_tileMapInstance.transform.position.x + offsetX) / (m_tileMapInstance.TileSize.x)))
                    , (int)(((position.y - m_tileMapInstance.transform.position.y + offsetY) / (m_tileMapInstance.TileSize.y))));
            // Positions off the board are not rejected: truncation and this clamp both pull them
            // onto the nearest edge cell. Callers that need to know whether a point is on the
            // board must call IsInTileMap first.
            return ClampGridIndex(gridIndex);
        }

        /// <summary>
        /// Drops z and converts through the Vector2 overload.
        /// </summary>
        public static Vector2 TransformPositionToGridIndex(Vector3 position)
        {
            var transformedPos = new Vector2(position.x, position.y);
            return TransformPositionToGridIndex(transformedPos);
        }

        /// <summary>
        /// Limits x to [0, MapSize.x - 1] and y to [0, MapSize.y - 1] and truncates both to whole
        /// numbers. On a 9 by 9 map, (-2, 12) becomes (0, 8).
        /// </summary>
        public static Vector2 ClampGridIndex(Vector2 gridIndex)
        {
            return new Vector2((int)(Mathf.Clamp(gridIndex.x, 0.0f, m_tileMapInstance.MapSize.x - 1))
                , (int)(Mathf.Clamp(gridIndex.y, 0.0f, m_tileMapInstance.MapSize.y - 1)));                                  
        }
        /// <summary>
        /// Inverse of TransformPositionToGridIndex. gridIndex.x is the column and gridIndex.y the
        /// row, and the result is the centre of that cell in world space.
        /// </summary>
        public static Vector2 GetGridIndexPosInWorldSpace(Vector2 gridIndex)
        {
            var pos = new Vector2(gridIndex.x * m_tileMapInstance.TileSize.x, gridIndex.y * m_tileMapInstance.TileSize.y);
            // Half a tile is added so the point is the cell centre rather than its corner.
            pos += new Vector2(0.5f * m_tileMapInstance.TileSize.x, 0.5f * m_tileMapInstance.TileSize.y);

            var offsetX = 0.0f;
            var offsetY = 0.0f;

		    if (Config.EDITOR_FLAG == false)
		    {
				offsetX = m_tileMapInstance.MapSize.x / 2.0f + m_fFixedOffsetX;
                offsetY = m_tileMapInstance.MapSize.y / 2.0f + m_fFixedOffsetY;
            }

			// Example with the 9 by 9 setup above: column 4 gives 4.5 - 4.5 = 0.0 and row 5 gives
			// 5.5 - 5.0 = 0.5. TransformPositionToGridIndex maps (0.0, 0.5) back to column 4, row
			// 5.
			pos += new Vector2(m_tileMapInstance.transform.position.x - offsetX, m_tileMapInstance.transform.position.y - offsetY);
            return pos;
        }

        /// <summary>
        /// True only when the meta layer holds a tile tagged exactly "meta2" at this cell; a
        /// missing meta layer or an empty cell gives false. Unlike isMetaGrid it does not
        /// range-check the key, so row and col must be on the board.
        /// </summary>
        public static bool isMeta2Grid(int row, int col)
        {
            TileLayer metaLayer = getLayerByName("meta");
            if(metaLayer == null)
            {
                return false;
            }
            
            int nKey = (int)(m_tileMapInstance.MapSize.x * row + col);
            Tile metalTile = metaLayer.Tiles[nKey];
            if(metalTile != null)
            {
                if(metalTile.m_strTag == "meta2")
                {
                    return true;
                }
            }
            return false;
        }

		/// <summary>
		/// True when any of the net, netTerrain or trans layers has a tile at the key. None of the
		/// three layers is null-checked, so all must exist.
		/// </summary>
		public static bool isNetTileKey(int nKey)
		{
			TileLayer layerNet = getLayerByName("net");
			TileLayer layerNetTerrain = getLayerByName("netTerrain");
			TileLayer layerTrans = getLayerByName("trans");
			var netTile = layerNet.Tiles[nKey];
			var netTerrainTile = layerNetTerrain.Tiles[nKey];
			var transTile = layerTrans.Tiles[nKey];
			if (netTile != null || netTerrainTile != null || transTile != null)
			{
				return true;
			}
			return false;
		}

        /// <summary>
        /// Looks up a layer by name. When Config.EDITOR_FLAG is false it reads the map's
        /// m_dictTileLayers dictionary. Otherwise it scans TileLayers in order and matches each
        /// layer GameObject's name, so the first layer with that name wins. An unknown name returns
        /// null either way, and many callers below index the result without checking.
        /// </summary>
        public static TileLayer getLayerByName(string strLayerName)
        {
            if (!Config.EDITOR_FLAG)
            {
				bool bContain = m_tileMapInstance.m_dictTileLayers.ContainsKey(strLayerName);
                if (bContain)
                {
                    return m_tileMapInstance.m_dictTileLayers[strLayerName];
                }
            }
            else
            {
                // editor time
                
                for (int i = 0; i < m_tileMapInstance.TileLayers.Count; i++)
                {
                    if (strLayerName == m_tileMapInstance.TileLayers[i].gameObject.name)
                    {
                        return m_tileMapInstance.TileLayers[i];
                    }
                }
            }
            

            return null;
        }

        /// <summary>
        /// True when the meta layer holds any tile at the cell, whatever its tag, so it covers both
        /// meta and meta2 cells.
        /// </summary>
        public static bool isMetaGrid(int nRow, int nCol)
        {
            TileLayer metaLayer = getLayerByName("meta");
            if (metaLayer == null)
            {
                return false;
            }

            int nKey = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
			// The key is range-checked only as a flat index. A col past the right edge still maps
			// onto the next row: (row 0, col 9) on a 9-wide map gives key 9, which is row 1, col
			// 0.
			if (nKey < 0 || nKey >= metaLayer.Tiles.Length) {
				return false;
			}
            var metalTile = metaLayer.Tiles[nKey];
            if (metalTile == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when the cell needs a new element. It must not be a meta cell, the elem layer must
        /// exist and be empty there, and no elemBear, coc or cookie tile may occupy it.
        /// </summary>
        public static bool isNeedFillGrid(int nRow, int nCol)
        {
            if (isMetaGrid(nRow, nCol))
            {
                return false;
            }

            TileLayer elemLayer = getLayerByName("elem");
            if (elemLayer == null)
            {
                return false;
            }

            int nKey = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
			if (nKey < 0 || nKey >= elemLayer.Tiles.Length) {
				return false;
			}
            var elemTile = elemLayer.Tiles[nKey];
            if( elemTile != null)
            {
                return false;
            }
			// These three layers are indexed without null checks, so they must exist once this
			// point is reached.
			TileLayer elemBearLayer = getLayerByName("elemBear");
			TileLayer cocLayer = getLayerByName("coc");
			TileLayer cookieLayer = getLayerByName("cookie");
			var bearTile = elemBearLayer.Tiles[nKey];
			var cocTile = cocLayer.Tiles[nKey];
			var cookieTile = cookieLayer.Tiles[nKey];
			if (bearTile != null || cocTile != null || cookieTile != null)
			{
				return false;
			}
			return true;
        }

        /// <summary>
        /// Creates a random prop tile through getTileByTag and returns its tag through strElemType.
        /// Both draws use the integer Random.Range, whose upper bound is exclusive, so each yields
        /// 1 to 5 and the default case is not reached.
        /// </summary>
        public static Tile getRandomPropTile(out string strElemType)
        {
			strElemType = string.Empty;

			// Colour part of the tag: "elem1" to "elem5".
			var elemIndex = UnityEngine.Random.Range(1, 6);
			var elemText = String.Format("elem{0}", elemIndex);

			var rand = UnityEngine.Random.Range(1, 6);
			enumPROPTYPE enumType = enumPROPTYPE.PropType_NULL;
			switch (rand)
			{
				case 1:
					strElemType = elemText + "_fish";
					enumType = enumPROPTYPE.PropType_FISH;
					break;
				case 2:
					strElemType = elemText + "_4V";
					enumType = enumPROPTYPE.PropType_4V;
					break;
				case 3:
					strElemType = elemText + "_4H";
					enumType = enumPROPTYPE.PropType_4H;
					break;
				case 4:
					strElemType = elemText + "_T";
					enumType = enumPROPTYPE.PropType_T;
					break;
				// Prop type 5 uses the single tag "elem_5" and ignores the colour draw.
				case 5:
					strElemType = "elem_5";
					enumType = enumPROPTYPE.PropType_5;
					break;
				default:
					break;
			}

			CookieLog.Log("getRandomPropTile:  -- " + strElemType);

			// getTileByTag returns null for a tag that is not in the tile set, and the next line
			// assumes a tile came back. Every tag built above must therefore exist in the tile
			// set.
			var tile = getTileByTag(strElemType);
			tile.m_enumPropType = enumType;
            return tile;            
        }

		/// <summary>
		/// Tries to make a nut tile for column nCol. It returns false with a null tile when any
		/// elem tile in that column already has a tag containing "nut", or when the level's nut
		/// caps are reached. On success it also counts the nut on the map.
		/// </summary>
		public static bool getRandomNutTile(out Tile randomTile, int nCol)
		{
			bool isPileUp = false;
			TileLayer layerElem = getLayerByName("elem");
			// Scans every row of the column, so only one nut can be in a column at a time.
			for (var row = 0; row < m_tileMapInstance.MapSize.y; row++)
			{
				var pileUpKey = (int)(m_tileMapInstance.MapSize.x * row + nCol);
				var tile = layerElem.Tiles[pileUpKey];
				if (tile == null)
				{
					continue;
				}
				if (tile.m_strTag.Contains("nut"))
				{
					isPileUp = true;
					break;
				}
			}
			if (isPileUp)
			{
				randomTile = null;
				return false;
			}

			int nRandom = UnityEngine.Random.Range(0, 100);
			string strNut = string.Empty;
			int nCurNuts = 0;
			int nMaxNuts = 0;
			// Random.Range(0, 100) yields 0 to 99. "nut1" is chosen for 51 to 99 (49 values) and
			// "nut2" for 0 to 50 (51 values).
			if (nRandom > 50)
			{
				strNut = "nut1";
			}
			else
			{
				strNut = "nut2";
			}
			// Two caps apply. The number already spawned this level must be below the level's
			// refresh value for that nut, and also below getRestTargetNum for it. For example,
			// with 2 spawned, a refresh value of 5 and a rest target of 2, no nut is made.
			nCurNuts = m_tileMapInstance.getCurLevelNuts(strNut);
			nMaxNuts = Util.getRefreshNutValue(LevelDataMapUtil.instance.m_nLevelID, strNut);
			if (nCurNuts < nMaxNuts)
			{
				var nCurRestNutNum = LevelDataMapUtil.instance.getRestTargetNum(strNut);
				if (nCurNuts < nCurRestNutNum )
				{
					randomTile = getTileByTag(strNut);
					// The count is raised only when a tile is actually returned, so a failed
					// attempt leaves it unchanged.
					m_tileMapInstance.addCurLevelNuts(strNut);
					return true;
				}
			}
			
			randomTile = null;
			return false;
		}

        /// <summary>
        /// Builds a new random drop tile under the elem layer and returns it, with its tag in
        /// strElemType. It returns null when tile set 0 is missing or empty, or when no drop data
        /// comes back. The tile sits at the centre of cell (0, 0), labelled row 0, col 0, and is
        /// not stored in the layer's Tiles; callers set its cell, position and layer entry.
        /// </summary>
        public static Tile getRandomTile(out string strElemType)
        {
            strElemType = string.Empty;
            var row = 0;
            var col = 0;
			if (LevelDataMapUtil.instance.m_tileSetManager.TileSets.Count == 0) {
				return null;
			}
            TileSet tileSet = LevelDataMapUtil.instance.m_tileSetManager.TileSets[0];
            var tileCount = tileSet.TileList.Count;
			if (tileCount == 0) {
				return null;
			}

            bool bProbFlag = true;
            // The drop-probability table is used only while the game status is STATUS_RUNNING. In
            // any other status getRandomDropTileData is called with the flag off.
            if(m_tileMapInstance.m_enumGameStatus != enumGameStatus.STATUS_RUNNING)
            {
                bProbFlag = false;
            }
            TileData tileData = LevelDataMapUtil.instance.m_tileSetManager.getRandomDropTileData(bProbFlag);
            if(tileData == null)
            {
                return null;
            }
            strElemType = tileData.Tag;
            TileLayer layerElem = getLayerByName("elem");
            var key = (int)(m_tileMapInstance.MapSize.x * row + col);
            var pos = GetGridIndexPosInWorldSpace(new Vector2(col, row));
            // The layer stores alpha as 0 to 255, which is converted to the 0 to 1 range a Color
            // expects. getNewTile returns null for data without a sprite, and the following lines
            // assume a GameObject came back.
            var go = getNewTile(new Vector3(pos.x, pos.y, 0.0f), tileData, layerElem.Alpha / 255.0f, layerElem.SortingLayer);
			if (tileData.Tag != null)
				go.tag = tileData.Tag;
			go.layer = layerElem.PhysicsLayer;
			go.name = "Tile_" + col + "_" + row;
			go.transform.parent = layerElem.transform;
			go.transform.Rotate(0.0f, 0.0f, tileData.Rotation);
            // Reuses a Tile component if the new GameObject already has one, and adds one
            // otherwise.
            Tile newTile = go.GetComponent(typeof(Tile)) as Tile;
			if (!newTile)
			{
				newTile = go.AddComponent(typeof(Tile)) as Tile;
			}
            newTile.m_nRow = row;
            newTile.m_nCol = col;
            newTile.m_strTag = tileData.Tag;
            newTile.initSameKindSubTag();
            var spr = newTile.GetComponent<SpriteRenderer>();
            spr.material = LevelDataMapUtil.instance.m_customSpriteMaterial;
            return newTile;
        }

        /// <summary>
        /// Creates a tile for an exact tag and returns it. It returns null when tile set 0 is
        /// missing, the chosen set is empty, or no entry in that set has exactly this tag. The tile
        /// is not put into any layer's Tiles; callers place it.
        /// </summary>
        public static Tile getTileByTag(string strTag)
        {
			if (LevelDataMapUtil.instance.m_tileSetManager.TileSets.Count == 0) {
				return null;
			}
			TileSet tileSet = LevelDataMapUtil.instance.m_tileSetManager.TileSets[0];

            // The tile set is chosen by substring: set 0 by default, set 3 for "conveyor", then
            // set 1 for "dir", else set 2 for "bear", else set 4 for "board". The later test
            // overrides the conveyor choice, so a tag containing both "conveyor" and "dir" uses
            // set 1. These indexes need the manager to hold at least five sets.
            bool bConveyor = false;
            bConveyor = strTag.Contains("conveyor");
            if(bConveyor)
            {
                tileSet = LevelDataMapUtil.instance.m_tileSetManager.TileSets[3];
            }
			var isDir = strTag.Contains("dir");
			if (isDir)
			{
				tileSet = LevelDataMapUtil.instance.m_tileSetManager.TileSets[1];
			}
			else if (strTag.Contains("bear"))
			{
				tileSet = LevelDataMapUtil.instance.m_tileSetManager.TileSets[2];
			}
			else if (strTag.Contains("board"))
			{
				tileSet = LevelDataMapUtil.instance.m_tileSetManager.TileSets[4];
			}

			var tileCount = tileSet.TileList.Count;
			if (tileCount == 0) {
				return null;
			}
			int nTileIndex = -1;
            for (var i = 0; i < tileCount; i++)
            {
				TileData iterTile = tileSet.TileList[i];
                if(iterTile.Tag == strTag)
                {
                    nTileIndex = i;
                    break;
                }
            }

			// Reached with -1 when no entry matched; the call logs and returns null.
			if (nTileIndex < 0 || nTileIndex > tileCount -1 )
			{
				CookieLog.Log("----error -- getTileByTag----");
				return null;
			}

            // Cell (100, 100) parks the new tile at that cell's world position, off any board
            // smaller than 101 cells each way, until the caller moves it. The tile's row and col
            // are also set to 100.
            var row = 100;
            var col = 100;

            TileData tileData = tileSet.TileList[nTileIndex];
            // The parent layer is chosen by substring, and a later match overrides an earlier one.
            // The default is elem, then ice, coc, soda, trans and cookie are tested, with
            // netTerrain last, so a tag matching several of them goes to the last one tested.
            string strLayerName = "elem";
            if (strTag.Contains("ice"))
            {
                strLayerName = "ice";
            }
            if (strTag.Contains("coc"))
            {
                strLayerName = "coc";
            }
            if (strTag.Contains("soda"))
            {
                strLayerName = "soda";
            }
            if (strTag.Contains("trans"))
            {
                strLayerName = "trans";
            }
            if (strTag.Contains("cookie"))
            {
                strLayerName = "cookie";
            }
            if (strTag.Contains("netTerrain"))
            {
                strLayerName = "netTerrain";
            }
            // The chosen layer must exist, because its alpha, sorting layer, physics layer and
            // transform are used without a null check.
            TileLayer layerElem = getLayerByName(strLayerName);
            var pos = GetGridIndexPosInWorldSpace(new Vector2(col, row));
            var go = getNewTile(new Vector3(pos.x, pos.y, 0.0f), tileData, layerElem.Alpha / 255.0f, layerElem.SortingLayer);
			if (tileData.Tag != null)
				go.tag = tileData.Tag;
			go.layer = layerElem.PhysicsLayer;
			go.name = "Tile_" + col + "_" + row;
			go.transform.parent = layerElem.transform;
			go.transform.Rotate(0.0f, 0.0f, tileData.Rotation);
            Tile newTile = go.GetComponent(typeof(Tile)) as Tile;
			if (!newTile)
			{
				newTile = go.AddComponent(typeof(Tile)) as Tile;
			}
            newTile.m_nRow = row;
            newTile.m_nCol = col;
            newTile.m_strTag = tileData.Tag;
            newTile.initSameKindSubTag();
			var spr = newTile.GetComponent<SpriteRenderer>();
			spr.material = LevelDataMapUtil.instance.m_customSpriteMaterial;
			// Per-tag render tweaks: "nutOut" draws on the UI sorting layer, "meta2" uses the mask
			// material, and "jam" starts inactive. Any tag containing "Prob" uses the probability
			// material, which replaces the default set just above.
			if(newTile.m_strTag == "nutOut")
			{
				spr.material = LevelDataMapUtil.instance.m_customSpriteMaterial;
				spr.sortingLayerName = "UI";
			}
			if(newTile.m_strTag == "meta2")
			{
				spr.material = LevelDataMapUtil.instance.m_customSpriteMaskMaterial;
			}
            if (newTile.m_strTag == "jam")
            {
                go.SetActive(false);
            }
            if(newTile.m_strTag.Contains("Prob"))
            {
                spr.material = LevelDataMapUtil.instance.m_ProbTileMaterial;
            }
			return newTile;
        }

		/// <summary>
		/// Puts a random tile from the first six entries of tile set 0 into cell (nRow, nCol).
		/// Unlike getRandomTile, it also stores the tile in the elem layer, replacing any reference
		/// already there. Random.Range(0, 6) gives indexes 0 to 5, so the set needs at least six
		/// entries.
		/// </summary>
		public static void randomElemFillGrid(int nRow, int nCol)
		{
			if (LevelDataMapUtil.instance.m_tileSetManager.TileSets.Count == 0) {
				return;
			}
			TileSet tileSet = LevelDataMapUtil.instance.m_tileSetManager.TileSets[0];
			var tileCount = tileSet.TileList.Count;
			if (tileCount == 0) {
				return;
			}

			var tileIndex = UnityEngine.Random.Range(0, 6);
			TileData tileData = tileSet.TileList[tileIndex];

			var row = nRow;
			var col = nCol;
			TileLayer layerElem = getLayerByName("elem");
			var key = (int)(m_tileMapInstance.MapSize.x * row + col);
			var pos = GetGridIndexPosInWorldSpace(new Vector2(col, row));
			var go = getNewTile(new Vector3(pos.x, pos.y, 0.0f), tileData, layerElem.Alpha / 255.0f, layerElem.SortingLayer);
			if (tileData.Tag != null)
				go.tag = tileData.Tag;
			go.layer = layerElem.PhysicsLayer;
			go.name = "Tile_" + col + "_" + row;
			go.transform.parent = layerElem.transform;
			go.transform.Rotate(0.0f, 0.0f, tileData.Rotation);
			Tile newTile = go.GetComponent(typeof(Tile)) as Tile;
			if (!newTile)
			{
				newTile = go.AddComponent(typeof(Tile)) as Tile;
			}
			SpriteRenderer spr = newTile.GetComponent<SpriteRenderer>();
			spr.material = LevelDataMapUtil.instance.m_customSpriteMaterial;
			newTile.m_nRow = nRow;
			newTile.m_nCol = nCol;
			newTile.m_strTag = tileData.Tag;
			newTile.initSameKindSubTag();
			layerElem.Tiles[key] = newTile;
		}


		//-----------------------------------------------
		public static void setStableFlag(System.Object obj)
		{
			// LeanTween completion callback. obj must be a GameObject, and the Tile on it, if any,
			// becomes stable again.
			GameObject eventFromTile = obj as GameObject;
			Tile tile = eventFromTile.GetComponent(typeof(Tile)) as Tile;
			if (tile != null)
			{
				tile.m_bStableFlag = true;
			}
		}

		//-- Whether the position is behind a tile
		public static bool isBlankGrid(int row, int col)
        {
            // True when the cell cannot hold a normal element. That is the case for a meta tile,
            // for a meta2 tile whose feeding neighbour is blocked, and for a coc, elemBear or
            // cookie tile on the cell itself. Missing layers are skipped in the final checks, but
            // the meta2 branch indexes coc, cookie, net, netTerrain, trans and elemBear without
            // null checks.
            int key = (int)(m_tileMapInstance.MapSize.x * row + col);
            TileLayer metaLayer = getLayerByName("meta");
            TileLayer cocLayer = getLayerByName("coc");
            TileLayer cookieLayer = getLayerByName("cookie");
            TileLayer netLayer = getLayerByName("net");
			TileLayer netTerrainLayer = getLayerByName("netTerrain");
			TileLayer layerTrans = getLayerByName("trans");
			TileLayer bearLayer = getLayerByName("elemBear");
			if (metaLayer != null)
            {
                Tile metaTile = metaLayer.Tiles[key];
                if(metaTile != null)
                {
                    if(metaTile.m_strTag == "meta")
                    {
                        return true;
                    }
                    else if(metaTile.m_strTag == "meta2")
                    {
                        //-- Whether the next grid is occluded
                        var dropDir = getGridDropDir(row, col);
                        // The neighbour checked lies one step against the flow that getGridDropDir
                        // reports: row + 1 for TB, row - 1 for BT, col - 1 for LR and col + 1 for
                        // RL. With DropDir_NULL both values stay -1 and the range test below
                        // fails, so this rule never makes a meta2 cell with no direction blank.
                        int nextRow = -1;
                        int nextCol = -1;
                        switch(dropDir)
                        {
                            case enumDropDir.DropDir_TB:
                            {
                                nextRow = row + 1;
                                nextCol = col;
                            }
                            break;
                            
                            case enumDropDir.DropDir_BT:
                            {
                                nextRow = row - 1;
                                nextCol = col;
                            }
                            break;
                            
                            case enumDropDir.DropDir_LR:
                            {
                                nextRow = row;
                                nextCol = col - 1;
                            }
                            break;
                            
                            case enumDropDir.DropDir_RL:
                            {
                                nextRow = row;
                                nextCol = col + 1;
                            }
                            break;
                        }

                        // Only an on-board neighbour can block. A neighbour off the edge leaves
                        // the cell to the checks below.
                        if(nextRow >= 0 && nextRow < m_tileMapInstance.MapSize.y && nextCol >= 0 && nextCol < m_tileMapInstance.MapSize.x)
                        {
                            int nextKey = (int)(m_tileMapInstance.MapSize.x * nextRow + nextCol);
                            if(cocLayer.Tiles[nextKey] != null)
                            {
                                return true;
                            }
                            if(cookieLayer.Tiles[nextKey] != null)
                            {
                                return true;
                            }
                            if(netLayer.Tiles[nextKey] != null)
                            {
                                return true;
                            }
							if (netTerrainLayer.Tiles[nextKey] != null)
							{
								return true;
							}
							if (layerTrans.Tiles[nextKey] != null)
							{
								return true;
							}							
							
							if (bearLayer.Tiles[nextKey] != null)
							{
								return true;
							}
						}
                    }
                    
                }
            }

            // Any coc, elemBear or cookie tile on the cell itself also makes it blank.
            if (cocLayer != null)
            {
                var cocTile = cocLayer.Tiles[key];
                if (cocTile != null)
                {
                    return true;
                }
            }

			if (bearLayer != null)
			{
				var bearTile = bearLayer.Tiles[key];
				if (bearTile != null)
				{
					return true;
				}
			}

			if (cookieLayer != null)
			{
				var cookieTile = cookieLayer.Tiles[key];
				if (cookieTile != null)
				{
					return true;
				}
			}
            return false;
        }
        
        //-- Whether a tile can be dropped
        public static bool isCanDropGrid(int row, int col)
        {
            // True when a tile may fall into or through this cell. A blank cell is never
            // droppable, and an occupied cell defers to its element's canDrop. An empty cell is
            // droppable unless a coc, cookie or trans tile covers it or it is a balloon key.
            var isBlank = isBlankGrid(row, col);
            if(isBlank)
            {
                return false;
            }
            
            TileLayer layerElem = getLayerByName("elem");
            if (layerElem == null)
            {
                return false;
            }

            var key = (int)(m_tileMapInstance.MapSize.x * row + col);
            // For an occupied cell the element's own answer decides, so the cover checks below
            // apply only to empty cells.
            var tile = layerElem.Tiles[key];
            if (tile != null)
            {
                return tile.canDrop();
            }

            TileLayer cocLayer = getLayerByName("coc");
            if(cocLayer != null)
            {
                var cocTile = cocLayer.Tiles[key];
                if (cocTile != null)
                {
                    return false;
                }
            }

            TileLayer cookieLayer = getLayerByName("cookie");
            if(cookieLayer != null)
            {
                var cookieTile = cookieLayer.Tiles[key];
                if (cookieTile != null)
                {
                    return false;
                }
            }

			TileLayer layerTrans = getLayerByName("trans");
			if(layerTrans != null)
			{
				var transTile = layerTrans.Tiles[key];
				if (transTile != null)
				{
					return false;
				}
			}

			bool bBalloonFlag = SodaBalloonUtil.isBalloonKey(key);
			if(bBalloonFlag)
			{
				return false;
			}

            return true;
        }

        //-- Whether no new element is dropped from the top
        public static bool isNoDrop(int nRow, int nCol)
        {
            // True when nothing can still arrive at this cell along its dir chain. It walks the
            // chain upstream from the cell: toward index 0 normally, and toward the end of the
            // list for a water key, matching how getPreDirKey reads water chains.
            TileLayer layerElem = getLayerByName("elem");
            var dirTag = getDirTagByGrid(nRow, nCol);
            var curGridIndexInDir = getDirIndex(nRow, nCol);
            var dirTiles = m_tileMapInstance.m_dictTilesDir[dirTag];
            var key = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
            var bEnd = SwapCookieUtil.isWaterKey(key);
            if (!bEnd)
            {
                // Each step first returns false if the upstream cell holds a droppable element. At
                // index 0, the chain head where new elements are spawned, it returns false when
                // the head can still take a drop. After that, any cell that cannot pass a drop
                // ends the walk with true. If the cell itself is the head, the loop does not run
                // and the result is false.
                for (var i = curGridIndexInDir - 1; i >= 0; i--)
                {
                    var iterTile = dirTiles[i];
                    var _row = iterTile.m_nRow;
                    var _col = iterTile.m_nCol;
                    var _key = (int)(m_tileMapInstance.MapSize.x * _row + _col);
                    var tile = layerElem.Tiles[_key];
                    if (tile != null)
                    {
                        if (tile.canDrop())
                        {
                            return false;
                        }
                    }
                    if (i == 0)
                    {
                        if(isCanDropGrid(_row, _col))
                        {
                            return false;
                        }
                    }
                    if (!isCanDropGrid(_row, _col))
                    {
                        return true;
                    }
                }
            }
            else
            {
                // Water-key case: the same checks, walking toward the end of the list.
                for (var i = curGridIndexInDir + 1; i < dirTiles.Count; i++)
                {
                    var iterTile = dirTiles[i];
                    var _row = iterTile.m_nRow;
                    var _col = iterTile.m_nCol;
                    var _key = (int)(m_tileMapInstance.MapSize.x * _row + _col);
                    var tile = layerElem.Tiles[_key];
                    if (tile != null)
                    {
                        if (tile.canDrop())
                        {
                            return false;
                        }
                    }

                    if(i == 0)
                    {
                        if(isCanDropGrid(_row, _col))
                        {
                            return false;
                        }
                    }
                    if (!isCanDropGrid(_row, _col))
                    {
                        return true;
                    }
                }
            }

            // Reached when the walk ends without finding a blocking cell, including when there is
            // no upstream cell to check.
            return false;
        }

        //-- Whether the path is blocked
        public static bool isDeathCorner_Dir(int nRow, int nCol)
        {
            // True when the cell has no feeder (getPreDirKey returns any negative code) or when
            // its feeder is itself a death corner.
            int key = getPreDirKey(nRow, nCol);
            if(key < 0)
            {
                return true;
            }
            // Splits the key back into row and col. With MapSize.x = 9, key 23 gives row 2 and col
            // 5.
            int preRow = key / (int)m_tileMapInstance.MapSize.x;
			int preCol = key % (int)m_tileMapInstance.MapSize.x;
			return isDeathCorner(preRow, preCol);
        }

        
        /// <summary>
        /// True when new elements enter at this cell. That is when it holds a portal tile, or when
        /// it is the entry end of its dir chain and can take a drop. The entry end is index 0
        /// normally and the last index for a water key.
        /// </summary>
        static bool isDropNewElemGrid(int nRow, int nCol)
        {
            var nKey = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
            TileLayer layerPortal = getLayerByName("portal");
            Tile portalTile = layerPortal.Tiles[nKey];
            if(portalTile != null)
            {
                return true;
            }


            var bEnd = SwapCookieUtil.isWaterKey(nKey);
            var dirTag = getDirTagByGrid(nRow, nCol);
            var curGridIndexInDir = getDirIndex(nRow, nCol);
            var dirTiles = m_tileMapInstance.m_dictTilesDir[dirTag];
            bool bNeedNewElem1 = bEnd && curGridIndexInDir == dirTiles.Count - 1;
            bool bNeedNewElem2 = !bEnd && curGridIndexInDir == 0;
            if (bNeedNewElem1 || bNeedNewElem2)
            {
                if(isCanDropGrid(nRow, nCol))
                {
                    return true;
                }
            }
            return false;
        }
        //-- Cannot pass meta removal
        public static bool isDeathCorner(int nRow, int nCol)
        {
            // True when the cell can never be refilled. Off-board and meta2 cells are dead, and a
            // cell where new elements enter is alive. A cell that cannot pass a drop is dead.
            // Otherwise the cell is dead only if all three cells that could feed it are dead: the
            // one straight against the flow and the two diagonals beside it. The method recurses
            // through those feeders, one row or column per step.
            if (nCol < 0 || nCol >= m_tileMapInstance.MapSize.x || nRow < 0 || nRow >= m_tileMapInstance.MapSize.y)
            {
                return true;
            }
            bool metaFlag = isMeta2Grid(nRow, nCol);
            if(metaFlag)
            {
                return true;
            }

            TileLayer layerElem = getLayerByName("elem");
            // Entry cells count as alive before the isCanDropGrid test below runs;
            // isDropNewElemGrid already requires a droppable cell except for portal cells.
            bool bNewElemFlag = isDropNewElemGrid(nRow, nCol);
			if (bNewElemFlag)
			{
				return false;
			}

            if (!isCanDropGrid(nRow, nCol))
            {
                return true;
            }

            // For TB the feeders are in row + 1, for BT in row - 1, for LR in col - 1 and for RL
            // in col + 1, the same side that isBlankGrid tests. DropDir_NULL falls through to
            // true.
            switch (getGridDropDir(nRow, nCol))
            {
                case enumDropDir.DropDir_TB:
                    return isDeathCorner(nRow + 1, nCol) &&
                           isDeathCorner(nRow + 1, nCol + 1) &&
                           isDeathCorner(nRow + 1, nCol - 1);

                case enumDropDir.DropDir_BT:
                    return isDeathCorner(nRow - 1, nCol) &&
                           isDeathCorner(nRow - 1, nCol + 1) &&
                           isDeathCorner(nRow - 1, nCol - 1);

                case enumDropDir.DropDir_LR:
                    return isDeathCorner(nRow, nCol - 1) &&
                           isDeathCorner(nRow - 1, nCol - 1) &&
                           isDeathCorner(nRow + 1, nCol - 1);

                case enumDropDir.DropDir_RL:
                    return isDeathCorner(nRow, nCol + 1) &&
                           isDeathCorner(nRow - 1, nCol + 1) &&
                           isDeathCorner(nRow + 1, nCol + 1);

                default:
                    break;
            }
            return true;
        }

        
        //-------------------------------------------------
        //-- Whether the crossing is occupied
        public static bool checkAcrossOccupied(Across b)
        {
            // Registers crossing b in m_acrossVector and reports a conflict. Scanning in list
            // order, it returns false as soon as an entry equal to b is found, and true as soon as
            // an entry has the same endGrid but a different startGrid. Only when neither is found
            // is b appended, and the result is false.
            for (int i = 0; i < m_tileMapInstance.m_acrossVector.Count; i++)
            {
                Across a = m_tileMapInstance.m_acrossVector[i]; 
                if (a == b)
                {
                    return false;
                }

                if (a.endGrid == b.endGrid && a.startGrid != b.startGrid)
                {
                    return true;
                }
            }

            // dropOldElement_newFunc and dropOldElement_oldFunc clear this list before each pass,
            // so a registration lasts for one drop pass.
            m_tileMapInstance.m_acrossVector.Add(b);
            return false;
        }

        //-- Gets the index of the block in the list where the element is located in the directory
        public static int getDirIndex(int nRow, int nCol)
        {
            // Position of the cell in its dir chain, found by linear search. Returns -1 when the
            // cell's tag has no chain or the cell is not in it.
            var dirTag = getDirTagByGrid(nRow, nCol);
            if(m_tileMapInstance.m_dictTilesDir.ContainsKey(dirTag))
            {
                var dirElems = m_tileMapInstance.m_dictTilesDir[dirTag];
                for (var i = 0; i < dirElems.Count; i++)
                {
                    var row = dirElems[i].m_nRow;
                    var col = dirElems[i].m_nCol;
                    if (row == nRow && col == nCol)
                    {
                        return i;
                    }
                }
            }
            
            return -1;
        }

        //-- Gets the key of the previous block in the direction
        public static int getPreDirKey(int nRow, int nCol)
        {
            // Key of the cell that feeds this one along its dir chain, or a negative code. -1
            // means the cell is not in a chain and -2 that it is the chain's entry end. -3 means
            // it is a water key whose feeder has no soda tile, and -4 that it is not a water key
            // and its feeder has a soda tile. getGridDropDir turns these codes into directions.
            var dirTag = getDirTagByGrid(nRow, nCol);
            var thisIndex = getDirIndex(nRow, nCol);
            if (thisIndex == -1)
            {
                return -1;
            }
            int key = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
            var bEnd = SwapCookieUtil.isWaterKey(key);
            var layerSoda = getLayerByName("soda");
            var dirTiles = m_tileMapInstance.m_dictTilesDir[dirTag];
            Tile tilePre = null;
            // Water keys read the chain backwards, so the feeder is the next list entry. This
            // branch reads the soda layer without a null check.
            if (bEnd)
            {
                if (thisIndex == dirTiles.Count - 1)
                {
                    return -2;
                }
                tilePre = dirTiles[thisIndex + 1];
                int soda_key = (int)(tilePre.m_nRow * m_tileMapInstance.MapSize.x + tilePre.m_nCol);
                Tile soda_tile = layerSoda.Tiles[soda_key];
                if(soda_tile == null)
                {
                    return -3;
                }
            }
            else
            {
                // Dry cells are fed by the previous list entry, and index 0 has none.
                if (thisIndex == 0)
                {
                    return -2;
                }

                tilePre = dirTiles[thisIndex - 1];

                if(layerSoda != null)
                {
                    int soda_key = (int)(tilePre.m_nRow * m_tileMapInstance.MapSize.x + tilePre.m_nCol);
                    Tile soda_tile = layerSoda.Tiles[soda_key];
                    if(soda_tile != null)
                    {
                        return -4;
                    }
                }
            }

            // A meta2 feeder is passed over: the result becomes whatever getPreDirKey gives for
            // that feeder, codes included.
            bool bMetaFlag = isMeta2Grid(tilePre.m_nRow, tilePre.m_nCol);
            if (bMetaFlag)
            {
                return getPreDirKey(tilePre.m_nRow, tilePre.m_nCol);
            }
			
            var pre_key = (int)(tilePre.m_nRow * m_tileMapInstance.MapSize.x + tilePre.m_nCol);
            return pre_key;
        }

        //-- Gets the index of the next grid in the direction
        public static int getNextDirKey(int nRow, int nCol)
        {
            // Mirror of getPreDirKey that returns the cell this one drains into, or a code. -1
            // means not in a chain, -5 a water key at index 0, and -2 a dry cell at the end of its
            // chain. -3 means a water key whose next cell has no soda, and -4 a dry cell whose
            // next cell has soda. Meta2 cells are passed over the same way. Here -2 marks the
            // drain end, while from getPreDirKey it marks the entry end.
            var dirTag = getDirTagByGrid(nRow, nCol);
            var thisIndex = getDirIndex(nRow, nCol);
            if (thisIndex == -1)
            {
                return -1;
            }
            int key = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
            var bEnd = SwapCookieUtil.isWaterKey(key);
            var layerSoda = getLayerByName("soda");
            var dirTiles = m_tileMapInstance.m_dictTilesDir[dirTag];
            Tile tileNext = null;
            if (bEnd)
            {
                if (thisIndex == 0)
                {
                    return -5;
                }
                tileNext = dirTiles[thisIndex - 1];
                int soda_key = (int)(tileNext.m_nRow * m_tileMapInstance.MapSize.x + tileNext.m_nCol);
                Tile soda_tile = layerSoda.Tiles[soda_key];
                if (soda_tile == null)
                {
                    return -3;
                }
            }
            else
            {
                if (thisIndex == dirTiles.Count - 1)
                {
                    return -2;
                }

                tileNext = dirTiles[thisIndex + 1];
                if (layerSoda != null)
                {
                    int soda_key = (int)(tileNext.m_nRow * m_tileMapInstance.MapSize.x + tileNext.m_nCol);
                    Tile soda_tile = layerSoda.Tiles[soda_key];
                    if (soda_tile != null)
                    {
                        return -4;
                    }
                }
            }

            bool bMetaFlag = isMeta2Grid(tileNext.m_nRow, tileNext.m_nCol);
            if (bMetaFlag)
            {
                return getNextDirKey(tileNext.m_nRow, tileNext.m_nCol);
            }
			
            var next_key = (int)(tileNext.m_nRow * m_tileMapInstance.MapSize.x + tileNext.m_nCol);
            return next_key;
        }

        //-- Gets the direction vector of the block based on the directory tag
        public static enumDropDir getGridDropDir(int nRow, int nCol)
        {
            
            // Direction in which tiles fall at this cell. A portalOut tile makes the cell an end
            // cell, which is judged from the key of its feeder. Other cells are judged from the
            // key they drain into. The portal layer must exist.
            TileLayer layerPortal = getLayerByName("portal");
            var key = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
            bool bEnd = false;
            Tile pTile = layerPortal.Tiles[key];
            if(pTile != null && pTile.m_strTag == "portalOut")
            {
                bEnd = true;
            }

            var nGridPos = 10000;
            if(bEnd)
            {
                nGridPos = getPreDirKey(nRow, nCol);
            }
            else
            {
                nGridPos = getNextDirKey(nRow, nCol);
            }


            // Codes are handled first. -4, a dry cell whose neighbour along the chain holds soda,
            // gives TB. -3 and -5 give BT, and -1 gives DropDir_NULL.
            if(nGridPos == -4)
            {
                return enumDropDir.DropDir_TB;
            }
            if(nGridPos == -3 || nGridPos == -5)
            {
                return enumDropDir.DropDir_BT;
            }

            if (nGridPos < 0 && nGridPos != -2)
            {
                return enumDropDir.DropDir_NULL;
            }
            else if(nGridPos == -2)
            {
                // For -2, the chain's head falls TB, and any other cell takes the direction of the
                // cell before it in the list, recursively.
                var dirTag = getDirTagByGrid(nRow, nCol);
                var curGridIndexInDir = getDirIndex(nRow, nCol);
                if(curGridIndexInDir == 0)
                {
                    return enumDropDir.DropDir_TB;
                }
                
                var dirTiles = m_tileMapInstance.m_dictTilesDir[dirTag];
                var tilePre = dirTiles[curGridIndexInDir - 1];
                return getGridDropDir(tilePre.m_nRow, tilePre.m_nCol);

            }

            // Compares the other cell's position with this one. Example with MapSize.x = 9, for a
            // cell at row 4, col 3 with no portal: a next key of 30 is row 3, col 3, the same
            // column with a smaller row, so the result is TB. For a portalOut cell the comparison
            // uses the feeder, so the outcomes flip and a feeder with a smaller row gives BT.
            var dropRow = nGridPos / (int)m_tileMapInstance.MapSize.x;
			var dropCol = nGridPos % (int)m_tileMapInstance.MapSize.x;
			if (nCol == dropCol)
			{
				if(bEnd)
                {
                    if(dropRow < nRow)
                    {
                        return enumDropDir.DropDir_BT;
                    }
                    return enumDropDir.DropDir_TB;
                }

                if (dropRow < nRow)
				{
					return enumDropDir.DropDir_TB;
				}
				return enumDropDir.DropDir_BT;
			}
            // Different column: without a portal, a next cell with a smaller column gives RL and
            // any other gives LR. For a portalOut cell, a feeder with a smaller column gives LR.
            if(bEnd)
            {
                if (dropCol < nCol)
                {
                    return enumDropDir.DropDir_LR;
                }
                return enumDropDir.DropDir_RL;
            }
			if (dropCol < nCol)
			{
				return enumDropDir.DropDir_RL;
			}
			return enumDropDir.DropDir_LR;
        }

        /// <summary>
        /// Chain tag of a cell, or an empty string when there is no dir layer or no dir tile at the
        /// cell. Lookups in m_dictTilesDir elsewhere use this tag as the key.
        /// </summary>
        public static string getDirTagByGrid(int nRow, int nCol)
        {
            var layer = getLayerByName("dir");
            if (layer == null)
            {
                return string.Empty;
            }
            var key = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);
            var tile = layer.Tiles[key];
            if (tile == null)
            {
                return string.Empty;
            }
            return tile.m_dirTag;
        }
        /// <summary>
        /// Turns every wheel one step. For each wheel in m_wheels, the elem tiles on its four
        /// useGrids move round one place, the layer and each tile's row, col and name are updated
        /// at once, and tweens animate the move. The rotation sound plays once per call, before the
        /// first wheel.
        /// </summary>
        public static void UpdateWheelElem()
        {
			bool bSoundFlag = false;

			var wheel = getLayerByName("wheel");
            if (wheel == null)
            {
                return;
            }
            var elem = getLayerByName("elem");
            for (int i = 0; i < m_tileMapInstance.m_wheels.Count; i++)
            {
                var actWheel = m_tileMapInstance.m_wheels[i];
                if(!bSoundFlag)
				{
					AudioManager.instance.PlayRotateWheelSound();
					bSoundFlag = true;
				}
				

				var gridIndex1 = actWheel.useGrids[0];
				var gridIndex2 = actWheel.useGrids[1];
				var gridIndex3 = actWheel.useGrids[2];
				var gridIndex4 = actWheel.useGrids[3];

				// key3 comes from the fourth grid and key4 from the third. The cycle therefore
				// runs grid1 → grid2 → grid4 → grid3 → grid1: the tile on grid1 moves to grid2,
				// the one on grid2 moves to grid4, and so on.
				var key1 = (int)(m_tileMapInstance.MapSize.x * gridIndex1.nRow + gridIndex1.nCol);
				var key2 = (int)(m_tileMapInstance.MapSize.x * gridIndex2.nRow + gridIndex2.nCol);
				var key3 = (int)(m_tileMapInstance.MapSize.x * gridIndex4.nRow + gridIndex4.nCol);
				var key4 = (int)(m_tileMapInstance.MapSize.x * gridIndex3.nRow + gridIndex3.nCol);

                var srcElem1 = elem.Tiles[key1];
                var srcElem2 = elem.Tiles[key2];
                var srcElem3 = elem.Tiles[key3];
                var srcElem4 = elem.Tiles[key4];


				// Only the wheel tile at the first grid plays the rotate effect, and it must exist
				// in the wheel layer.
				var srcTile1 = wheel.Tiles[key1];
				srcTile1.playWheelRotateEffect();

				Vector3 srcPos1 = GetGridIndexPosInWorldSpace(new Vector2(gridIndex1.nCol, gridIndex1.nRow));
				Vector3 srcPos2 = GetGridIndexPosInWorldSpace(new Vector2(gridIndex2.nCol, gridIndex2.nRow));
				Vector3 srcPos3 = GetGridIndexPosInWorldSpace(new Vector2(gridIndex4.nCol, gridIndex4.nRow));
				Vector3 srcPos4 = GetGridIndexPosInWorldSpace(new Vector2(gridIndex3.nCol, gridIndex3.nRow));

                // Dir tags are captured per slot before rotating and re-applied to whichever tile
                // arrives there, so chain membership stays with the cell, not the tile. Each
                // moving tile is also marked unstable.
                string strDir1 = string.Empty;
                if (srcElem1 != null)
				{
					strDir1 = srcElem1.m_dirTag;
                    srcElem1.m_bStableFlag = false;
				}
				string strDir2 = string.Empty;
				if (srcElem2 != null)
				{
					strDir2 = srcElem2.m_dirTag;
                    srcElem2.m_bStableFlag = false;
				}
				string strDir3 = string.Empty;
				if (srcElem3 != null)
				{
					strDir3 = srcElem3.m_dirTag;
                    srcElem3.m_bStableFlag = false;
				}
				string strDir4 = string.Empty;
				if (srcElem4 != null)
				{
					strDir4 = srcElem4.m_dirTag;
                    srcElem4.m_bStableFlag = false;
				}

				TILEPOINT p1 = new TILEPOINT();
				TILEPOINT p2 = new TILEPOINT();
				TILEPOINT p3 = new TILEPOINT();
                TILEPOINT p4 = new TILEPOINT();

                p1.pos = new Vector3(srcPos1.x, srcPos1.y, srcPos1.z);
                p2.pos = new Vector3(srcPos2.x, srcPos2.y, srcPos2.z);
                p3.pos = new Vector3(srcPos3.x, srcPos3.y, srcPos3.z);
                p4.pos = new Vector3(srcPos4.x, srcPos4.y, srcPos4.z);


				// Each slot gets two points offset by 0.15: middlePoint lies near the cell the
				// arriving tile leaves, and arriveMiddlePos lies near the cell it reaches. For
				// slot 1 the tile comes from slot 4, so middlePoint1 is derived from srcPos4 and
				// arriveMiddlePos1 from srcPos1.
				float offSet = 0.15f;
				TILEPOINT middlePoint1 = new TILEPOINT();
				TILEPOINT middlePoint2 = new TILEPOINT();
				TILEPOINT middlePoint3 = new TILEPOINT();
				TILEPOINT middlePoint4 = new TILEPOINT();

                middlePoint1.pos = new Vector3(srcPos4.x + offSet, srcPos4.y + offSet, srcPos4.z);
				middlePoint2.pos = new Vector3(srcPos1.x - offSet, srcPos1.y + offSet, srcPos1.z);
				middlePoint3.pos = new Vector3(srcPos2.x - offSet, srcPos2.y - offSet, srcPos2.z);
				middlePoint4.pos = new Vector3(srcPos3.x + offSet, srcPos3.y - offSet, srcPos3.z);


				TILEPOINT arriveMiddlePos1 = new TILEPOINT();
				TILEPOINT arriveMiddlePos2 = new TILEPOINT();
				TILEPOINT arriveMiddlePos3 = new TILEPOINT();
				TILEPOINT arriveMiddlePos4 = new TILEPOINT();

                arriveMiddlePos1.pos = new Vector3(srcPos1.x - offSet, srcPos1.y + offSet, srcPos1.z);
                arriveMiddlePos2.pos = new Vector3(srcPos2.x - offSet, srcPos2.y - offSet, srcPos2.z);
                arriveMiddlePos3.pos = new Vector3(srcPos3.x + offSet, srcPos3.y - offSet, srcPos3.z);
                arriveMiddlePos4.pos = new Vector3(srcPos4.x + offSet, srcPos4.y + offSet, srcPos4.z);

				// Rotates the references: slot 2 gets the old slot 1 tile, slot 3 the old slot 2
				// tile, slot 4 the old slot 3 tile and slot 1 the old slot 4 tile.
				var tmpElem2 = srcElem2;
				var tmpElem3 = srcElem3;
				var tmpElem4 = srcElem4;

				srcElem2 = srcElem1;
				srcElem3 = tmpElem2;
				srcElem4 = tmpElem3;

                srcElem1 = tmpElem4;

				if (srcElem1 != null)
				{
					srcElem1.m_nRow = gridIndex1.nRow;
					srcElem1.m_nCol = gridIndex1.nCol;
                    srcElem1.gameObject.name = "Tile_" + gridIndex1.nCol + "_" + gridIndex1.nRow;

                    srcElem1.m_dirTag = strDir1;
                    
				}
				if (srcElem2 != null)
				{
					srcElem2.m_nRow = gridIndex2.nRow;
					srcElem2.m_nCol = gridIndex2.nCol;
                    srcElem2.gameObject.name = "Tile_" + gridIndex2.nCol + "_" + gridIndex2.nRow;
                    
                    srcElem2.m_dirTag = strDir2;
                    
				}
				if (srcElem3 != null)
				{
					srcElem3.m_nRow = gridIndex4.nRow;
					srcElem3.m_nCol = gridIndex4.nCol;
                    srcElem3.gameObject.name = "Tile_" + gridIndex4.nCol + "_" + gridIndex4.nRow;

                    srcElem3.m_dirTag = strDir3;
                    
				}
				if (srcElem4 != null)
				{
					srcElem4.m_nRow = gridIndex3.nRow;
					srcElem4.m_nCol = gridIndex3.nCol;
                    srcElem4.gameObject.name = "Tile_" + gridIndex3.nCol + "_" + gridIndex3.nRow;

                    srcElem4.m_dirTag = strDir4;
                    
				}

				// Empty slots rotate too: a null moves round like a tile and clears the cell it
				// moves into.
				elem.Tiles[key1] = srcElem1;
				elem.Tiles[key2] = srcElem2;
				elem.Tiles[key3] = srcElem3;
				elem.Tiles[key4] = srcElem4;


                // First leg of the animation: each tile moves to its middlePoint while scaling to
                // 1.08 over 0.15 s. The scale tween's completion hands setMoveElem the tile, its
                // final slot point, its arrive point and its middle point, in that order.
                float fDuration = 0.15f;
                float toScale = 1.08f;
				if(srcElem1 != null)
				{
                    
                    LeanTween.move(srcElem1.gameObject, middlePoint1.pos, fDuration);
                    object[] arrayData = new object[]{ srcElem1, p1, arriveMiddlePos1, middlePoint1 };
					LTDescr scalTween =  LeanTween.scale(srcElem1.gameObject, new Vector3(toScale, toScale, 1.0f), fDuration);
                    scalTween.setOnComplete(setMoveElem).setOnCompleteParam(arrayData);
				}
				if (srcElem2 != null)
				{
					LeanTween.move(srcElem2.gameObject, middlePoint2.pos, fDuration);
                    object[] arrayData = new object[] { srcElem2, p2, arriveMiddlePos2, middlePoint2 };
					LTDescr scalTween = LeanTween.scale(srcElem2.gameObject, new Vector3(toScale, toScale, 1.0f), fDuration);
					scalTween.setOnComplete(setMoveElem).setOnCompleteParam(arrayData);
				}
				if (srcElem3 != null)
				{
					LeanTween.move(srcElem3.gameObject, middlePoint3.pos, fDuration);
                    object[] arrayData = new object[] { srcElem3, p3, arriveMiddlePos3, middlePoint3 };
					LTDescr scalTween = LeanTween.scale(srcElem3.gameObject, new Vector3(toScale, toScale, 1.0f), fDuration);
					scalTween.setOnComplete(setMoveElem).setOnCompleteParam(arrayData);
				}
				if (srcElem4 != null)
				{
					LeanTween.move(srcElem4.gameObject, middlePoint4.pos, fDuration);
                    object[] arrayData = new object[] { srcElem4, p4, arriveMiddlePos4, middlePoint4 };
					LTDescr scalTween = LeanTween.scale(srcElem4.gameObject, new Vector3(toScale, toScale, 1.0f), fDuration);
					scalTween.setOnComplete(setMoveElem).setOnCompleteParam(arrayData);
				}
			}
		}


		/// <summary>
		/// Second leg of the wheel animation, called by LeanTween with the array built in
		/// UpdateWheelElem. It moves the tile along a curve from its middle point to its arrive
		/// point in 0.45 s, then calls the map's delayResetScale with the tile and its final slot
		/// point.
		/// </summary>
		public static void setMoveElem(System.Object obj)
		{
			object[] arrayParam = obj as object[];
			Tile tile = arrayParam[0] as Tile;
            TILEPOINT endPoint = arrayParam[1] as TILEPOINT;
            TILEPOINT arrivePoint = arrayParam[2] as TILEPOINT;
            TILEPOINT middlePoint = arrayParam[3] as TILEPOINT;

			object[] arrayData = new object[] { tile, endPoint };
			if (tile != null)
			{
				// The curve's control point is the midpoint of the two ends pushed 0.25 outward.
				// When the ends share roughly the same x (within 0.5), the push is sideways, away
				// from the end point's x; otherwise it is vertical, away from the end point's y.
				Vector3 middlePos = (middlePoint.pos + arrivePoint.pos) / 2;
				float offSet = 0.25f;
				if(Math.Abs(middlePoint.pos.x - arrivePoint.pos.x) < 0.5f)
				{
					if (middlePoint.pos.x < endPoint.pos.x)
					{
						middlePos += new Vector3(-offSet, 0.0f, 0.0f);
					}
					else
					{
						middlePos += new Vector3(offSet, 0.0f, 0.0f);
					}
				}
				else
				{
					if (middlePoint.pos.y < endPoint.pos.y)
					{
						middlePos += new Vector3(0.0f, -offSet, 0.0f);
					}
					else
					{
						middlePos += new Vector3(0.0f, offSet, 0.0f);
					}
				}
				// The control point is passed twice, as the middle two points of a cubic Bezier.
				LTBezierPath path = new LTBezierPath(new Vector3[] { middlePoint.pos, middlePos, middlePos, arrivePoint.pos });
				LTDescr tween = LeanTween.move(tile.gameObject, path.pts, 0.45f).setOrientToPath2d(false);
				tween.setOnComplete(m_tileMapInstance.delayResetScale).setOnCompleteParam(arrayData);
			}
		}

		/// <summary>
		/// Marks each unfound bear as found once none of its useGrids is covered by ice, coc,
		/// cookie or trans. Without a bear layer nothing happens; the other four layers are then
		/// used without null checks.
		/// </summary>
		public static void CheckBearFlag()
        {
            TileLayer bearLayer = getLayerByName("bear");
            if (bearLayer == null)
            {
                return;
            }
            TileLayer iceLayer = getLayerByName("ice");
            TileLayer cocLayer = getLayerByName("coc");
            TileLayer cookieLayer = getLayerByName("cookie");

			TileLayer transLayer = getLayerByName("trans");

			bool bPlaySoundFlag = false;
			int nBearCount = m_tileMapInstance.m_bears.Count;
			for (int i = 0; i < nBearCount; i++)
            {      
                var bear = m_tileMapInstance.m_bears[i];
                // Found bears are skipped, so each bear triggers at most once.
                if(bear.bFindFlag)
                {
                    continue;
                }
                bool isCovered = false;
				foreach (var gridIndex in bear.useGrids)
                {
                    var key = (int)(m_tileMapInstance.MapSize.x * gridIndex.nRow + gridIndex.nCol);
                    var iceIterTile = iceLayer.Tiles[key];
                    var cocIterTile = cocLayer.Tiles[key];
                    var cookieIterTile = cookieLayer.Tiles[key];
					var transIterTile = transLayer.Tiles[key];
					if (iceIterTile != null || cocIterTile != null || cookieIterTile != null || transIterTile != null)
                    {
                        isCovered = true;
                        break;
                    }
                }
                // Finding a bear resets the map's stable timer, and the updated entry is written
                // back into m_bears. The sound plays once per call however many bears are found.
                if(!isCovered)
                {
                    m_tileMapInstance.m_fStableTime = 0.0f;
                    bear.bFindFlag = true;
                    m_tileMapInstance.m_bears[i] = bear;

					if(bPlaySoundFlag == false)
					{
						bPlaySoundFlag = true;
						AudioManager.instance.PlayRabbit1Sound();
					}
				}
            }
		}

		//-- Mark tiles that need to be removed - to centralize a lot of tiles removal
		public static void markTileNeedRemove(ref Tile tile)
		{
			// Marks a tile for the central removal pass. For an elem tile with remove-type bits,
			// it also marks the neighbouring blockers those bits name. Early exits cover a null
			// tile, an already-marked tile (whose remove type is reset to 0), a 2T prop (which
			// stays unmarked), and tags containing "nut" or "rainbowcake".
			if (tile == null)
			{
				return;
			}

			if(tile.m_bIsNeedRemove)
			{
				tile.m_nRemoveType = 0;
				return;
			}

			if(tile.m_enumPropType == enumPROPTYPE.PropType_2T)
			{
				tile.m_bIsNeedRemove = false;
				return;
			}
			
			
			var strTag = tile.m_strTag;
			if (strTag.Contains("nut"))
			{
				return;
			}

			if (strTag.Contains("rainbowcake"))
			{
				return;
			}


			var row = tile.m_nRow;
			var col = tile.m_nCol;

			var nKey = (int)(m_tileMapInstance.MapSize.x * row + col);

			// handleNetTile marks any net or netTerrain cover on this cell. When the cover absorbs
			// the hit and the tile carries no reward prop, the tile stays unmarked with remove
			// type 0, so only the cover is affected.
			bool isNetTile = handleNetTile(nKey);
			if (isNetTile && (int)tile.m_enumRewardPropType == (int)enumPROPTYPE.PropType_NULL)
			{
				tile.m_nRemoveType = 0;
				return;
			}
            tile.m_bIsNeedRemove = true;

			// Tags without "elem" stop here after being marked, so they reach neither the ice
			// below nor the neighbour effects.
			if(!strTag.Contains("elem"))
			{
				return;
			}

			// Ice under an elem tile is marked together with it.
			TileLayer layerIce = getLayerByName("ice");
			if (layerIce != null)
			{
				Tile iceTile = layerIce.Tiles[nKey];
				if (iceTile != null)
				{
					iceTile.m_bIsNeedRemove = true;
				}
			}


			// A tile with m_bRemoveAll, or with remove type 0, affects no neighbours.
			bool bRemoveAll = tile.m_bRemoveAll;
			if(bRemoveAll)
			{
				tile.m_nRemoveType = 0;
				return;
			}

			if(tile.m_nRemoveType == 0)
			{
				return;
			}
            
			m_tileMapInstance.m_bGridStableFlag = false;
			// Remove-type bits: 1 marks adjacent coc, 2 adjacent trans, 4 adjacent cookie or
			// elemBear, 8 checks balloons and 16 checks pretzels. For example, type 3 hits only
			// coc and trans neighbours, and 65535 sets every bit.
			var bLeft = (((tile.m_nRemoveType)&1) == 0)? false : true;
			var bRight = (((tile.m_nRemoveType)&2) == 0) ? false : true;
			var bTop = (((tile.m_nRemoveType)&4) == 0) ? false : true;
			var bBottom = (((tile.m_nRemoveType)&8) == 0) ? false : true;
			var bTop1 = (((tile.m_nRemoveType)&16) == 0) ? false : true;

            int startPosX = TileMap.GetInstance().getSubBoardStartX();
            int startPosY = TileMap.GetInstance().getSubBoardStartY();
            int endPosX = TileMap.GetInstance().getSubBoardEndX();
            int endPosY = TileMap.GetInstance().getSubBoardEndY();
            // Neighbour keys are stored in the order left, right, row - 1, row + 1. A neighbour
            // outside the current sub-board stays -1 and is skipped.
            int[] dirKey = new int[4] { -1, -1, -1, -1 };

            if (col > startPosX)
            {
                dirKey[0] = (int)(m_tileMapInstance.MapSize.x * row + col - 1);
                
            }
            if (col < endPosX - 1)
            {
                dirKey[1] = (int)(m_tileMapInstance.MapSize.x * row + col + 1);
                
            }
            if (row > startPosY)
            {
                dirKey[2] = (int)(m_tileMapInstance.MapSize.x * (row - 1) + col);
                
            }
            if (row < endPosY - 1)
            {
                dirKey[3] = (int)(m_tileMapInstance.MapSize.x * (row + 1) + col);
                
            }

            //-- Mark the adjacent coc tiles as removable
            TileLayer layerCoc = getLayerByName("coc");
			// A neighbour under net or netTerrain is not marked itself; handleNetTile marks the
			// cover instead, unless that cover has m_bRemoveAll.
			if (layerCoc != null && bLeft)
            {
                for (int iii = 0; iii < 4; iii++)
                {
                    if (dirKey[iii] == -1)
                    {
                        continue;
                    }
                    var nearTile = layerCoc.Tiles[dirKey[iii]];
					if (nearTile != null)
					{
						bool bHasNetGrid = handleNetTile(dirKey[iii]);
						if (!bHasNetGrid)
						{
							nearTile.m_bIsNeedRemove = true;
						}
                    }                    
                }
            }

			//-- Eliminate the adjacent lock - mark as can be eliminated
			TileLayer layerTrans = getLayerByName("trans");
			if (layerTrans != null && bRight)
			{
				for (int iii = 0; iii < 4; iii++)
				{
					if (dirKey[iii] == -1)
					{
						continue;
					}
					var nearTile = layerTrans.Tiles[dirKey[iii]];
					if (nearTile != null)
					{
						bool bHasNetGrid = handleNetTile(dirKey[iii]);
						if (!bHasNetGrid)
						{
							nearTile.m_bIsNeedRemove = true;
						}
					}
				}
			}

            //-- Mark the adjacent cookie tiles as removable
			TileLayer layerCookie = getLayerByName("cookie");
			TileLayer layerElemBear = getLayerByName("elemBear");
			if(layerCookie != null && bTop)
            {
                for (int iii = 0; iii < 4; iii++)
                {
                    if (dirKey[iii] == -1)
                    {
                        continue;
                    }
                    var nearTile = layerCookie.Tiles[dirKey[iii]];
					// The cookie tile wins. Only when the cookie layer is empty at that neighbour
					// is the elemBear tile used, and the elemBear layer must exist.
					if (nearTile == null)
					{
						nearTile = layerElemBear.Tiles[dirKey[iii]];
					}
					if (nearTile != null)
					{
						bool bHasNetGrid = handleNetTile(dirKey[iii]);
						if (!bHasNetGrid)
						{
							nearTile.m_bIsNeedRemove = true;
						}
                    }                    
                }
            }
            
            
			// Balloon and pretzel checks run only for tiles that can move, and only on this cell's
			// key.
			bool isCanMove = tile.isCanMove();
			if (isCanMove)
			{
				if (bBottom)
				{
					SodaBalloonUtil.checkRemoveBalloon(nKey);
				}
				
				if(bTop1)
				{
					SodaPretzelUtil.checkRemovePretzel(nKey);
				}
			}


		}
		/// <summary>
		/// Marks the net tile on the cell, or else the netTerrain tile, for removal, and returns
		/// whether that cover absorbs the hit. The result is true unless the cover has
		/// m_bRemoveAll, and false when there is no cover. Both layers must exist.
		/// </summary>
		public static bool handleNetTile(int nKey)
		{
			//-- Whether there is a net grid in the grid
			TileLayer layerNet = getLayerByName("net");
			Tile netTile = layerNet.Tiles[nKey];
			if (netTile != null)
			{
				if (!netTile.m_bIsNeedRemove)
				{
					netTile.m_bIsNeedRemove = true;
				}
				var bRemoveAll = netTile.m_bRemoveAll;
				if(bRemoveAll)
				{
					return false;
				}
				return true;
			}

			TileLayer layerNetTerrain = getLayerByName("netTerrain");
			Tile netTerrainTile = layerNetTerrain.Tiles[nKey];
			if (netTerrainTile != null)
			{
				if (!netTerrainTile.m_bIsNeedRemove)
				{
					netTerrainTile.m_bIsNeedRemove = true;
				}
				var bRemoveAll = netTerrainTile.m_bRemoveAll;
				if (bRemoveAll)
				{
					return false;
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// Plain string equality, with no sub-tag matching.
		/// </summary>
		public static bool isSameKindByType(string strTypeA, string strTypeB)
		{
			if(strTypeA == strTypeB)
			{
				return true;
			}
			return false;
		}


		/// <summary>
		/// Starts the fall of one element. Returns -1 after calling drop(true) on an element that
		/// can drop and has a drop path of at least two points. Returns 0 when the cell is empty,
		/// the element cannot drop, or its path is shorter.
		/// </summary>
		public static int dropTileFunc(int nKey, bool bSodaFlag)
		{
			TileLayer layerElem = getLayerByName("elem");
			Tile iterTile = layerElem.Tiles[nKey];
			if (iterTile == null)
			{
				return 0;
			}
			if (!iterTile.canDrop())
			{
				return 0;
			}
			int nPathCount = iterTile.m_dropPath.Count;
			if (nPathCount < 2)
			{
				return 0;
			}
			iterTile.drop(true);
			return -1;
		}

		/// <summary>
		/// Builds drop paths and starts the falls for the whole board. Returns false when no tile
		/// gained a path in the sweeps run, and true otherwise. Per-pass state (m_mapBugPos,
		/// m_bElemCrossFlag, m_acrossVector) is cleared first, so crossings registered in an
		/// earlier pass do not block this one.
		/// </summary>
		public static bool dropOldElement_newFunc()
        {
            m_mapBugPos.Clear();
			m_bElemCrossFlag = false;
			m_tileMapInstance.m_acrossVector.Clear();
			bool bFlags = false;
			// The LEFT sweep runs first. The RIGHT sweep runs only if LEFT added no path and left
			// dropType unchanged; initDropPath_newFunc passes dropType by reference to each tile,
			// so a tile can change it.
			enumCheckDropType dropType = enumCheckDropType.CheckDropType_LEFT;
			initDropPath_newFunc(ref bFlags, ref dropType);
			if(!bFlags && dropType == enumCheckDropType.CheckDropType_LEFT)
			{
				dropType = enumCheckDropType.CheckDropType_RIGHT;
				bFlags = false;
				initDropPath_newFunc(ref bFlags, ref dropType);
			}

			if (!bFlags)
			{
				return false;
			}

            m_tileMapInstance.m_bGridStableFlag = false;
            TileLayer layerElem = getLayerByName("elem");
            // Falls start row by row, left to right, from the soda line down to row 0, then from
            // soda line + 1 to the last row. With no soda, getSodaLine gives -1, the first loop is
            // empty, and the second covers the whole board from row 0.
            int nMaxSodaIndex = getSodaLine();
			for (int row = nMaxSodaIndex; row > -1; row--)
			{
				for (int col = 0; col < m_tileMapInstance.MapSize.x; col++)
				{
					int nKey = (int)(m_tileMapInstance.MapSize.x * row + col);
					int nRet  = dropTileFunc(nKey, true);
					if(nRet == 0){
						continue;
					}
					if(nRet == 1){
						return true;
					}
				}
			}
			for (int row = nMaxSodaIndex + 1; row < m_tileMapInstance.MapSize.y; row++)
			{
				for (int col = 0; col < m_tileMapInstance.MapSize.x; col++)
				{
                    int key = (int)(m_tileMapInstance.MapSize.x * row + col);
					int nRet = dropTileFunc(key, false);
					if (nRet == 0)
					{
						continue;
					}
					if (nRet == 1)
					{
						return true;
					}
				}
			}
			return true;
        }

		
		/// <summary>
		/// Starts the falls of elements that already have paths, in the same row order as
		/// dropOldElement_newFunc. It builds no new paths and does not clear m_acrossVector.
		/// </summary>
		public static void dropOldCrossElement_newFunc()
        {
			m_bElemCrossFlag = false;
			TileLayer layerElem = getLayerByName("elem");
			int nMaxSodaIndex = getSodaLine();
			for (int row = nMaxSodaIndex; row > -1; row--)
			{
				for (int col = 0; col < m_tileMapInstance.MapSize.x; col++)
				{
					int key = (int)(m_tileMapInstance.MapSize.x * row + col);
					Tile iterTile = layerElem.Tiles[key];
					if (iterTile == null)
					{
						continue;
					}
					if (!iterTile.canDrop())
					{
						continue;
					}
					int nPathCount = iterTile.m_dropPath.Count;
					if (nPathCount < 2)
					{
						continue;
					}
					iterTile.drop(true);
				}
			}
			for (int row = nMaxSodaIndex + 1; row < m_tileMapInstance.MapSize.y; row++)
			{
				for (int col = 0; col < m_tileMapInstance.MapSize.x; col++)
				{
					int key = (int)(m_tileMapInstance.MapSize.x * row + col);
					Tile iterTile = layerElem.Tiles[key];
					if (iterTile == null)
					{
						continue;
					}
					if (!iterTile.canDrop())
					{
						continue;
					}
					int nPathCount = iterTile.m_dropPath.Count;
					if (nPathCount < 2)
					{
						continue;
					}
					iterTile.drop(true);
				}
			}
		}
        
        
		/// <summary>
		/// True when the path's points lie in cells of two or more dir chains. Each point is
		/// converted to a grid cell, and the first cell seen for each chain tag is kept in the
		/// shared m_mapPathDirGrid, which is cleared at the start of every call.
		/// </summary>
		public static bool isDropPathHasElemCross(List<Vector2> dropPath)
        {
            int count = dropPath.Count;
            m_mapPathDirGrid.Clear();
            for (int i = 0; i < count; i++)
            {
                Vector2 checkPathPos = dropPath[i];
                Vector2 gridIndex = TransformPositionToGridIndex(checkPathPos);

                string dirTag = SodaUtil.getDirTagByGrid((int)gridIndex.y, (int)gridIndex.x);
				Grid dirGrid = new Grid((int)gridIndex.y, (int)gridIndex.x);
                bool hasDirKey = m_mapPathDirGrid.ContainsKey(dirTag);
				    
				if (!hasDirKey)
                {
                    m_mapPathDirGrid.Add(dirTag, dirGrid);
				}
                
            }
            if (m_mapPathDirGrid.Count < 2)
            {
                return false;
            }
            return true;
        }
        
		//-- Whether the direction path element has a cross path
		public static bool isDirPathHasElemNeedCrossDrop(string strDirTag, int key, Vector2 checkPathPos, bool bSodaFlag)
        {
			return false;
        }
        

        /// <summary>
        /// Asks every droppable element, chain by chain from tail to head, to extend its drop path.
        /// If any element reports a new segment, the whole pass runs again and bAddNewPathFlag is
        /// set for the caller. The return value is always true.
        /// </summary>
        public static bool initDropPath_newFunc(ref bool bAddNewPathFlag, ref enumCheckDropType dropType)
        {

			bool ret = false;
			TileLayer layerElem = getLayerByName("elem");
            foreach (var dirKey in m_tileMapInstance.m_dictTilesDir.Keys)
			{
				List<Tile> iterDir = m_tileMapInstance.m_dictTilesDir[dirKey];
				for (var i = iterDir.Count - 1; i >= 0; i--)
				{
					var row = iterDir[i].m_nRow;
					var col = iterDir[i].m_nCol;
					var key = (int)(m_tileMapInstance.MapSize.x * row + col);
					Tile elemTile = layerElem.Tiles[key];
					if (elemTile == null)
						continue;
					if (!elemTile.canDrop())
						continue;

					// row and col are passed by reference, so the tile may change them, but they
					// are fresh copies in each iteration and do not steer the loop.
					ret |= elemTile.initDropPath_new(ref row, ref col, ref dropType);
					// A path longer than 30 points clears ret for the whole pass so far, not only
					// for this tile. Another repeat then needs a later tile in the pass to report
					// a new segment.
					int nMaxPathCount = 30;
					if (elemTile.m_dropPath.Count > nMaxPathCount)
					{
						CookieLog.Log("--- elemTile.m_dropPath.Count:   " + elemTile.m_dropPath.Count);
						ret = false;
					}
				}
			}

			if(ret)
			{
				bAddNewPathFlag = true;
				initDropPath_newFunc(ref bAddNewPathFlag, ref dropType);
				
			}
			
			return true;
		}
        /// <summary>
        /// Clears the crossing list, then calls drop() on every droppable element, each chain from
        /// tail to head. No paths are built here.
        /// </summary>
        public static void dropOldElement_oldFunc()
        {
			m_tileMapInstance.m_acrossVector.Clear();

			TileLayer layerElem = getLayerByName("elem");
			foreach (var dirKey in m_tileMapInstance.m_dictTilesDir.Keys)
			{
				List<Tile> iterDir = m_tileMapInstance.m_dictTilesDir[dirKey];
				for (var i = iterDir.Count - 1; i >= 0; i--)
				{
					var row = iterDir[i].m_nRow;
					var col = iterDir[i].m_nCol;
					var key = (int)(m_tileMapInstance.MapSize.x * row + col);
					Tile elemTile = layerElem.Tiles[key];
					if (elemTile == null)
						continue;
					if (!elemTile.canDrop())
						continue;

					elemTile.drop();
				}
			}
        }
        
        /// <summary>
        /// Refills chain heads with new elements and starts their falls. Returns true at once while
        /// m_bElemCrossFlag is set; otherwise returns whether any element was created.
        /// </summary>
        public static bool dropNewElement_newFunc()
        {

			TileLayer layerElem = getLayerByName("elem");
			if (m_bElemCrossFlag)
			{
				return true;
			}

			int nStartPosX = TileMap.GetInstance().getSubBoardStartX();
			int nStartPosY = TileMap.GetInstance().getSubBoardStartY();
			int nEndPosX = TileMap.GetInstance().getSubBoardEndX();
			int nEndPosY = TileMap.GetInstance().getSubBoardEndY();


			TileLayer probLayer = getLayerByName("probability");
			TileLayer nutInfoLayer = getLayerByName("nutInfo");
			// Round offsets on each head tile count how far out the next spawn in this call must
			// start. They are reset for every chain first.
			foreach (var dirKey in m_tileMapInstance.m_dictTilesDir.Keys)
			{
				List<Tile> iterDir = m_tileMapInstance.m_dictTilesDir[dirKey];
				iterDir[0].m_nRoundx = 0;
				iterDir[0].m_nRoundy = 0;
			}

			TileLayer layerSoda = getLayerByName("soda");
			int waterRiseRandom = UnityEngine.Random.Range(3, 6);
			bool bProbFlag = true;
			// Probability tiles take part only while the game status is STATUS_RUNNING.
			if(m_tileMapInstance.m_enumGameStatus != enumGameStatus.STATUS_RUNNING)
			{
				bProbFlag = false;
			}
			bool bNewElemFlag = false;
			// Passes repeat until one spawns nothing. A head is refilled only when its elem cell
			// is empty again, which happens only if drop() has moved the previous spawn out of it.
			// Each further spawn into the same head then starts one more cell further out.
			while (true)
			{
				var bFinish = true;
				foreach (var dirKey in m_tileMapInstance.m_dictTilesDir.Keys)
				{
					List<Tile> iterDir = m_tileMapInstance.m_dictTilesDir[dirKey];
					var headRow = iterDir[0].m_nRow;
					var headCol = iterDir[0].m_nCol;
					var headKey = (int)(m_tileMapInstance.MapSize.x * headRow + headCol);
					
					// Heads covered by soda are never refilled here; sodaNewElement refills those
					// chains from their tail.
					if (layerSoda != null)
					{
						Tile sodaTile = layerSoda.Tiles[headKey];
						if (sodaTile != null)
						{
							continue;
						}
					}
					bool bCanDropFlag = layerElem.Tiles[headKey] == null && isCanDropGrid(headRow, headCol);
					if (!bCanDropFlag) {
						continue;
					}
					// The offset grows on the side tiles come from: TB adds 1 to the row, BT
					// subtracts 1, LR subtracts 1 from the column and RL adds 1. For a TB head at
					// row 0, col 2, the first spawn starts at the centre of cell (row 1, col 2)
					// and the second at row 2. DropDir_NULL leaves the offset as it is.
					switch (getGridDropDir(headRow, headCol)) {
						case enumDropDir.DropDir_TB:
							iterDir[0].m_nRoundx = 0;
							iterDir[0].m_nRoundy += 1;
							break;
						case enumDropDir.DropDir_BT:
							iterDir[0].m_nRoundx = 0;
							iterDir[0].m_nRoundy += -1;
							break;
						case enumDropDir.DropDir_LR:
							iterDir[0].m_nRoundx += -1;
							iterDir[0].m_nRoundy = 0;
							break;
						case enumDropDir.DropDir_RL:
							iterDir[0].m_nRoundx += 1;
							iterDir[0].m_nRoundy = 0;
							break;
					}
					int offRoundx = iterDir[0].m_nRoundx;
					int offRoundy = iterDir[0].m_nRoundy;
					string strElemType;
					Tile newElem = null;
					bool bNeedProp5Flag = false;
					// The spawn is chosen in priority order. A nut comes first, when the nutInfo
					// tile at the head is tagged "nutIn" and getRandomNutTile allows one. Then
					// comes a prop from the probability tile, then a bottle from
					// SwapCookieUtil.checkDropBottle, then a random tile.
					if(nutInfoLayer != null)
					{
						Tile nutTarget = nutInfoLayer.Tiles[headKey];
						if(nutTarget != null && nutTarget.tag == "nutIn")
						{
							if(getRandomNutTile(out newElem, headCol))
							{
								bNeedProp5Flag = true;
							}
						}
					}
					

					bool bProbElemFlag = false;
					// A probability tile inside the sub-board counts a rotation every time a spawn
					// reaches this check at its head, whether or not its prop is chosen.
					if(probLayer != null && newElem == null  && bProbFlag)
					{
						Tile probTile = probLayer.Tiles[headKey];
						if(probTile != null)
						{
							bool inXCorrect = probTile.m_nCol >= nStartPosX && !(probTile.m_nCol > nEndPosX - 1);
							bool inYCorrect = probTile.m_nRow >= nStartPosY && !(probTile.m_nRow > nEndPosY - 1);
							if(inXCorrect && inYCorrect)
							{
								probTile.m_nRotationTimes += 1;
							}

							
							string strTag = probTile.m_strTag;
							//-- Random bonus
							int nCustomProb = LevelDataMapUtil.instance.m_mapCustomProb[strTag];
							// m_mapCustomProb must contain the probability tile's tag. The draw is
							// 0 to 99, so a stored value of 20 picks the prop for draws 0 to 19,
							// which is 20 in 100.
							int nRandom = UnityEngine.Random.Range(0, 100);
							if(nRandom < nCustomProb)
							{
								bProbElemFlag = true;
								enumPROPTYPE enumPropType ;
								var retTag = getDropTileTagByCustomProbTag(strTag, out enumPropType);
								
								strElemType = retTag;
								newElem = getTileByTag(strElemType);
								newElem.m_enumPropType = enumPropType;
							}								
						}
					}
					

					if(newElem == null)
					{
						newElem = SwapCookieUtil.checkDropBottle();
					}

					if(newElem == null)
					{
						newElem = getRandomTile(out strElemType);
					}
					
					

					

					newElem.m_nRow = headRow;
					newElem.m_nCol = headCol;
					newElem.m_dirTag = dirKey;


					// The element is written into the head cell at once but placed at the offset
					// cell. Its two-point path runs from there to the head's centre.
					var desPos = GetGridIndexPosInWorldSpace(new Vector2(headCol + offRoundx, headRow + offRoundy));
					newElem.gameObject.transform.position = desPos;
					layerElem.Tiles[headKey] = newElem;
					
					var targetPos = GetGridIndexPosInWorldSpace(new Vector2(headCol, headRow));
					newElem.m_dropPath.Add(desPos);
					newElem.m_dropPath.Add(targetPos);

					newElem.drop();
					bNewElemFlag = true;
                    bFinish = false;
					
					m_tileMapInstance.m_bGridStableFlag = false;
				}
				if (bFinish)
				{
					break;
				}
			}
			return bNewElemFlag;
        }
        /// <summary>
        /// Same refill as dropNewElement_newFunc, without the return value, and it returns early
        /// when the elem layer is missing.
        /// </summary>
        public static void dropNewElement()
        {
			TileLayer layerElem = getLayerByName("elem");
			if (layerElem == null)
			{
				return;
			}
			if (m_bElemCrossFlag)
			{
				return;
			}

			int nStartPosX = TileMap.GetInstance().getSubBoardStartX();
			int nStartPosY = TileMap.GetInstance().getSubBoardStartY();
			int nEndPosX = TileMap.GetInstance().getSubBoardEndX();
			int nEndPosY = TileMap.GetInstance().getSubBoardEndY();


			TileLayer probLayer = getLayerByName("probability");
			TileLayer nutInfoLayer = getLayerByName("nutInfo");
			foreach (var dirKey in m_tileMapInstance.m_dictTilesDir.Keys)
			{
				List<Tile> iterDir = m_tileMapInstance.m_dictTilesDir[dirKey];
				iterDir[0].m_nRoundx = 0;
				iterDir[0].m_nRoundy = 0;
			}

			TileLayer layerSoda = getLayerByName("soda");
			int waterRiseRandom = UnityEngine.Random.Range(3, 6);
			bool bProbFlag = true;
			if(m_tileMapInstance.m_enumGameStatus != enumGameStatus.STATUS_RUNNING)
			{
				bProbFlag = false;
			}
			while (true)
			{
				var bFinish = true;
				foreach (var dirKey in m_tileMapInstance.m_dictTilesDir.Keys)
				{
					List<Tile> iterDir = m_tileMapInstance.m_dictTilesDir[dirKey];
					var headRow = iterDir[0].m_nRow;
					var headCol = iterDir[0].m_nCol;
					var headKey = (int)(m_tileMapInstance.MapSize.x * headRow + headCol);
					
					if (layerSoda != null)
					{
						Tile sodaTile = layerSoda.Tiles[headKey];
						if (sodaTile != null)
						{
							continue;
						}
					}
					bool bCanDropFlag = layerElem.Tiles[headKey] == null && isCanDropGrid(headRow, headCol);
					if (!bCanDropFlag) {
						continue;
					}
					switch (getGridDropDir(headRow, headCol)) {
						case enumDropDir.DropDir_TB:
							iterDir[0].m_nRoundx = 0;
							iterDir[0].m_nRoundy += 1;
							break;
						case enumDropDir.DropDir_BT:
							iterDir[0].m_nRoundx = 0;
							iterDir[0].m_nRoundy += -1;
							break;
						case enumDropDir.DropDir_LR:
							iterDir[0].m_nRoundx += -1;
							iterDir[0].m_nRoundy = 0;
							break;
						case enumDropDir.DropDir_RL:
							iterDir[0].m_nRoundx += 1;
							iterDir[0].m_nRoundy = 0;
							break;
					}
					int offRoundx = iterDir[0].m_nRoundx;
					int offRoundy = iterDir[0].m_nRoundy;
					string strElemType;
					Tile newElem = null;
					bool bNeedProp5Flag = false;
					if(nutInfoLayer != null)
					{
						Tile nutTarget = nutInfoLayer.Tiles[headKey];
						if(nutTarget != null && nutTarget.tag == "nutIn")
						{
							if(getRandomNutTile(out newElem, headCol))
							{
								bNeedProp5Flag = true;
							}
						}
					}
					

					bool bProbElemFlag = false;
					if(probLayer != null && newElem == null  && bProbFlag)
					{
						Tile probTile = probLayer.Tiles[headKey];
						if(probTile != null)
						{
							bool inXCorrect = probTile.m_nCol >= nStartPosX && !(probTile.m_nCol > nEndPosX - 1);
							bool inYCorrect = probTile.m_nRow >= nStartPosY && !(probTile.m_nRow > nEndPosY - 1);
							if(inXCorrect && inYCorrect)
							{
								probTile.m_nRotationTimes += 1;
							}

							
							string strTag = probTile.m_strTag;
							//-- Random bonus
							int nCustomProb = LevelDataMapUtil.instance.m_mapCustomProb[strTag];
							int nRandom = UnityEngine.Random.Range(0, 100);
							if(nRandom < nCustomProb)
							{							
								bProbElemFlag = true;
								enumPROPTYPE enumPropType ;
								var retTag = getDropTileTagByCustomProbTag(strTag, out enumPropType);
								
								strElemType = retTag;
								newElem = getTileByTag(strElemType);
								newElem.m_enumPropType = enumPropType;
							}								
						}
					}
					

					if(newElem == null)
					{
						newElem = SwapCookieUtil.checkDropBottle();
					}

					if(newElem == null)
					{
						newElem = getRandomTile(out strElemType);
					}
					
					

					

					newElem.m_nRow = headRow;
					newElem.m_nCol = headCol;
					newElem.m_dirTag = dirKey;


					var desPos = GetGridIndexPosInWorldSpace(new Vector2(headCol + offRoundx, headRow + offRoundy));
					newElem.gameObject.transform.position = desPos;
					layerElem.Tiles[headKey] = newElem;

					var targetPos = GetGridIndexPosInWorldSpace(new Vector2(headCol, headRow));
					newElem.m_dropPath.Add(desPos);
					newElem.m_dropPath.Add(targetPos);
					
					newElem.drop();
					bFinish = false;
					m_tileMapInstance.m_bGridStableFlag = false;
				}
				if (bFinish)
				{
					break;
					}
				}
		}

		/// <summary>
		/// Maps a probability tile tag to the tag of the element to spawn and its prop type.
		/// Colour-based props use the level's base drop tag from LevelDropParamLoader plus a
		/// suffix. Pretzel and elem7 carry PropType_NULL, and an unknown tag gives an empty string
		/// with PropType_NULL.
		/// </summary>
		public static string getDropTileTagByCustomProbTag(string strCustomProbTag, out enumPROPTYPE enumPropType)
		{
			var nLevelId = LevelDataMapUtil.instance.m_nLevelID;
			enumPropType = enumPROPTYPE.PropType_NULL;
			var strTag = string.Empty;
			if (strCustomProbTag == "pretzelProb")
			{
				strTag = "pretzel";
			}
			else if(strCustomProbTag == "elem7Prob")
			{
				strTag = "elem7";
			}
			else if (strCustomProbTag == "fishProb")
			{
				string baseTag = LevelDropParamLoader.getInstance().getCustomBaseDropTag(nLevelId);
				strTag = baseTag + "_fish";
				enumPropType = enumPROPTYPE.PropType_FISH;
			}
			else if (strCustomProbTag == "bombProb")
			{
				string baseTag = LevelDropParamLoader.getInstance().getCustomBaseDropTag(nLevelId);
				strTag = baseTag + "_T";
				enumPropType = enumPROPTYPE.PropType_T;
			}
			else if (strCustomProbTag == "hvProb")
			{
				string baseTag = LevelDropParamLoader.getInstance().getCustomBaseDropTag(nLevelId);
				strTag = baseTag + "_4V";
				enumPropType = enumPROPTYPE.PropType_4V;
				// Line props are split evenly: draws 0 to 49 out of 0 to 99 switch the vertical
				// "_4V" to the horizontal "_4H".
				var rand = UnityEngine.Random.Range(0, 100);
				if (rand < 50)
				{
					strTag = baseTag + "_4H";
					enumPropType = enumPROPTYPE.PropType_4H;
				}
			}
			else if (strCustomProbTag == "cubeProb")
			{
				strTag = "elem_5";
				enumPropType = enumPROPTYPE.PropType_5;
			}
			else if (strCustomProbTag == "3in1Prob")
			{
				string baseTag = LevelDropParamLoader.getInstance().getCustomBaseDropTag(nLevelId);
				// Random.Range(1, 4) yields 1 to 3, an equal choice between fish, T and line. The
				// line case then splits again between 4V and 4H.
				var rand = UnityEngine.Random.Range(1, 4);
				switch (rand)
				{
					case 1:
						strTag = baseTag + "_fish";
						enumPropType = enumPROPTYPE.PropType_FISH;
						break;
					case 2:
						strTag = baseTag + "_T";
						enumPropType = enumPROPTYPE.PropType_T;
						break;
					case 3:
						strTag = baseTag + "_4V";
						enumPropType = enumPROPTYPE.PropType_4V;
						var rand2 = UnityEngine.Random.Range(0, 100);
						if (rand2 < 50)
						{
							strTag = baseTag + "_4H";
							enumPropType = enumPROPTYPE.PropType_4H;
						}
						break;
					default:
						break;
				}				
			}
			return strTag;
		}

		/// <summary>
		/// Refills chains from their tail when the tail cell has soda. Each empty tail cell that
		/// can take a drop gets a bottle or a random element, which then falls into it. The method
		/// returns early without an elem or soda layer.
		/// </summary>
		public static void sodaNewElement()
        {
			TileLayer layerElem = getLayerByName("elem");
			if (layerElem == null)
			{
				return;
			}
			TileLayer layerSoda = getLayerByName("soda");
			if (layerSoda == null)
			{
				return;
			}


			int offsetNextRow = 1;			
			while(true)
			{
				var bFinished = true;
				foreach (var dirKey in m_tileMapInstance.m_dictTilesDir.Keys)
				{
					List<Tile> iterDir = m_tileMapInstance.m_dictTilesDir[dirKey];
					// The tail is the chain's last entry.
					var row = iterDir[iterDir.Count - 1].m_nRow;
					var col = iterDir[iterDir.Count - 1].m_nCol;
					var key = (int)(m_tileMapInstance.MapSize.x * row + col);
					Tile sodaTile = layerSoda.Tiles[key];
					if (sodaTile == null)
					{
						continue;
					}

					Tile iterTile = layerElem.Tiles[key];
					if (iterTile == null && isCanDropGrid(row, col))
					{
						string strElemType;
						Tile newElem = SwapCookieUtil.checkDropBottle();
						if(newElem == null)
						{
							newElem = getRandomTile(out strElemType);
						}
						
						newElem.m_nRow = row;
						newElem.m_nCol = col;
						newElem.m_dirTag = dirKey;
						// The start row moves one further below the tail on each pass (row - 1,
						// then row - 2, and so on). Elements spawned into the same tail in later
						// passes therefore start further out, as in dropNewElement_newFunc.
						var desPos = GetGridIndexPosInWorldSpace(new Vector2(col, row - offsetNextRow));
						newElem.gameObject.transform.position = desPos;
						layerElem.Tiles[key] = newElem;

						var targetPos = GetGridIndexPosInWorldSpace(new Vector2(col, row));

						newElem.m_dropPath.Add(desPos);
						newElem.m_dropPath.Add(targetPos);

						newElem.drop();

						bFinished = false;
					}
				}
				offsetNextRow++;
				
				if(bFinished)
				{
					break;
				}
			}			
		}

		/// <summary>
		/// Non-booster form; see the two-argument overload.
		/// </summary>
		public static void useRemovePropInKey(int nKey)
		{
			useRemovePropInKey(nKey, false);
		}

        //-- Eliminate a single grid of elements
        public static void useRemovePropInKey(int nKey, bool bBoosterFlag)
        {
			//-- Eliminate a grid of elements
			TileLayer layerElem = getLayerByName("elem");
			// Applies one hit to a cell, taking the top layer that applies. A movable elem_5 prop
			// is activated instead. After that, net, netTerrain, trans, a pretzel, cookie and coc
			// each absorb the hit and end the call, ice and bubble are both hit without ending it,
			// and the element comes last. With bBoosterFlag set, some targets are removed at once
			// through the map instead of being marked for the later removal pass.
			Tile elem = layerElem.Tiles[nKey];
			if (elem != null && elem.isCanMoveProp() && elem.m_strTag == "elem_5")
			{
				//-- UFO props
				bool bHasContainFlag = m_tileMapInstance.m_listActiveProp5s.Contains(elem);
				// Each elem_5 is activated once: m_listActiveProp5s records it, and a repeat hit
				// returns here.
				if (bHasContainFlag)
				{
					return;
				}
				m_tileMapInstance.m_listActiveProp5s.Add(elem);
				
				ParticleEffectObj.CreateAndShow(elem, enumParticleEffectType.EnumPSEffectType_BOMBT2);
				ParticleEffectObj.CreateAndShow(elem, enumParticleEffectType.EnumPSEffectType_PROP5_ENERGY);
				return;
			}

			TileLayer cocLayer = getLayerByName("coc");
			TileLayer iceLayer = getLayerByName("ice");
			TileLayer netLayer = getLayerByName("net");
			TileLayer transLayer = getLayerByName("trans");
			TileLayer cockieLayer = getLayerByName("cookie");
			TileLayer netTerrainLayer = getLayerByName("netTerrain");
			TileLayer bubbleLayer = getLayerByName("bubble");

			bool bPretzelFlag = false;
			if (elem != null)
			{
				// An element that is already marked ends the call. If its m_bHasRemoved flag is
				// set, the flag is cleared and logged.
				if (elem.m_bIsNeedRemove)
				{
					if(elem.m_bHasRemoved)
					{
						elem.m_bHasRemoved = false;
						CookieLog.Log("--1---?????????--------" + nKey);
					}
					return;
				}

				if (elem.m_strTag.Contains("rainbowcake"))
				{
					return;
				}

				if (elem.m_strTag.Contains("pretzel"))
				{
					bPretzelFlag = true;
				}

			}
			Tile netTile = netLayer.Tiles[nKey];
			if (netTile != null)
			{
				// A covered element loses its pending prop5 target flag, because the cover takes
				// the hit.
				if(elem != null)
				{
					elem.m_bUsedProp5Flag = false;
				}

				if (!netTile.m_bIsNeedRemove)
				{
					// A booster removes the net at once unless the cell holds a pretzel; otherwise
					// the net is marked. A net that is already marked is left alone, and the
					// element beneath is untouched either way.
					if (bBoosterFlag && !bPretzelFlag)
					{
						netTile.m_bIsNeedRemove = true;
						m_tileMapInstance.removeNonBaseElemTile(ref netTile);
					}
					else
					{
						markTileNeedRemove(ref netTile);
					}					
				}
				return;
			}

			Tile netTerrainTile = netTerrainLayer.Tiles[nKey];
			if (netTerrainTile != null)
			{
				if (elem != null)
				{
					elem.m_bUsedProp5Flag = false;
				}

				if (!netTerrainTile.m_bIsNeedRemove)
				{
					if (bBoosterFlag && !bPretzelFlag)  
					{
						netTerrainTile.m_bIsNeedRemove = true;
						m_tileMapInstance.removeNonBaseElemTile(ref netTerrainTile);
					}
					else
					{
						markTileNeedRemove(ref netTerrainTile);
					}
					// Only a netTerrain hit sets m_bRemoveNetTerrainFlag on the map.
					m_tileMapInstance.m_bRemoveNetTerrainFlag = true;
				}
				return;
			}

			Tile transTile = transLayer.Tiles[nKey];
			if (transTile != null)
			{
				if (elem != null)
				{
					elem.m_bUsedProp5Flag = false;
				}

				if (!transTile.m_bIsNeedRemove)
				{
					// A booster removes trans at once only for the tag "trans1"; other trans tags
					// are marked.
					if (bBoosterFlag && transTile.m_strTag == "trans1") {
						transTile.m_bIsNeedRemove = true;
						m_tileMapInstance.removeNonBaseElemTile(ref transTile);
					}
					else {
						markTileNeedRemove(ref transTile);
					}
				}
				return;
			}


			// A pretzel not under net, netTerrain or trans is removed at once by a booster and
			// marked otherwise. Nothing beneath it is hit.
			if (bPretzelFlag)
			{
				if (bBoosterFlag)
				{
					elem.m_bIsNeedRemove = true;
					m_tileMapInstance.removeTile(elem.gameObject);
				}
				else {
					markTileNeedRemove(ref elem);
				}
				return;
			}
			
			Tile cockieTile = cockieLayer.Tiles[nKey];
			if (cockieTile != null)
			{
                if (elem != null)
                {
                    elem.m_bUsedProp5Flag = false;
                }

				if (!cockieTile.m_bIsNeedRemove)
				{
					if (bBoosterFlag) {
						cockieTile.m_bIsNeedRemove = true;
						m_tileMapInstance.removeNonBaseElemTile(ref cockieTile);
					}
					else {
						markTileNeedRemove(ref cockieTile);
					}
				}
				return;
			}


            Tile cocTile = cocLayer.Tiles[nKey];
            if (cocTile != null)
            {
                if (elem != null)
                {
                    elem.m_bUsedProp5Flag = false;
                }
                
				if (!cocTile.m_bIsNeedRemove)
				{
					// Booster removal applies only to "coc1". Any hit that reaches an unmarked coc
					// sets the map's black or white coc flag according to its tag.
					if(bBoosterFlag && cocTile.m_strTag == "coc1"){
						cocTile.m_bIsNeedRemove = true;
						m_tileMapInstance.removeNonBaseElemTile(ref cocTile);
					}else{
						markTileNeedRemove(ref cocTile);
					}
					if(cocTile.m_strTag == "blackcoc")
					{
						m_tileMapInstance.m_bDelBlackCocFlag = true;
					}
					else
					{
						m_tileMapInstance.m_bDelWhiteCocFlag = true;
					}
				}
                return;
            }

			// Ice and bubble do not end the call, so the element on the same cell is hit too. The
			// bubble layer must exist.
			Tile iceTile = iceLayer.Tiles[nKey];
			if (iceTile != null && !iceTile.m_bIsNeedRemove)
			{
				if(bBoosterFlag && iceTile.m_strTag == "ice1"){
					iceTile.m_bIsNeedRemove = true;
					m_tileMapInstance.removeNonBaseElemTile(ref iceTile);
					}else{
					markTileNeedRemove(ref iceTile);
				}
				
			}

			Tile bubbleTile = bubbleLayer.Tiles[nKey];
			if (bubbleTile != null && !bubbleTile.m_bIsNeedRemove)
			{
				if(bBoosterFlag ){
					bubbleTile.m_bIsNeedRemove = true;
					m_tileMapInstance.removeNonBaseElemTile(ref bubbleTile);
					}else{
					markTileNeedRemove(ref bubbleTile);
				}
			}

			// Nut elements are never hit. A booster removes a plain element at once only when it
			// has no prop and remove type 0. A prop, or a tile with remove bits, goes through
			// markTileNeedRemove so its effects run.
			if (elem != null)
			{
				if(elem.m_strTag.Contains("nut")){
					return;
				}
				if (!elem.m_bIsNeedRemove)
				{
					bool bHasPropCant = (elem.m_nRemoveType != 0? true : false);  
					if(bBoosterFlag && (!bHasPropCant) && elem.m_enumPropType == enumPROPTYPE.PropType_NULL){
						elem.m_bIsNeedRemove = true;
						m_tileMapInstance.removeTile(elem.gameObject);
					}else{
						markTileNeedRemove(ref elem);
					}
				}
				return;
			}
		}

        
		//-- Gets the index row height in the current board
		public static int getSodaIndexHeightInCurMap()
		{
			// Number of rows from the sub-board's first row through the soda line. A soda line at
			// row 6 with the sub-board starting at row 2 gives 5; with no soda and a start of 0
			// the result is 0.
			int nSodaIndex = getSodaLine();
			int yStart = m_tileMapInstance.getSubBoardStartY();
			float yEnd = m_tileMapInstance.MapSize.y;
			int ret = nSodaIndex + 1 - yStart;
			return ret;
		}
		/// <summary>
		/// True once the soda line has reached the last map row.
		/// </summary>
		public static bool isSodaFull()
        {
            int sodaIndex = getSodaLine();
            if(sodaIndex >= m_tileMapInstance.MapSize.y - 1)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Highest row index holding any soda tile, found by scanning from the last row backwards,
        /// or -1 when there is none. The soda layer must exist.
        /// </summary>
        public static int getSodaLine()
        {
			TileLayer layerSoda = getLayerByName("soda");
			int ret = -1;
			for (var row = (int)(m_tileMapInstance.MapSize.y - 1); row >= 0; row--)
			{
				for (var col = 0; col < (int)(m_tileMapInstance.MapSize.x); col++)
				{
					var key = (int)(m_tileMapInstance.MapSize.x * row + col);
					Tile sodaTile = layerSoda.Tiles[key];
					if (sodaTile != null)
					{
						ret = row;
						return ret;
					}
				}
			}
			return ret;
		}

		//-- Applied soda bottles
		public static void useSodaBottle(Tile bottletile)
        {
            // Raises the soda by one row by filling every column of the row after the soda line
            // with inactive soda1 tiles. Nothing happens once the soda is full.
            int sodaIndex = getSodaLine();
            if (sodaIndex >= m_tileMapInstance.MapSize.y - 1)
            {
                return;
            }

			float maxCol = m_tileMapInstance.MapSize.x;
			float maxRow = m_tileMapInstance.MapSize.y;

			// desToY is the world y handed to waterRise. With MapSize.y = 9, middleRow = 5.0, so a
			// soda line at row 3 gives 3 + 2 - 5 = 0. Only bottles with m_bRiseWaterFlag trigger
			// the rise; the soda tiles are added either way.
			var middleRow = maxRow / 2.0f + 0.5f;

			float desToY = sodaIndex + 2 - middleRow;
			if(bottletile.m_bRiseWaterFlag)
			{
				LevelDataMapUtil.instance.waterRise(desToY);
			}

			TileLayer layer = getLayerByName("soda");
			// Each new soda tile takes the dir tag of its cell and replaces any soda reference
			// there. With no soda yet (line -1), this fills row 0.
			for (var col = 0; col < m_tileMapInstance.MapSize.x; col++)
			{
				string strDir = getDirTagByGrid(sodaIndex + 1, col);
				var key = (int)(m_tileMapInstance.MapSize.x * (sodaIndex + 1) + col);
				Tile sodaTile = getTileByTag("soda1");
				sodaTile.m_nRow = sodaIndex + 1;
				sodaTile.m_nCol = col;
				sodaTile.m_dirTag = strDir;
				var desPos = GetGridIndexPosInWorldSpace(new Vector2(col, sodaIndex + 1));
				sodaTile.gameObject.transform.position = desPos;
				layer.Tiles[key] = sodaTile;
                sodaTile.gameObject.SetActive(false);
			}
		}

        //-- The bee prop has reached its target
        public static void setUseFishComplete(System.Object obj)
        {
			// Completion of the fish flight. It plays the pre-crush effect at the target, clears
			// every fish-target mark on the target cell so the cell can be chosen again, hits the
			// cell with booster strength, and ends the fish phase on the map.
			object[] arrayParam = obj as object[];
            TILEPOINT targetPoint = arrayParam[0] as TILEPOINT;
			Vector2 targetPos = new Vector2(targetPoint.pos.x, targetPoint.pos.y);
            
            useEffect(targetPos, enumParticleEffectType.EnumPSEffectType_FISH_PRECRUSH);
			Vector2 gridIndex = TransformPositionToGridIndex(targetPos);
			var row = (int)gridIndex.y;
			var col = (int)gridIndex.x;
			var key = (int)(m_tileMapInstance.MapSize.x * row + col);
            resetFishTargetGrid(key);
			useRemovePropInKey(key, true);

			m_tileMapInstance.m_bUseFishPropTime = false;
            m_tileMapInstance.m_fStableTime = 0.0f;
        }


		/// <summary>
		/// The flight time is the constant Config.FISHFLYTIME. The call also plays the flight
		/// sound, so it should run once per flight.
		/// </summary>
		public static float getFishFlyTime(float fDis)
		{
			AudioManager.instance.PlayBeeSwimSound();
			return Config.FISHFLYTIME;
		}

        
		/// <summary>
		/// Curved path for the fish. The control point is the segment's midpoint plus the
		/// half-segment rotated 90 degrees to one side or the other.
		/// </summary>
		public static LTBezierPath getFishFlyPath(Vector3 strtPos, Vector3 endPos)
		{
			Vector3 middlePos = (strtPos + endPos) / 2.0f;
			Vector3 offSet = endPos - middlePos;
			// Example: start (0, 0) and end (2, 0) give midpoint (1, 0) and half-offset (1, 0), so
			// the two candidates are (1, 1) and (1, -1).
			Vector3 midPosOffSet1 = new Vector3(-offSet.y, (offSet.x), offSet.z);
			Vector3 midPosOffSet2 = new Vector3(offSet.y, (-offSet.x), offSet.z);

			Vector3 setPos1 = midPosOffSet1 + middlePos;
			Vector3 setPos2 = midPosOffSet2 + middlePos;
            // The random factor from 0.6 to 1.5 scales the candidates' world coordinates about the
            // origin, not their distance from the midpoint; (1, 1) at 1.2 becomes (1.2, 1.2).
            float rate = UnityEngine.Random.Range(0.6f, 1.5f);
            setPos1 *= rate;
            setPos2 *= rate;
			Vector3 transferPos = setPos1;
			// If the first candidate falls outside the square from -4.5 to 4.5, the second is used
			// without being checked.
			if (transferPos.x < -4.5f || transferPos.x > 4.5f || transferPos.y < -4.5f || transferPos.y > 4.5f)
			{
				transferPos = setPos2;
			}
			LTBezierPath srcPath = new LTBezierPath(new Vector3[] { strtPos, transferPos, transferPos, endPos });
            return srcPath;
			
		}
		
		/// <summary>
		/// Launches a fish prop. It picks and reserves a target, shows the selection and flight
		/// effects, and consumes the prop tile. It then tweens the flight effect along
		/// getFishFlyPath, with setUseFishComplete as the completion.
		/// </summary>
		public static void useFish(Tile proptile)
		{
			m_tileMapInstance.m_bUseFishPropTime = true;
			m_tileMapInstance.m_bGridStableFlag = false;
			var targetPos = new Vector3(0.0f, 0.0f, 0.0f);
            
            // fishSelectRandomTile also reserves the target. When nothing is found, targetPos
            // becomes the prop's own position and the fish lands where it started.
            enumTILETYPE enumType = fishSelectRandomTile(ref proptile, ref targetPos, false);
            var srcPos = proptile.transform.position;
			float dis = Vector3.Distance(srcPos, targetPos);
			float fFlyTime = getFishFlyTime(dis);

			var pg = ParticleEffectObj.CreateAndShow((Vector2)targetPos, enumParticleEffectType.EnumPSEffectType_FishSel);
			pg.delayRemoveEffect(fFlyTime);

			var flyPg = ParticleEffectObj.CreateAndShow(proptile, enumParticleEffectType.EnumPSEffectType_FISHFLY);
			GameObject effectGo = flyPg.getEffectGO();
			flyPg.delayRemoveEffect(fFlyTime);

			// A jam bee carries jam: if the target cell can grow jam, the growth is scheduled for
			// the moment the flight ends.
			if(proptile.m_bJamBeeFlag)
			{
				SodaJamUtil.addBeeJamToTile(flyPg);
				Vector2 gridIndex = TransformPositionToGridIndex(targetPos);
				var row = (int)gridIndex.y;
				var col = (int)gridIndex.x;
				var key = (int)(TileMap.GetInstance().MapSize.x * row + col);
				bool bCanGrowJam = SodaJamUtil.isCanGrowJam(key);
				if(bCanGrowJam)
				{
					SodaJamUtil.delayGrowJam(key, fFlyTime);
				}
			}

            

			int propKey = (int)(TileMap.GetInstance().MapSize.x * proptile.m_nRow + proptile.m_nCol);
            // With Config.SUPERFISHFLAG, a grid element loses its prop type and gets remove type
            // 65535, every neighbour bit, before its own cell is hit. Otherwise a grid element's
            // cell is hit, while a fish that is not on the grid, such as the bee made in useProp,
            // just has its GameObject destroyed.
            if (Config.SUPERFISHFLAG && proptile.m_bGridElemFlag)
            {
                proptile.m_enumPropType = enumPROPTYPE.PropType_NULL;
                proptile.m_bStableFlag = true;
                
                proptile.m_nRemoveType = 65535;
                useRemovePropInKey(propKey, true);
            }
            else
            {
                proptile.m_bStableFlag = true;
                if (proptile.m_bGridElemFlag) {
                    useRemovePropInKey(propKey, true);
                }
                else {
                    GameObject.DestroyObject(proptile.gameObject);
                }
            }

            // The effect object flies, not the tile, which was already consumed above.
            LTBezierPath srcPath = getFishFlyPath(srcPos, targetPos);
            LTDescr effectFishTween = LeanTween.move(effectGo, srcPath.pts, fFlyTime).setOrientToPath2d(true);
			TILEPOINT tp = new TILEPOINT();
			tp.pos = targetPos;
			object[] arrayData = new object[]
			{
				tp
			};
            effectFishTween.setOnComplete(setUseFishComplete).setOnCompleteParam(arrayData);
        }

		//-- Props flash effect
		public static void useEffect(Tile proptile, enumParticleEffectType enumType)
        {
            // Tile-anchored effect, removed after 3 s, or after 5 s for the swap-two-5 effect.
            var pg = ParticleEffectObj.CreateAndShow(proptile, enumType);
			float delayTime = 3.0f;
			if(enumType ==  enumParticleEffectType.EnumPSEffectType_EFFECTSWAPTWO5)
			{
				delayTime = 5.0f;
			}
            pg.delayRemoveEffect(delayTime);
        }
		
		//-- Props for spotlight effects
		public static BoosterEffectObj useGameItemSelEffect(Vector3 posEffect, string strGameItemKey)
		{
			BoosterEffectObj effect = BoosterEffectObj.CreateAndShow(posEffect, strGameItemKey);
			
			return effect;
		}
		//-- Props flash effect
		public static void useEffect(Vector2 posEffect, enumParticleEffectType enumType)
        {
            var pg = ParticleEffectObj.CreateAndShow(posEffect, enumType);
			// Position effect, removed after 2.2 s by default, after m_fProp5Time + 0.2 for prop5
			// energy, and after 5 s for the cookie blast.
			float delayTime = 1.2f + 1.0f;
			if(enumType == enumParticleEffectType.EnumPSEffectType_PROP5_ENERGY)
			{
				delayTime = m_fProp5Time + 0.2f;
			}
			if(enumType == enumParticleEffectType.EnumPSEffectType_COOKIEBLAST)
			{
				delayTime = 5.0f;
			}
            pg.delayRemoveEffect(delayTime);
        }

        
        

        /// <summary>
        /// Shows the BOMBT2 effect on the cell's top cover: the netTerrain tile if there is one,
        /// else the net tile, else the tile itself. Returns at once for null, and both layers must
        /// exist.
        /// </summary>
        public static void setUseProp5PsEffect(Tile tile)
        {
            if (tile == null)
            {
                return;
            }
            
            Tile srcTile = tile;

            var row = tile.m_nRow;
            var col = tile.m_nCol;
            TileLayer netLayer = getLayerByName("net");
			TileLayer netTerrainLayer = getLayerByName("netTerrain");
			var srckey = (int)(TileMap.GetInstance().MapSize.x * row + col);
            Tile srcElemNetTile = netLayer.Tiles[srckey];

			if (srcElemNetTile != null)
			{
				srcTile = srcElemNetTile;
			}

			Tile srcElemNetTerrainTile = netTerrainLayer.Tiles[srckey];

			if (srcElemNetTerrainTile != null)
			{
				srcTile = srcElemNetTerrainTile;
			}

			var pg = ParticleEffectObj.CreateAndShow(srcTile, enumParticleEffectType.EnumPSEffectType_BOMBT2);
        }

		/// <summary>
		/// Marks an unmarked target as a pending prop5 hit and shows the lightning from the prop.
		/// Targets that are already marked are ignored.
		/// </summary>
		public static void useProp5(Tile proptile, Tile targettile)
		{
			if (targettile.m_bIsNeedRemove)
			{
				return;
			}

			targettile.m_bUsedProp5Flag = true;
			targettile.m_bUseProp5Complete = false;
			//-- Set the ray Blast effect
			useProp5Effect(proptile, targettile);
		}

		/// <summary>
		/// The bolt is parented to the effects object and removed after m_fProp5Time + 0.2 s.
		/// </summary>
		public static void useProp5Effect(Tile proptile, Tile targettile)
		{
			var lb = LightningBolt.CreateAndShow(proptile, targettile, LevelDataMapUtil.instance.m_objEffectDir.transform);
			lb.delayRemoveEffect(m_fProp5Time + 0.2f);
		}

		public static string getRandomBaseElemTag()
		{
			//-- Random select one element from 1-6

			TileLayer layerElem = getLayerByName("elem");
			// Picks a base colour from "elem1" to "elem6" that is common on the board. It makes up
			// to 10 random tries and returns at once when it finds a fourth tile of that colour
			// that can be a fish target. Otherwise it returns the last colour seen with at least
			// one such tile, or an empty string. Matching uses the GameObject tag, so only tiles
			// tagged exactly with the colour count.
			int nEnd = (int)(m_tileMapInstance.MapSize.x * m_tileMapInstance.MapSize.y - 1);

			string strRetTag = string.Empty;
			var nTimer = 0;
			do
			{
				nTimer++;
				var rnd = UnityEngine.Random.Range(0, 6);
				var strRndTag = String.Format("elem{0}", rnd + 1);
				var nFoundCount = 0;
				for(var i = 0; i <= nEnd; i++)
				{
					var iterTile = layerElem.Tiles[i];
					if(iterTile == null)
					{
						continue;
					}
					if (iterTile.tag == strRndTag && isTileFishTargetEnable(iterTile))
					{
						nFoundCount++;
						strRetTag = strRndTag;
					}
				    
				    if (nFoundCount > 3)
				    {
				        return strRndTag;
				    }
                }
                
            } while (nTimer < 10);

            return strRetTag;            
		}

		//-- Apply props
		public static void useProp(Tile proptile)
		{
			// Fires a prop without booster-strength hits.
			useProp(proptile, false);
		}

		//-- Apply props
		public static void useProp(Tile proptile, bool bImmediately)
		{
			// Fires a prop tile according to its m_enumPropType, then fires any props it caught. A
			// prop fires only while stable, and the flag is cleared at once, so a tile reached
			// again during the same chain is skipped unless a case below makes it stable again.
			// bImmediately is passed to useRemovePropInKey as its booster flag.
			if (proptile == null)
			{
				return;
			}
			if (!proptile.m_bStableFlag)
			{
				return;
			}

			proptile.m_bStableFlag = false;
			var row = proptile.m_nRow;
			var col = proptile.m_nCol;

			var proptileKey = (int)(m_tileMapInstance.MapSize.x * row + col);
			TileLayer layerElem = getLayerByName("elem");
			TileLayer cocLayer = getLayerByName("coc");
			TileLayer iceLayer = getLayerByName("ice");
			TileLayer netLayer = getLayerByName("net");
			TileLayer netTerrainLayer = getLayerByName("netTerrain");
			TileLayer transLayer = getLayerByName("trans");
            TileLayer cookieLayer = getLayerByName("cookie");
			
            int nStartCol = m_tileMapInstance.getSubBoardStartX();
            int nStartRow = m_tileMapInstance.getSubBoardStartY();
            int nEndCol = m_tileMapInstance.getSubBoardEndX();
            int nEndRow = m_tileMapInstance.getSubBoardEndY();


            // Props caught by the blast are collected here instead of being hit in place, and are
            // fired after the switch.
            List<Tile> jewelToRemove = new List<Tile>();

			switch (proptile.m_enumPropType)
			{
				// Prop5: every tile of the chosen colour in the sub-board gets a lightning hit.
				// The prop itself is then scaled, and removeProp5 removes it after m_fProp5Time +
				// 0.1 s.
				case enumPROPTYPE.PropType_5:
				{
						m_tileMapInstance.m_bSwapProp5AndBaseElem = true;
						AudioManager.instance.PlayElectricSound();
						
						proptile.m_enumPropType = enumPROPTYPE.PropType_NULL;
						CookieLog.Log("--- case enumPROPTYPE.PropType_5 ---");
						m_tileMapInstance.m_bGridStableFlag = false;
						
						m_tileMapInstance.m_bCheckUseProp5 = true;
						
						
						// Colour choice: for a "_bottle" tag, the colour is the part before it, so
						// "elem3_bottle" gives "elem3". A tag with no underscore is itself the
						// colour, and any other tag, such as "elem_5", keeps the random common
						// colour.
						var basicElemTag = getRandomBaseElemTag();
						int nTagPart = proptile.m_strTag.IndexOf("_bottle");
						if(nTagPart != -1)
						{
							basicElemTag = proptile.m_strTag.Substring(0, nTagPart);
						}
						else
						{
							nTagPart = proptile.m_strTag.IndexOf('_');
							if(nTagPart == -1)
							{
								basicElemTag = proptile.m_strTag;
							}
						}
						for (var i = nStartRow; i < nEndRow; i++)
						{
							for (var j = nStartCol; j < nEndCol; j++)
							{
								var key = (int)(m_tileMapInstance.MapSize.x * i + j);
								Tile iterTile = layerElem.Tiles[key];
								if (iterTile == null)
								{
									continue;
								}
								// Matching is by substring, so "elem3" also catches "elem3_4H" and
								// any other tag containing it. Tiles covered by cookie, coc or
								// trans, marked tiles and 2T props are left out.
								if (iterTile.m_strTag.Contains(basicElemTag))
								{
									Tile cookieIterTile = cookieLayer.Tiles[key];
									if (cookieIterTile != null)
									{
										continue;
									}
									Tile cocIterTile = cocLayer.Tiles[key];
									if (cocIterTile != null)
									{
										continue;
									}
									Tile transIterTile = transLayer.Tiles[key];
									if (transIterTile != null)
									{
										continue;
									}
                                    if (iterTile.m_bIsNeedRemove)
                                    {
                                        continue;
                                    }
									if ( iterTile.m_enumPropType == enumPROPTYPE.PropType_2T)
									{
										continue;
									}
									
										useProp5(proptile, iterTile);
									SodaJamUtil.checkProp5TargetJamEnable(proptile, proptile, iterTile);
								}
							}
						}

						var enumType = enumParticleEffectType.EnumPSEffectType_PROP5_ENERGY;
						ParticleEffectObj pg = ParticleEffectObj.CreateAndShow(proptile, enumType);
						proptile.m_bStableFlag = false;
						m_tileMapInstance.delaySetElemStableFlag(m_fProp5Time, proptile);
						// Remove type 3 sets bits 1 and 2, so the prop's later removal hits
						// adjacent coc and trans tiles.
						proptile.m_nRemoveType = 3;
						
						proptile.m_enumPropType = enumPROPTYPE.PropType_NULL;

						LTDescr scaleTween = LeanTween.scale(proptile.gameObject, new Vector3(1.1f, 1.1f, 1.0f), m_fProp5Time + 0.1f);
                        
						scaleTween.setOnComplete(m_tileMapInstance.removeProp5).setOnCompleteParam(proptile.gameObject);
					}
					break;
				// T bomb: hits the 3 by 3 block around the prop, clipped to the sub-board. The
				// prop is made stable again here, and its own cell, still a T, gets remove type 3
				// and is hit like the others.
				case enumPROPTYPE.PropType_T:
					{
						AudioManager.instance.PlayBombSound();
						proptile.m_bPlayDelElemEffect = false;
						
						
						proptile.m_bStableFlag = true;

                        SodaJamUtil.checkJamGridPropT(proptileKey, 3);

						var enumType = enumParticleEffectType.EnumPSEffectType_EFFECT_BOMB;
						useEffect(proptile, enumType);

						for (var tempRow = -1; tempRow <= 1; tempRow++)
						{
							var rowIndex = row + tempRow;
							if (rowIndex < nStartRow || rowIndex > nEndRow - 1)
							{
								continue;
							}
							for (var tempCol = -1; tempCol <= 1; tempCol++)
							{
								var colIndex = col + tempCol;
								if (colIndex < nStartCol || colIndex > nEndCol - 1)
								{
									continue;
								}
								var key = (int)(m_tileMapInstance.MapSize.x * rowIndex + colIndex);
								Tile aroundTile = layerElem.Tiles[key];
								if (aroundTile != null)
								{
									// In the block, 2T props are skipped entirely, and other props
									// except T are deferred to jewelToRemove. Plain elements and T
									// props get remove type 3 before the hit. Cells without an
									// element are still hit, which reaches covers and ice.
									if (aroundTile.m_enumPropType != enumPROPTYPE.PropType_NULL)
									{
										if (aroundTile.m_enumPropType == enumPROPTYPE.PropType_2T)
										{
											continue;
										}
											
											if (aroundTile.m_enumPropType != enumPROPTYPE.PropType_T)
										{
												jewelToRemove.Add(aroundTile);
												continue;
										}
									}
									aroundTile.m_nRemoveType = 3;
								}
								useRemovePropInKey(key, bImmediately);
							}
						}
					}
					break;
				// Vertical line: hits the prop's column from its row toward the sub-board's first
				// row, then from row + 1 to the last row. A pretzel not under net
				// (isNoNetPretzelKey) stops that direction after its own cell is hit. 2T props are
				// skipped, and props other than 4V are deferred.
				case enumPROPTYPE.PropType_4V:
					{
						AudioManager.instance.PlayLineBlastSound();
						proptile.m_enumPropType = enumPROPTYPE.PropType_NULL;

						var enumType = enumParticleEffectType.EnumPSEffectType_EFFECT4V;
						useEffect(proptile, enumType);
						
						proptile.m_bStableFlag = true;

                        SodaJamUtil.checkJamGridProp4V(proptileKey);
						for (var rowIndex = row; rowIndex >= nStartRow; rowIndex--)
						{
							int _key = (int)(m_tileMapInstance.MapSize.x * rowIndex + col);
							var bNoNetPretzel = SodaPretzelUtil.isNoNetPretzelKey(_key);
							Tile iterTile = layerElem.Tiles[_key];
							if (iterTile != null)
							{
								if (iterTile.m_enumPropType != enumPROPTYPE.PropType_NULL)
								{
									if (iterTile.m_enumPropType == enumPROPTYPE.PropType_2T)
									{
										continue;
									}
										if (iterTile.m_enumPropType != enumPROPTYPE.PropType_4V)
									{
											jewelToRemove.Add(iterTile);
											continue;
									}
								}
								iterTile.m_nRemoveType = 3;
							}
							useRemovePropInKey(_key, bImmediately);
							if(bNoNetPretzel)
							{
								break;
							}
						}
						
						for (var rowIndex = row + 1; rowIndex < nEndRow; rowIndex++)
						{
							var key = (int)(m_tileMapInstance.MapSize.x * rowIndex + col);
							var bNoNetPretzel = SodaPretzelUtil.isNoNetPretzelKey(key);
							Tile iterTile = layerElem.Tiles[key];
							if (iterTile != null)
							{
								if (iterTile.m_enumPropType != enumPROPTYPE.PropType_NULL)
								{
									if (iterTile.m_enumPropType == enumPROPTYPE.PropType_2T)
									{
										continue;
									}
										if (iterTile.m_enumPropType != enumPROPTYPE.PropType_4V)
									{
											jewelToRemove.Add(iterTile);
											continue;
									}
								}
								iterTile.m_nRemoveType = 3;
							}
							useRemovePropInKey(key, bImmediately);
							if(bNoNetPretzel)
							{
								break;
							}
						}

					}
					break;
				// Horizontal line: the same rules along the row, first toward the first column,
				// then from col + 1 onward.
				case enumPROPTYPE.PropType_4H:
					{
						proptile.m_enumPropType = enumPROPTYPE.PropType_NULL;
						AudioManager.instance.PlayLineBlastSound();
						var enumType = enumParticleEffectType.EnumPSEffectType_EFFECT4H;
						useEffect(proptile, enumType);
						proptile.m_bStableFlag = true;

                        SodaJamUtil.checkJamGridProp4H(proptileKey);
						for (var colIndex = col; colIndex >= nStartCol; colIndex--)
						{
							var key = (int)(m_tileMapInstance.MapSize.x * row + colIndex);
							var bNoNetPretzel = SodaPretzelUtil.isNoNetPretzelKey(key);
							Tile iterTile = layerElem.Tiles[key];
							if (iterTile != null)
							{
								if (iterTile.m_enumPropType != enumPROPTYPE.PropType_NULL)
								{
									if (iterTile.m_enumPropType == enumPROPTYPE.PropType_2T)
									{
										continue;
									}
										if (iterTile.m_enumPropType != enumPROPTYPE.PropType_4H)
									{
											jewelToRemove.Add(iterTile);
											continue;
									}
								}
								iterTile.m_nRemoveType = 3;
							}
							useRemovePropInKey(key, bImmediately);
							if(bNoNetPretzel)
							{
								break;
							}
						}
						for (var colIndex = col + 1; colIndex < nEndCol; colIndex++)
						{
							var key = (int)(m_tileMapInstance.MapSize.x * row + colIndex);
							var bNoNetPretzel = SodaPretzelUtil.isNoNetPretzelKey(key);
							Tile iterTile = layerElem.Tiles[key];
							if (iterTile != null)
							{
								if (iterTile.m_enumPropType != enumPROPTYPE.PropType_NULL)
								{
									if (iterTile.m_enumPropType == enumPROPTYPE.PropType_2T)
									{
										continue;
									}
										if (iterTile.m_enumPropType != enumPROPTYPE.PropType_4H)
									{
											jewelToRemove.Add(iterTile);
											continue;
									}
								}
								iterTile.m_nRemoveType = 3;
							}
							useRemovePropInKey(key, bImmediately);
							if(bNoNetPretzel)
							{
								break;
							}
						}
					}
					break;
				// Fish: a prop on a cell that can be infected with jam becomes a jam bee. An elem7
				// tile hits its own cell and launches a separate off-grid honeycomb_bee tile from
				// its position. Other fish props fly themselves if they can move.
				case enumPROPTYPE.PropType_FISH:
					{
						if(!proptile.m_bJamBeeFlag)
						{
							bool bCanMakeBee = SodaJamUtil.isCanInfectJamGrid(proptileKey);
							if(bCanMakeBee)
							{
								proptile.m_bJamBeeFlag = true;
							}
						}
						proptile.m_enumPropType = enumPROPTYPE.PropType_NULL;
						if (proptile.m_strTag == "elem7" && proptile.isCanMove())
						{
							bool bCanInfectJam = SodaJamUtil.isCanInfectJamGrid(proptileKey);
							proptile.m_bStableFlag = true;
							useRemovePropInKey(proptileKey, bImmediately);
							var strBeeTag = "honeycomb_bee";
                            Tile beeTile = getTileByTag(strBeeTag);
							beeTile.m_bGridElemFlag = false;
							beeTile.gameObject.transform.position = proptile.gameObject.transform.position;
							if(bCanInfectJam)
							{
								beeTile.m_bJamBeeFlag = true;
							}
							useFish(beeTile);
							
							// Returns without running the deferred loop; nothing was collected in
							// this case.
							return;
						}
						if (proptile.isCanMove())
						{
							useFish(proptile);
						}
					}
					break;
				// Double bomb: the prop's own cell is hit first. Then every other cell within one
				// step (3 by 3), or within two steps (5 by 5) when m_bSwap2BombFlag is set, is
				// hit, clipped to the sub-board. 2T props around it are skipped and every other
				// prop is deferred.
				case enumPROPTYPE.PropType_2T:
					{
						var enumType = enumParticleEffectType.EnumPSEffectType_EFFECT_BOMB;
						useEffect(proptile, enumType);
						AudioManager.instance.PlayBombSound();
						proptile.m_bPlayDelElemEffect = false;
						var proptileTag = proptile.tag;
						proptile.m_bStableFlag = true;
						proptile.m_enumPropType = enumPROPTYPE.PropType_NULL;

						var nComboIndex = 3;
						if(proptile.m_bSwap2BombFlag)
						{
							nComboIndex = 5;
						}
						// The jam check uses combo index 3, or 5 for the swapped double bomb.
						SodaJamUtil.checkJamGridPropT(proptileKey, nComboIndex);
						useRemovePropInKey(proptileKey, bImmediately);
                        
						var tempRow = 1;
						if(proptile.m_bSwap2BombFlag)
						{
							tempRow = 2;
						}
						for (int iii = -tempRow; iii <= tempRow; iii++)
						{
							var rowIndex = row + iii;
							if (rowIndex < nStartRow || rowIndex > nEndRow - 1)
							{
								continue;
							}
							var tempCol = 1;
							if(proptile.m_bSwap2BombFlag)
							{
								tempCol = 2;
							}
							for (int jjj = -tempCol; jjj <= tempCol; jjj++)
							{
								var colIndex = col + jjj;
								if (colIndex < nStartCol || colIndex > nEndCol - 1)
								{
									continue;
								}
								if (jjj == 0 && iii == 0) {
									continue;
								}
								var key = (int)(m_tileMapInstance.MapSize.x * rowIndex + colIndex);
								Tile aroundTile = layerElem.Tiles[key];

								if (aroundTile != null)
								{
									if (aroundTile.m_enumPropType != enumPROPTYPE.PropType_NULL)
									{
										if (aroundTile.m_enumPropType == enumPROPTYPE.PropType_2T)
										{
											continue;
										}
											
											if (aroundTile.m_enumPropType != enumPROPTYPE.PropType_2T)
										{
												jewelToRemove.Add(aroundTile);
												continue;
										}
									}
                                        aroundTile.m_nRemoveType = 3;
								}
                                    useRemovePropInKey(key, bImmediately);
							}
						}
                        
					}
					break;
				default:
					break;
			}

			// Deferred props: already-marked ones are skipped. A prop covered by net, netTerrain,
			// trans or cookie has only its cover hit, and a movable "_5" prop is activated once,
			// as in useRemovePropInKey. A T prop is marked, then each remaining prop fires through
			// useProp, which can chain further.
			var jcount = jewelToRemove.Count;
			for (int jj = 0; jj < jcount; jj++)
			{
				Tile tempElem = jewelToRemove[jj];
				if (tempElem.m_bIsNeedRemove) {
					continue;
				}
                var ikey = (int)(m_tileMapInstance.MapSize.x * tempElem.m_nRow + tempElem.m_nCol);
                Tile netElem = netLayer.Tiles[ikey];
                Tile netTerrainElem = netTerrainLayer.Tiles[ikey];
				Tile transElem = transLayer.Tiles[ikey];
                Tile cookieElem = cookieLayer.Tiles[ikey];
                if (netElem != null || netTerrainElem != null || transElem != null || cookieElem != null)
                {
                    useRemovePropInKey(ikey, bImmediately);
                    continue;
                }


                if (tempElem != null && tempElem.isCanMoveProp() && tempElem.m_strTag.Contains("_5"))
                {
					//-- UFO props
					bool bHasContainFlag = m_tileMapInstance.m_listActiveProp5s.Contains(tempElem);
					if (bHasContainFlag)
					{
						continue;
					}
					m_tileMapInstance.m_listActiveProp5s.Add(tempElem);

					ParticleEffectObj.CreateAndShow(tempElem, enumParticleEffectType.EnumPSEffectType_BOMBT2);
					ParticleEffectObj.CreateAndShow(tempElem, enumParticleEffectType.EnumPSEffectType_PROP5_ENERGY);
					continue;
				}

				if (tempElem.m_enumPropType == enumPROPTYPE.PropType_T)
				{
					markTileNeedRemove(ref tempElem);
				}
                

				useProp(tempElem, bImmediately);
			}
			
		}


		//-- Gets all the blocks of the specified layer
		public static void getAllTilesByLayerName(string strLayerName, out List<Tile> tiles)
		{
			// Collects the tiles of one layer inside the current sub-board, column by column, into
			// a new list. Cells whose elem tile is not stable are skipped, as are nut and
			// rainbowcake tiles. A missing layer gives an empty list; the elem layer must exist.
			tiles = new List<Tile>();
			tiles.Clear();
			TileLayer layer = getLayerByName(strLayerName);
			if (layer == null)
			{
				return;
			}
			TileLayer layerElem = getLayerByName("elem");
			int nStartPosX = m_tileMapInstance.getSubBoardStartX();
			int nStartPosY = m_tileMapInstance.getSubBoardStartY();
			int nEndPosX = m_tileMapInstance.getSubBoardEndX();
			int nEndPosY = m_tileMapInstance.getSubBoardEndY();
			for (int nColIndex = nStartPosX; nColIndex < nEndPosX; nColIndex++)
			{
				for (int nRowIndex = nStartPosY; nRowIndex < nEndPosY; nRowIndex++)
				{
					int nKey = (int)(TileMap.GetInstance().MapSize.x * nRowIndex + nColIndex);
					Tile layerElemTile = layerElem.Tiles[nKey];
					if (layerElemTile != null && !layerElemTile.m_bStableFlag)
					{
						continue;
					}
					Tile iterTile = layer.Tiles[nKey];
					if (iterTile == null)
					{
						continue;
					}
					if (iterTile.m_strTag.Contains("nut"))
					{
						continue;
					}
					if (iterTile.m_strTag.Contains("rainbowcake"))
					{
						continue;
					}
					tiles.Add(iterTile);
				}
			}
		}
		
		/// <summary>
		/// Orders fish candidates farthest first, with noise. Each tile's distance d to the fish
		/// gets a random value in [-d/2, d/2] added, so d = 2 gives a score from 1 to 3. The sort
		/// is descending by score, then by higher column, then by higher row.
		/// </summary>
		private static void sortFishTargetList(ref Tile fishProp, ref List<Tile> tiles)
		{
			var propPos = (Vector2)fishProp.transform.position;
			int nCount = tiles.Count;
			for (int iii = 0; iii < nCount; iii++)
			{
				var gridPos = (Vector2)tiles[iii].transform.position;
				float d = Vector2.Distance(propPos, gridPos);
				float randV = UnityEngine.Random.Range(-d / 2.0f, d / 2.0f);
				d += randV;
				tiles[iii].m_fSortValue = d;
			}
			tiles.Sort((p1, p2) => {
				int sortResult = p2.m_fSortValue.CompareTo(p1.m_fSortValue);
				if (sortResult == 0)
				{
					sortResult = p2.m_nCol.CompareTo(p1.m_nCol);
					if (sortResult == 0)
					{
						sortResult = p2.m_nRow.CompareTo(p1.m_nRow);
					}
				}
				return sortResult;
			});
		}

        /// <summary>
        /// Within a dir chain, gives the first and last list index whose cell lies inside the
        /// sub-board, plus the last index whose cell holds a nutInfo tile. All three stay -1 when
        /// the nutInfo layer is missing or nothing matches.
        /// </summary>
        public static void getDirStartEndIndex(string strDirTag, out int nStartIndex, out int nEndIndex, out int nRopeIndex)
        {
            
            int nStartPosX = TileMap.GetInstance().getSubBoardStartX();
            int nStartPosY = TileMap.GetInstance().getSubBoardStartY();
            int nEndPosX = TileMap.GetInstance().getSubBoardEndX();
            int nEndPosY = TileMap.GetInstance().getSubBoardEndY();

            nStartIndex = -1;
            nEndIndex = -1;
            nRopeIndex = -1;
            TileLayer nutInfoLayer = getLayerByName("nutInfo");
            if (nutInfoLayer == null)
            {
                return;
            }

            var dirTiles = m_tileMapInstance.m_dictTilesDir[strDirTag];
            var tileCount = dirTiles.Count;
            for (var i = 0; i < tileCount; i++)
            {
                var row = dirTiles[i].m_nRow;
                var col = dirTiles[i].m_nCol;
                var bRowInBoard = row >= nStartPosY && row < nEndPosY;
                var bColInBoard = col >= nStartPosX && col < nEndPosX;
                if(bRowInBoard && bColInBoard)
                {
                    if(nStartIndex == -1)
                    {
                        nStartIndex = i;
                    }
                    nEndIndex = i;
                }

                var ckey = (int)(m_tileMapInstance.MapSize.x * row + col);
                
                Tile ropeTile = nutInfoLayer.Tiles[ckey];
                if(ropeTile != null)
                {
                    nRopeIndex = i;
                }
                
            }
        }
        
        /// <summary>
        /// Chooses a fish target on nut levels. A targetable bottle wins while the soda is not
        /// full. Otherwise, starting from each column's lowest-placed nut, cells further along its
        /// chain are scanned. The first targetable net, cookie, coc or trans cover is returned at
        /// once, and targetable elements are collected so one can be picked at random at the end.
        /// </summary>
        public static bool selectRandomTile_nutRow(out Tile tile)
        {
            TileLayer layerElem = getLayerByName("elem");
            TileLayer layerCookie = getLayerByName("cookie");
            TileLayer layerCoc = getLayerByName("coc");
            TileLayer layerTrans = getLayerByName("trans");
            TileLayer layerNet = getLayerByName("net");
            
            List<Tile> elemTiles = new List<Tile>();
            getAllTilesByLayerName("elem", out elemTiles);
            var nTileCount = elemTiles.Count;
            for (var i = 0; i < nTileCount; i++)
            {
                tile = elemTiles[i];
                if (isTileFishTargetEnable(tile))
                {
                    var bFull = isSodaFull();
                    if (tile.m_strTag.Contains("_bottle") && !bFull)
                    {
                        return true;
                    }
                }
            }

			bool bHasLayer = false;
            bHasLayer = LevelDataMapUtil.instance.isTargetType("nut1");
			if (bHasLayer)
			{
				int nStartPosX = TileMap.GetInstance().getSubBoardStartX();
				int nStartPosY = TileMap.GetInstance().getSubBoardStartY();
				int nEndPosX = TileMap.GetInstance().getSubBoardEndX();
				int nEndPosY = TileMap.GetInstance().getSubBoardEndY();
				//-- Check from the bottom row
				List<Grid> nutRowindex = new List<Grid>();
				// Per column, only the movable nut with the highest row index in the sub-board is
				// kept.
				for (var col = nStartPosX; col < nEndPosX; col++)
				{
					for (var row = nEndPosY - 1; row >= nStartPosY; row--)
					{
						var key = (int)(m_tileMapInstance.MapSize.x * row + col);
						Tile iterTile = layerElem.Tiles[key];
						if (iterTile == null)
						{
							continue;
						}
						if (!iterTile.m_strTag.Contains("nut"))
						{
							continue;
						}
						if (!iterTile.isCanMove())
						{
							continue;
						}   

						Grid nutGrid = new Grid(row, col);
						nutRowindex.Add(nutGrid);
						break;
					}
				}
				
				List<Tile> nutTiles = new List<Tile>();
				nTileCount = nutRowindex.Count;
				for (int i = 0; i < nTileCount; i++)
				{
					int nRow = nutRowindex[i].nRow;
					int nCol = nutRowindex[i].nCol;
					int nKey = (int)(m_tileMapInstance.MapSize.x * nRow + nCol);

					// Dry chains are walked forward (+1) and water chains backward (-1).
					var bSodaFlag = SwapCookieUtil.isWaterKey(nKey);
					int offsetRow = 1;
					if (bSodaFlag)
					{
						offsetRow = -1;
					}
					var dirTag = getDirTagByGrid(nRow, nCol);
					var dirTiles = m_tileMapInstance.m_dictTilesDir[dirTag];
					var curIndex = getDirIndex(nRow, nCol);

					int nStartIndex = 0;
					int nEndIndex = 0;
					int nRopeIndex = -1;
					getDirStartEndIndex(dirTag, out nStartIndex, out nEndIndex, out nRopeIndex);

					// The walk is bounded by the sub-board part of the chain and by the rope
					// index. A water walk stops below max(start, rope), and a dry walk stops after
					// the rope when 0 < rope < end. Example: start 0, end 8 and rope 5 give a dry
					// walk up to index 5 and a water walk down to index 5.
					int nMinStartIndex = nStartIndex;
					if (nRopeIndex > nStartIndex)
					{
						nMinStartIndex = nRopeIndex;
					}  
					int nMinEndIndex = nEndIndex;
					if (nRopeIndex > 0 && nRopeIndex < nEndIndex)
					{
						nMinEndIndex = nRopeIndex;
					}  
					int tmpNextIndex = curIndex + offsetRow;
					for (; ; )
					{
						int key = 0;
						bool bSodaInRange = bSodaFlag && !(tmpNextIndex < nMinStartIndex);
						bool bDryInRange = !bSodaFlag && !(tmpNextIndex > nMinEndIndex);
						if (bSodaInRange || bDryInRange)
						{
							var row = dirTiles[tmpNextIndex].m_nRow;
							var col = dirTiles[tmpNextIndex].m_nCol;
							key = (int)(m_tileMapInstance.MapSize.x * row + col);

						}
						else
						{
							break;
						}
						
						// Covers are checked in the order net, cookie, coc, trans, and the first
						// targetable one is returned at once. All four layers must exist.
						Tile netIterTile = layerNet.Tiles[key];
						if (netIterTile != null && isTileFishTargetEnable(netIterTile))
						{  
							tile = netIterTile;
							return true;
						}
						Tile cookieIterTile = layerCookie.Tiles[key];
						if (cookieIterTile != null && isTileFishTargetEnable(cookieIterTile))
						{  
							tile = cookieIterTile;
							return true;
						}
						Tile cocIterTile = layerCoc.Tiles[key];
						if (cocIterTile != null && isTileFishTargetEnable(cocIterTile))
						{  
							tile = cocIterTile;
							return true;
						}
						Tile translterTile = layerTrans.Tiles[key];
						if (translterTile != null && isTileFishTargetEnable(translterTile))
						{  
							tile = translterTile;
							return true;
						}
						Tile iterTile = layerElem.Tiles[key];
						if (iterTile != null && isTileFishTargetEnable(iterTile))
						{  
							nutTiles.Add(iterTile);
						}
						tmpNextIndex += offsetRow;
					}
				}
				int nCount = nutTiles.Count;
				if (nCount > 0)
				{
					int nRandomIndex = UnityEngine.Random.Range(0, nCount);
					tile = nutTiles[nRandomIndex];
					return true;
				}
			}
			tile = null;
			return false;
		}

        /// <summary>
        /// Chooses and reserves a fish target. selectRandomTile_TargetFirst runs first, and
        /// selectRandomTile runs only if it finds nothing. A chosen tile supplies the position, is
        /// flagged as a fish target and gets remove type 3. The dir tile at the target cell is
        /// flagged too, so isFishTargetGrid blocks the cell for other fish until
        /// resetFishTargetGrid clears it.
        /// </summary>
        public static enumTILETYPE fishSelectRandomTile(ref Tile fishProp, ref Vector3 posTarget, bool bSelJamGrid)
        {
            Tile ignoreSelProp = null;
             enumTILETYPE enumType = enumTILETYPE.TileType_NULL;

            enumType = selectRandomTile_TargetFirst(ref fishProp, ref ignoreSelProp, ref posTarget, bSelJamGrid);
			if(ignoreSelProp != null)
			{
				posTarget = ignoreSelProp.transform.position;
            }
            if (enumType == enumTILETYPE.TileType_NULL) {
                enumType = selectRandomTile(ref ignoreSelProp, ref posTarget);
                if (ignoreSelProp != null) {
                    posTarget = ignoreSelProp.transform.position;
                }
            }
			if (ignoreSelProp != null)
			{
				ignoreSelProp.m_bFishTarget = true;
				ignoreSelProp.m_nRemoveType = 3;
			}
            
            if (enumType != enumTILETYPE.TileType_NULL)
            {
                var gridPos = TransformPositionToGridIndex(posTarget);
				int nRow = (int)gridPos.y;
				int nCol = (int)gridPos.x;
				int key = (int)(TileMap.GetInstance().MapSize.x * nRow + nCol);
				TileLayer layerDir = getLayerByName("dir");
				Tile dirTile = layerDir.Tiles[key];
                dirTile.m_bFishTarget = true;
            }
            else
            {
                // With no target, the fish aims at its own position and TileType_NULL is returned.
                CookieLog.Log("---- fishSelectRandomTile == null ----error!!!---error!!---");
                posTarget = fishProp.transform.position;
            }

            
            return enumType;
        }

		/// <summary>
		/// True when the cell is already reserved by a fish. That is when its dir tile, or any tile
		/// in the elem, coc, ice, net, netTerrain, trans or cookie layers, carries m_bFishTarget,
		/// or the bubble or jam tile does when both of those layers exist. The dir layer must have
		/// a tile at the key.
		/// </summary>
		public static bool isFishTargetGrid(int nkey)
		{
			TileLayer layerElem = getLayerByName("elem");
			TileLayer layerCoc = getLayerByName("coc");
			TileLayer layerIce = getLayerByName("ice");
			TileLayer layerNet = getLayerByName("net");
			TileLayer layerNetTerrain = getLayerByName("netTerrain");
			TileLayer layerTrans = getLayerByName("trans");
			TileLayer cockieLayer = getLayerByName("cookie");
			TileLayer bubbleLayer = getLayerByName("bubble");
			TileLayer jamLayer = getLayerByName("jam");
			TileLayer dirLayer = getLayerByName("dir");

			Tile dirTile = dirLayer.Tiles[nkey];
			if(dirTile.m_bFishTarget)
			{
				return true;
			}

			Tile layerElemTile = layerElem.Tiles[nkey];
			if (layerElemTile != null && layerElemTile.m_bFishTarget)
			{
				return true;
			}
			Tile layerCocTile = layerCoc.Tiles[nkey];
			if (layerCocTile != null && layerCocTile.m_bFishTarget)
			{
				return true;
			}
			Tile layerIceTile = layerIce.Tiles[nkey];
			if (layerIceTile != null && layerIceTile.m_bFishTarget)
			{
				return true;
			}
			Tile layerNetTile = layerNet.Tiles[nkey];
			if (layerNetTile != null && layerNetTile.m_bFishTarget)
			{
				return true;
			}
			Tile layerNetTerrainTile = layerNetTerrain.Tiles[nkey];
			if (layerNetTerrainTile != null && layerNetTerrainTile.m_bFishTarget)
			{
				return true;
			}
			Tile layerTransTile = layerTrans.Tiles[nkey];
			if (layerTransTile != null && layerTransTile.m_bFishTarget)
			{
				return true;
			}

			Tile cockieTile = cockieLayer.Tiles[nkey];
			if (cockieTile != null && cockieTile.m_bFishTarget)
			{
				return true;
			}

			if(bubbleLayer != null && jamLayer != null)
			{
				Tile bubbleTile = bubbleLayer.Tiles[nkey];
				if (bubbleTile != null && bubbleTile.m_bFishTarget)
				{
					return true;
                }

                Tile jamTile = jamLayer.Tiles[nkey];
                if (jamTile != null && jamTile.m_bFishTarget)
                {
                    return true;
                }
            }
			return false;
		}

		/// <summary>
		/// True when the cell's dir tile is not reserved; only the dir layer is read.
		/// </summary>
		private static bool isFishTargetEnableKey(int nkey)
		{
			TileLayer dirLayer = getLayerByName("dir");
			Tile dirTile = dirLayer.Tiles[nkey];
			var bTargetFlag = dirTile.m_bFishTarget;
			return !bTargetFlag;
		}
		/// <summary>
		/// A tile can be a fish target when it is not marked and not waiting as a bottle, is
		/// stable, has finished any prop move and is not a pending prop5 target. Its cell must also
		/// be unreserved, and it must not be a nut, a rainbowcake, or a 2T prop whose tag contains
		/// "_T".
		/// </summary>
		public static bool isTileFishTargetEnable(Tile tile)
		{
			if (tile.m_bIsNeedRemove)
			{
				return false;
			}
			if (tile.m_bWaitingRemoveBottle)
			{
				return false;
			}
            if (!tile.m_bStableFlag)
            {
                return false;
            }
			if(!tile.m_bMovePropElemComplete)
			{
				return false;
			}
			if(tile.m_bUsedProp5Flag)
			{
				return false;
			}
			int nTileKey = (int)(LevelDataMapUtil.instance.m_curTileMap.MapSize.x * tile.m_nRow + tile.m_nCol);
			if (isFishTargetGrid(nTileKey))
			{
				return false;
			}
			if (tile.m_strTag.Contains("nut"))
			{
				return false;
			}
			if (tile.m_strTag.Contains("rainbowcake"))
			{
				return false;
			}
			if(tile.m_strTag.Contains("_T") && tile.m_enumPropType == enumPROPTYPE.PropType_2T)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Target choice led by level goals, in this order: the nut walk, net, netTerrain, coc (for
		/// coc1 or blackcoc goals), cookie, ice, goal-tagged elem tiles (when the level has elem or
		/// balloon goals), trans, bubble, jam cells on jam levels, and finally bottles. Within each
		/// layer the candidates follow sortFishTargetList order, and the first targetable one wins.
		/// When nothing qualifies, tile may still hold the last candidate tried.
		/// </summary>
		public static enumTILETYPE selectRandomTile_TargetFirst(ref Tile fishProp, ref Tile tile, ref Vector3 posTarget, bool bSelJamGrid)
		{
            tile = null;
			var nLevelId = LevelDataMapUtil.instance.m_nLevelID;
            List<Tile> candidateTiles;
			bool bHasLayer = false;
			bHasLayer = LevelDataMapUtil.instance.isTargetType("nut1");
			if (bHasLayer)
			{
				if (selectRandomTile_nutRow(out tile))
				{
					return enumTILETYPE.TileType_ELEM;
				}
			}
			
			bHasLayer = LevelDataMapUtil.instance.isTargetType("net");
            var nCandidateCount = 0;
            bool bExitFlag = false;
            if (bHasLayer)
            {
                getAllTilesByLayerName("net", out candidateTiles);
                sortFishTargetList(ref fishProp, ref candidateTiles);
                nCandidateCount = candidateTiles.Count;
                for (var i = 0; i < nCandidateCount; i++)
                {
                    tile = candidateTiles[i];
                    if (isTileFishTargetEnable(tile))
                    {
                        bExitFlag = true;
                        return enumTILETYPE.TileType_NET;
                    }
                }
            }
			
			bHasLayer = LevelDataMapUtil.instance.isTargetType("netTerrain");
			if (bHasLayer)
			{
				getAllTilesByLayerName("netTerrain", out candidateTiles);
				sortFishTargetList(ref fishProp, ref candidateTiles);
				nCandidateCount = candidateTiles.Count;
				for (var i = 0; i < nCandidateCount; i++)
				{
					tile = candidateTiles[i];
					if (isTileFishTargetEnable(tile))
					{
						bExitFlag = true;
						return enumTILETYPE.TileType_NETTERRAIN;
					}
				}
			}


            bHasLayer = LevelDataMapUtil.instance.isTargetType("coc1");
			bool bDelBlackCoc = LevelDataMapUtil.instance.isTargetType("blackcoc");
            if (bHasLayer || bDelBlackCoc)
            {
                getAllTilesByLayerName("coc", out candidateTiles);
                sortFishTargetList(ref fishProp, ref candidateTiles);
                nCandidateCount = candidateTiles.Count;
                for (var i = 0; i < nCandidateCount; i++)
                {
                    tile = candidateTiles[i];
                    if (isTileFishTargetEnable(tile))
                    {
                        bExitFlag = true;
                        return enumTILETYPE.TileType_COC;
                    }
                }
            }

            bHasLayer = LevelDataMapUtil.instance.isTargetType("cookie1");
            if (bHasLayer)
            {
                getAllTilesByLayerName("cookie", out candidateTiles);
                sortFishTargetList(ref fishProp, ref candidateTiles);
                nCandidateCount = candidateTiles.Count;
                for (var i = 0; i < nCandidateCount; i++)
                {
                    tile = candidateTiles[i];
                    if (isTileFishTargetEnable(tile))
                    {
                        bExitFlag = true;
                        return enumTILETYPE.TileType_COOKIE;
                    }
                }
            }

			bHasLayer = LevelDataMapUtil.instance.isTargetType("ice1");
			if (bHasLayer)
			{
				getAllTilesByLayerName("ice", out candidateTiles);
				sortFishTargetList(ref fishProp, ref candidateTiles);
				nCandidateCount = candidateTiles.Count;
				for (var i = 0; i < nCandidateCount; i++)
				{
					tile = candidateTiles[i];
					if (isTileFishTargetEnable(tile))
					{
						bExitFlag = true;
						return enumTILETYPE.TileType_ICE;
					}
				}
			}

			bHasLayer = LevelTargetInfoLoader.getInstance().hasElemLayerTarget(nLevelId);
			bool bHasMiceTarget = LevelDataMapUtil.instance.isTargetType("balloon");
			if (bHasLayer || bHasMiceTarget)
			{
				getAllTilesByLayerName("elem", out candidateTiles);
				sortFishTargetList(ref fishProp, ref candidateTiles);
				nCandidateCount = candidateTiles.Count;
				for (var i = 0; i < nCandidateCount; i++)
				{
					tile = candidateTiles[i];
					if (isTileFishTargetEnable(tile))
					{
						if (LevelDataMapUtil.instance.isTargetType(tile.m_strTag))
						{
							bExitFlag = true;
							return enumTILETYPE.TileType_ELEM;
						}
					}
				}
			}

			bHasLayer = LevelDataMapUtil.instance.isTargetType("trans1");
			if (bHasLayer)
			{
				getAllTilesByLayerName("trans", out candidateTiles);
				sortFishTargetList(ref fishProp, ref candidateTiles);
				nCandidateCount = candidateTiles.Count;
				for (var i = 0; i < nCandidateCount; i++)
				{
					tile = candidateTiles[i];
					if (isTileFishTargetEnable(tile))
					{
						bExitFlag = true;
						return enumTILETYPE.TileType_TRANCE;
					}
				}
			}

			bHasLayer = LevelDataMapUtil.instance.isTargetType("bubble");
			if (bHasLayer)
			{
				getAllTilesByLayerName("bubble", out candidateTiles);
				sortFishTargetList(ref fishProp, ref candidateTiles);
				nCandidateCount = candidateTiles.Count;
				for (var i = 0; i < nCandidateCount; i++)
				{
					tile = candidateTiles[i];
					if (isTileFishTargetEnable(tile))
					{
						bExitFlag = true;
						return enumTILETYPE.TileType_BUBBLE;
					}
				}
			}
            


            // Jam levels: elem tiles are tried first, on jam cells when bSelJamGrid is set, and
            // otherwise on cells where a jam bee can grow jam. Then every sub-board cell is
            // scanned, and the first unreserved match reserves its dir tile and returns with tile
            // null and posTarget at the cell centre.
            bool bIsJamLeve = LevelTargetInfoLoader.getInstance().isJamLevel(nLevelId);
            if (bIsJamLeve)
            {
                getAllTilesByLayerName("elem", out candidateTiles);
                sortFishTargetList(ref fishProp, ref candidateTiles);
                nCandidateCount = candidateTiles.Count;
                for (var i = 0; i < nCandidateCount; i++)
                {
                    tile = candidateTiles[i];
                    if (isTileFishTargetEnable(tile))
                    {
                        var jamKey = (int)(TileMap.GetInstance().MapSize.x * tile.m_nRow + tile.m_nCol);
                        bool bJamFlag = false;
                        if(bSelJamGrid)
                        {
                            bJamFlag = SodaJamUtil.isJamGrid(jamKey);
                            if(bJamFlag)
                            {
                                bExitFlag = true;
                                return enumTILETYPE.TileType_ELEM;
                            }
                        }
                        else
                        {
                            if(fishProp.m_bJamBeeFlag)
                            {
                                bJamFlag = SodaJamUtil.isCanGrowJam(jamKey);
                                if(bJamFlag)
                                {
                                    bExitFlag = true;
                                    return enumTILETYPE.TileType_ELEM;
                                }
                            }
                        }
                    }
                }
				int nStartPosX = m_tileMapInstance.getSubBoardStartX();
				int nStartPosY = m_tileMapInstance.getSubBoardStartY();
				int nEndPosX = m_tileMapInstance.getSubBoardEndX();
				int nEndPosY = m_tileMapInstance.getSubBoardEndY();
				TileLayer layerDir = getLayerByName("dir");
				for (var row = nStartPosY; row < nEndPosY; row++)
				{
					for (var col = nStartPosX; col < nEndPosX; col++)
					{
						var jamKey = (int)(m_tileMapInstance.MapSize.x * row + col);
						bool bJamFlag = false;
						bool bFishTargetEnableFlag = isFishTargetEnableKey(jamKey);

						if (bSelJamGrid && bFishTargetEnableFlag)
						{
							bJamFlag = SodaJamUtil.isJamGrid(jamKey);
							if (bJamFlag)
							{
								tile = null;
								bExitFlag = true;
								posTarget = GetGridIndexPosInWorldSpace(new Vector2(col, row));
								Tile dirTile = layerDir.Tiles[jamKey];
								dirTile.m_bFishTarget = true;
								return enumTILETYPE.TileType_ELEM;
							}
						}
						else
						{
							if (fishProp.m_bJamBeeFlag)
							{
								bJamFlag = SodaJamUtil.isCanGrowJam(jamKey);
								if (bJamFlag && bFishTargetEnableFlag)
								{
									tile = null;
									bExitFlag = true;
									posTarget = GetGridIndexPosInWorldSpace(new Vector2(col, row));
									Tile dirTile = layerDir.Tiles[jamKey];
									dirTile.m_bFishTarget = true;
									return enumTILETYPE.TileType_ELEM;
								}
							}
						}
					}
				}
			}

            // Last resort: any targetable bottle.
            getAllTilesByLayerName("elem", out candidateTiles);
            sortFishTargetList(ref fishProp, ref candidateTiles);
            nCandidateCount = candidateTiles.Count;
            for (var i = 0; i < nCandidateCount; i++)
            {
                tile = candidateTiles[i];
                if (isTileFishTargetEnable(tile) && tile.m_strTag.Contains("_bottle"))
                {
                    //-- Soda flood or leak bottle
					return enumTILETYPE.TileType_ELEM;
                }
            }

			return enumTILETYPE.TileType_NULL;
		}

		/// <summary>
		/// Random fallback across layers in the order netTerrain, coc, ice, net, trans, cookie,
		/// then elem, where a targetable pretzel is taken first. For each layer it samples random
		/// candidates until one is targetable, giving up after 10 × count + 1 tries (21 for two
		/// candidates). Returns TileType_NULL with tile null when every layer fails.
		/// </summary>
		public static enumTILETYPE selectRandomTile(ref Tile tile, ref Vector3 posTarget)
		{
			List<Tile> candidateTiles;

			getAllTilesByLayerName("netTerrain", out candidateTiles);
			int nCandidateCount = candidateTiles.Count;
			bool bIsFindFlag = true;
            var nTimer = 0;
			if (nCandidateCount > 0)
			{
				nTimer = 0;
				do
				{
					int nRandomIndex = UnityEngine.Random.Range(0, nCandidateCount);
					tile = candidateTiles[nRandomIndex];
					if (nTimer > 10 * nCandidateCount)
					{
						bIsFindFlag = false;
						break;
					}
					nTimer++;
				}
				while (!isTileFishTargetEnable(tile));
				if (bIsFindFlag)
				{
					return enumTILETYPE.TileType_NETTERRAIN;
				}
			}


			bIsFindFlag = true;
			getAllTilesByLayerName("coc", out candidateTiles);
			nCandidateCount = candidateTiles.Count;
			if(nCandidateCount > 0)
			{
				nTimer = 0;
				do
				{
					int nRandomIndex = UnityEngine.Random.Range(0, nCandidateCount);
					tile = candidateTiles[nRandomIndex];
					if (nTimer > 10 * nCandidateCount)
					{
						bIsFindFlag = false;
						break;
					}
					nTimer++;
				}
				while (!isTileFishTargetEnable(tile));
				if (bIsFindFlag)
				{
					return enumTILETYPE.TileType_COC;
				}
			}


			getAllTilesByLayerName("ice", out candidateTiles);
			nCandidateCount = candidateTiles.Count;
			bIsFindFlag = true;
			nTimer = 0;
			nCandidateCount = candidateTiles.Count;
			if (nCandidateCount > 0)
			{
				nTimer = 0;
				do
				{
					int nRandomIndex = UnityEngine.Random.Range (0, nCandidateCount);
					tile = candidateTiles [nRandomIndex];
					if (nTimer > 10 * nCandidateCount)
					{
						bIsFindFlag = false;
						break;
					}
					nTimer++;
				}
				while (!isTileFishTargetEnable(tile));
				if (bIsFindFlag)
				{
					return enumTILETYPE.TileType_ICE;
				}
			}


			getAllTilesByLayerName("net", out candidateTiles);
			nCandidateCount = candidateTiles.Count;
			bIsFindFlag = true;
			if(nCandidateCount > 0)
			{
				nTimer = 0;
				do
				{
					int nRandomIndex = UnityEngine.Random.Range(0, nCandidateCount);
					tile = candidateTiles[nRandomIndex];
					if (nTimer > 10 * nCandidateCount)
					{
						bIsFindFlag = false;
						break;
					}
					nTimer++;
				}
				while (!isTileFishTargetEnable(tile));
				if (bIsFindFlag)
				{
					return enumTILETYPE.TileType_NET;
				}
			}


			bIsFindFlag = true;
			getAllTilesByLayerName("trans", out candidateTiles);
			nCandidateCount = candidateTiles.Count;
			if (nCandidateCount > 0)
			{
				nTimer = 0;
				do
				{
					int nRandomIndex = UnityEngine.Random.Range(0, nCandidateCount);
					tile = candidateTiles[nRandomIndex];
					if (nTimer > 10 * nCandidateCount)
					{
						bIsFindFlag = false;
						break;
					}
					nTimer++;
				}
				while (!isTileFishTargetEnable(tile));
				if (bIsFindFlag)
				{
					return enumTILETYPE.TileType_TRANCE;
				}
			}

			bIsFindFlag = true;
			getAllTilesByLayerName("cookie", out candidateTiles);
			nCandidateCount = candidateTiles.Count;
			if(nCandidateCount > 0)
			{
				nTimer = 0;
				do
				{
					int nRandomIndex = UnityEngine.Random.Range(0, nCandidateCount);
					tile = candidateTiles[nRandomIndex];
					if (nTimer > 10 * nCandidateCount)
					{
						bIsFindFlag = false;
						break;
					}
					nTimer++;
				}
				while (!isTileFishTargetEnable(tile));
				if (bIsFindFlag)
				{
					return enumTILETYPE.TileType_COOKIE;
				}
            }
            

			//-- Pretzels have top priority among elements
			getAllTilesByLayerName("elem", out candidateTiles);
            bIsFindFlag = true;
            nCandidateCount = candidateTiles.Count;
            
            for(var i = 0; i < nCandidateCount; i++)
            {
                tile = candidateTiles[i];
                if (isTileFishTargetEnable(tile) && tile.m_strTag == "pretzel")
                {
                    return enumTILETYPE.TileType_ELEM;                
                }
            }

			if (nCandidateCount > 0)
			{
				nTimer = 0;
				do
				{
					int nRandomIndex = UnityEngine.Random.Range(0, nCandidateCount);
					tile = candidateTiles[nRandomIndex];
					if (nTimer > 10 * nCandidateCount)
					{
						bIsFindFlag = false;
						break;
					}
					nTimer++;
				}
				while (!isTileFishTargetEnable(tile));
				if (bIsFindFlag)
				{
					return enumTILETYPE.TileType_ELEM;
				}
			}

			tile = null;
			return enumTILETYPE.TileType_NULL;
		}

        

        //-- Whether you need to eliminate UFO props - Call BOMB T2 effect
        public static bool checkNeedRemoveUFOprop(Tile elem)
        {
			// Activates a movable tile whose tag contains "_5" once, recording it in
			// m_listActiveProp5s and showing its effects. Returns true only when this call
			// activated it.
			if (elem != null && elem.isCanMoveProp() && elem.m_strTag.Contains("_5")) {
				//-- UFO props
				bool bHasContainFlag = m_tileMapInstance.m_listActiveProp5s.Contains(elem);
				if (bHasContainFlag)
				{
					return false;
				}
				m_tileMapInstance.m_listActiveProp5s.Add(elem);

				ParticleEffectObj.CreateAndShow(elem, enumParticleEffectType.EnumPSEffectType_BOMBT2);
				ParticleEffectObj.CreateAndShow(elem, enumParticleEffectType.EnumPSEffectType_PROP5_ENERGY);
				return true;
			}
			return false;
        }

        //-- Eliminate overridden elements
        public static int dealNeedRemoveElem(int nKey)
		{
            //-- Eliminate this grid of elements
			TileLayer layerElem = getLayerByName("elem");
			// Hits the elem cell at the key with booster strength and reports the outcome: 1 when
			// a "_5" prop was activated instead, 2 when the cell held a pretzel not under net
			// (checked before the hit), and 0 otherwise. An element not under trans gets remove
			// type 3 first, so its removal also hits adjacent coc and trans.
			TileLayer transLayer = getLayerByName("trans");
            bool bPretzelFlag = SodaPretzelUtil.isNoNetPretzelKey(nKey);
			
			
			Tile elem = layerElem.Tiles[nKey];

            bool bHasRemoveProp = checkNeedRemoveUFOprop(elem);
            if (bHasRemoveProp)
            {
				return 1;
            }
			Tile transTile = transLayer.Tiles[nKey];
			if (elem != null && transTile == null)
			{
				elem.m_nRemoveType = 3;
			}
			
			useRemovePropInKey(nKey, true);

            if(bPretzelFlag)
            {
				return 2;
			}
			return 0;
		}

		/// <summary>
		/// Sends a prop5 bolt to targettile and records replacetile as what the target will be
		/// replaced with; replacetile is flagged as a pending prop5 target. A target that is
		/// already marked is ignored.
		/// </summary>
		public static void useProp5ReplaceProp(Tile proptile, Tile targettile, Tile replacetile)
		{
			if (targettile.m_bIsNeedRemove == true)
			{
                return;
			}

			replacetile.m_bUsedProp5Flag = true;
			replacetile.m_bUseProp5Complete = false;

			targettile.m_bUseProp5Complete = false;
			//-- Set the ray Blast effect
			useProp5Effect(proptile, targettile);
			targettile.m_useProp5ReplaceProp = replacetile;

		}

		/// <summary>
		/// Puts desTile into srcTile's cell. The source GameObject is destroyed and its layer entry
		/// replaced, and desTile takes the source's row, col, dir tag and cell-centre position.
		/// </summary>
		public static void replaceTileSrcToDes(Tile srcTile, ref Tile desTile)
		{
			TileLayer layerElem = getLayerByName("elem");
			var dirTag = srcTile.m_dirTag;
			var srcTag = srcTile.gameObject.tag;
			var srcRow = srcTile.m_nRow;
			var srcCol = srcTile.m_nCol;

			var srcKey = (int)(m_tileMapInstance.MapSize.x * srcRow + srcCol);
			GameObject srcGo = srcTile.gameObject;
			GameObject.DestroyObject(srcGo);
			layerElem.Tiles[srcKey] = null;

			desTile.m_nRow = srcRow;
			desTile.m_nCol = srcCol;
			desTile.m_dirTag = dirTag;
			Vector2 desPos = GetGridIndexPosInWorldSpace(new Vector2(srcCol, srcRow));
			desTile.gameObject.transform.position = desPos;
			layerElem.Tiles[srcKey] = desTile;
		}

        /// <summary>
        /// Scores cells for growth of the layer named strLayerName. One entry per sub-board cell is
        /// appended in row-major order with value 0. Each eligible tile of that layer then adds 10
        /// to every eligible adjacent plain element and 1 to every adjacent prop, and the list is
        /// sorted highest first. Example: a plain element touching two eligible coc tiles scores
        /// 20.
        /// </summary>
        public static void getJointInfos(string strLayerName, ref List<JOINTINFO> listJointInfos, bool bBlackCocFlag)
        {
            int nStartPosX = TileMap.GetInstance().getSubBoardStartX();
			int nStartPosY = TileMap.GetInstance().getSubBoardStartY();
			int nEndPosX = TileMap.GetInstance().getSubBoardEndX();
			int nEndPosY = TileMap.GetInstance().getSubBoardEndY();
            
			for (int row = nStartPosY; row < nEndPosY; row++)
			{
				for (int col = nStartPosX; col < nEndPosX; col++)
				{
					int key = (int)(m_tileMapInstance.MapSize.x * row + col);
					JOINTINFO jointInfo = new JOINTINFO();
					jointInfo.nKey = key;
					jointInfo.nJointValue = 0;
					listJointInfos.Add(jointInfo);
				}
			}

			TileLayer elemLayer = getLayerByName("elem");			
			TileLayer cocLayer = getLayerByName(strLayerName);
			TileLayer layerTrans = getLayerByName("trans");
			TileLayer layerNet = getLayerByName("net");
			TileLayer layerNetTerrain = getLayerByName("netTerrain");

			for (int row = nStartPosY; row < nEndPosY; row++)
			{
				for (int col = nStartPosX; col < nEndPosX; col++)
				{
					var key = (int)(m_tileMapInstance.MapSize.x * row + col);
                    // A source tile under trans is skipped. For "coc" it is also skipped under
                    // netTerrain, and it must match bBlackCocFlag: "blackcoc" when the flag is
                    // set, "coc1" or "coc2" otherwise.
                    Tile cocTile = cocLayer.Tiles[key];
					if (cocTile == null)
					{
						continue;
					}
					Tile layerTransTile = layerTrans.Tiles[key];
					if (layerTransTile != null){
						continue;
					}
					Tile layerNetTerrainTile = layerNetTerrain.Tiles[key];
					if (strLayerName == "coc")
					{
						if (layerNetTerrainTile != null)
						{
							continue;
						}

						if (bBlackCocFlag == true)
						{
							if (cocTile.gameObject.tag != "blackcoc")
							{
								continue;
							}
						}
						else
						{
                            if(cocTile.gameObject.tag != "coc1" && cocTile.gameObject.tag != "coc2")
                            {
                                continue;
                            }
						}
					}

                    int[] dirKey = new int[4] { -1, -1, -1, -1 };
					if (col > nStartPosX)
					{
						dirKey[0] = (int)(m_tileMapInstance.MapSize.x * row + col - 1);
					}
					if (col < nEndPosX - 1)
					{
						dirKey[1] = (int)(m_tileMapInstance.MapSize.x * row + col + 1);
					}
					if (row > nStartPosY)
					{
						dirKey[2] = (int)(m_tileMapInstance.MapSize.x * (row - 1) + col);
					}
					if (row < nEndPosY - 1)
					{
						dirKey[3] = (int)(m_tileMapInstance.MapSize.x * (row + 1) + col);
					}
					// A neighbour scores only if it holds an element that is not a pretzel and is
					// not under trans or net (nor under netTerrain for coc). Its tag must not
					// contain "man", "nut", "bird" or "rainbowcake", and the cell must not already
					// hold a tile of this layer.
					for (var iii = 0; iii < 4; iii++)
					{
						if (dirKey[iii] == -1)
						{
							continue;
						}
						var nearElem = elemLayer.Tiles[dirKey[iii]];
						if (nearElem == null)
						{
							continue;
						}
						if(nearElem.m_strTag == "pretzel")
						{
							continue;
						}
						Tile transTile = layerTrans.Tiles[dirKey[iii]];
						if (transTile != null)
						{
							continue;
						}
						Tile layerNetTile = layerNet.Tiles[dirKey[iii]];
						if (layerNetTile != null)
						{
							continue;
						}
                        if (strLayerName == "coc"){
                            Tile nearNetTerrainTile = layerNetTerrain.Tiles[dirKey[iii]];
							if (nearNetTerrainTile != null){
								continue;
							}
						}
						var gTag = nearElem.m_strTag;
						if (gTag.Contains("man") || gTag.Contains("nut") || gTag.Contains("bird") || gTag.Contains("rainbowcake"))
						{
							continue;
						}
						Tile nearCocTile = cocLayer.Tiles[dirKey[iii]];

						if (nearCocTile != null)
						{
							continue;
						}


						// The list was built in sub-board order, so a neighbour's entry is found
						// by its row and column within the sub-board.
						int nIndex = (dirKey[iii] / (int)m_tileMapInstance.MapSize.x - nStartPosY) * (nEndPosX - nStartPosX) + dirKey[iii] % (int)m_tileMapInstance.MapSize.x - nStartPosX;
						if ((int)nearElem.m_enumPropType != (int)enumPROPTYPE.PropType_NULL)
						{
							listJointInfos[nIndex].nJointValue += 1;
						}
						else
						{
							listJointInfos[nIndex].nJointValue += 10;
						}
						listJointInfos[nIndex].nKey = dirKey[iii];
					}
				}
			}
			// List.Sort is not stable, so the order among equal values is not fixed. The grow
			// callers read index 0 directly, so the sub-board must have at least one cell.
			listJointInfos.Sort((p1, p2) => {
                int sortResult = p2.nJointValue.CompareTo(p1.nJointValue);
				return sortResult;
			});
		}

		/// <summary>
		/// Effect direction for growth into this cell: the first adjacent netTerrain tile found,
		/// checking left, right, row - 1 and row + 1 within the sub-board, gives L, R, B or T, and
		/// none gives L. An elem tile must exist at nKey.
		/// </summary>
		private static enumParticleEffectType getGrowEffectType(int nKey)
		{
            
            TileLayer layerNetTerrain = getLayerByName("netTerrain");
            TileLayer layerElem = getLayerByName("elem");
			Tile eElem = layerElem.Tiles[nKey];
            var row = eElem.m_nRow;
            var col = eElem.m_nCol;
            int[] dirKey = new int[4] { -1, -1, -1, -1 };
            int nStartPosX = TileMap.GetInstance().getSubBoardStartX();
            int nStartPosY = TileMap.GetInstance().getSubBoardStartY();
            int nEndPosX = TileMap.GetInstance().getSubBoardEndX();
            int nEndPosY = TileMap.GetInstance().getSubBoardEndY();
            
			if (col > nStartPosX)
            {
				dirKey[0] = (int)(m_tileMapInstance.MapSize.x * row + col - 1);
				Tile targetTile = layerNetTerrain.Tiles[dirKey[0]];
				if(targetTile != null)
				{
					return enumParticleEffectType.EnumPSEffectType_GROWNETTERRAIN_L;
				}
            }
			if (col < nEndPosX - 1)
            {
				dirKey[1] = (int)(m_tileMapInstance.MapSize.x * row + col + 1);
				Tile targetTile = layerNetTerrain.Tiles[dirKey[1]];
				if (targetTile != null)
				{
					return enumParticleEffectType.EnumPSEffectType_GROWNETTERRAIN_R;
				}
            }
			if (row > nStartPosY)
            {
				dirKey[2] = (int)(m_tileMapInstance.MapSize.x * (row - 1) + col);
				Tile targetTile = layerNetTerrain.Tiles[dirKey[2]];
				if (targetTile != null)
				{
					return enumParticleEffectType.EnumPSEffectType_GROWNETTERRAIN_B;
				}
            }
			if (row < nEndPosY - 1)
            {
				dirKey[3] = (int)(m_tileMapInstance.MapSize.x * (row + 1) + col);
				Tile targetTile = layerNetTerrain.Tiles[dirKey[3]];
				if (targetTile != null)
				{
					return enumParticleEffectType.EnumPSEffectType_GROWNETTERRAIN_T;
				}
            }
			return enumParticleEffectType.EnumPSEffectType_GROWNETTERRAIN_L;
		}

		/// <summary>
		/// Grows netTerrain into the best-scoring element cell from getJointInfos. Does nothing
		/// when the best score is 0, meaning no netTerrain tile has an eligible neighbour.
		/// </summary>
		public static void growNetTerrain()
		{
            
			TileLayer layerElem = getLayerByName("elem");
			
			List<JOINTINFO> listJointInfos = new List<JOINTINFO>();
			getJointInfos("netTerrain", ref listJointInfos, false);
			int nMaxJointKey = listJointInfos[0].nKey;
			int nMaxJointValue = listJointInfos[0].nJointValue;
			if (nMaxJointValue <= 0)
			{
				return;
			}
			LevelDataMapUtil.instance.addCollectTargetNum("netTerrain", 0, 1);

			Tile elem = layerElem.Tiles[nMaxJointKey];
			var enumType = getGrowEffectType(nMaxJointKey);
			ParticleEffectObj pg = ParticleEffectObj.CreateAndShow(elem, enumType);
			pg.delayRemoveEffect(0.25f);

			m_tileMapInstance.handleGrowNetTerrain(nMaxJointKey);
            return;
            
		}

		/// <summary>
		/// Coc growth step. First, up to two "coc1" tiles in the sub-board, in row-major order, are
		/// upgraded to "coc2", and the call ends after the second upgrade. Otherwise a new coc1
		/// grows on the best-scoring cell, and when no upgrade happened a second one grows on the
		/// next best. So 0 upgrades allow 2 new tiles, 1 upgrade allows 1, and 2 upgrades allow
		/// none.
		/// </summary>
		public static void growWhiteCoc()
		{
			TileLayer cocLayer = getLayerByName("coc");     
            var nUpgradeCount = 0;
			int nStartPosX = TileMap.GetInstance().getSubBoardStartX();
			int nStartPosY = TileMap.GetInstance().getSubBoardStartY();
			int nEndPosX = TileMap.GetInstance().getSubBoardEndX();
			int nEndPosY = TileMap.GetInstance().getSubBoardEndY();
            for (var row = nStartPosY; row < nEndPosY; row++)
            {
                for (var col = nStartPosX; col < nEndPosX; col++)
                {
                    var key = (int)(m_tileMapInstance.MapSize.x * row + col);
                    Tile cocTile = cocLayer.Tiles[key];
                    if(cocTile == null)
                    {
                        continue;
                    }

                    if(cocTile.gameObject.tag == "coc1")
                    {
                        ParticleEffectObj pg = ParticleEffectObj.CreateAndShow(cocTile, enumParticleEffectType.EnumPSEffectType_GROWWHITECOC2);
                        pg.delayRemoveEffect(1.5f);
                        m_tileMapInstance.handleGrowCOC(key, "coc2");
                        nUpgradeCount++;
                        if(nUpgradeCount == 2)
                        {
                            return;
                        }
                    }
                }
            }

			List<JOINTINFO> listJointInfos = new List<JOINTINFO>();
			getJointInfos("coc", ref listJointInfos, false);
			int nMaxJointKey = listJointInfos[0].nKey;
			int nMaxJointValue = listJointInfos[0].nJointValue;
			if (nMaxJointValue <= 0)
			{
				return;
			}
            growCoc1(nMaxJointKey);


            // Reading the second-best entry needs a sub-board of at least two cells.
            if(nUpgradeCount == 0)
            {
                nMaxJointKey = listJointInfos[1].nKey;
                nMaxJointValue = listJointInfos[1].nJointValue;
                if (nMaxJointValue <= 0)
                {
                    return;
                }
                growCoc1(nMaxJointKey);
            }
		}
        /// <summary>
        /// Counts the growth toward the coc1 target, shows the effect on the element at the key and
        /// asks the map to grow coc1 there.
        /// </summary>
        private static void growCoc1(int nMaxJointKey)
        {
			LevelDataMapUtil.instance.addCollectTargetNum("coc1", 0, 1);
			TileLayer layerElem = getLayerByName("elem");
			Tile elem = layerElem.Tiles[nMaxJointKey];
			ParticleEffectObj pg = ParticleEffectObj.CreateAndShow(elem, enumParticleEffectType.EnumPSEffectType_GROWWHITECOC1);
			pg.delayRemoveEffect(1.5f);
			m_tileMapInstance.handleGrowCOC(nMaxJointKey, "coc1");
		}

		/// <summary>
		/// Grows one blackcoc on the best-scoring element next to a blackcoc, if any element scores
		/// above 0.
		/// </summary>
		public static void growBlackCoc()
		{
			List<JOINTINFO> listJointInfos = new List<JOINTINFO>();
			getJointInfos("coc", ref listJointInfos, true);
			int nMaxJointKey = listJointInfos[0].nKey;
			int nMaxJointValue = listJointInfos[0].nJointValue;
			if(nMaxJointValue <= 0 )
			{
				return;
			}
			LevelDataMapUtil.instance.addCollectTargetNum("blackcoc", 0, 1);
			TileLayer layerElem = getLayerByName("elem");

			Tile elem = layerElem.Tiles[nMaxJointKey];
			ParticleEffectObj pg = ParticleEffectObj.CreateAndShow(elem, enumParticleEffectType.EnumPSEffectType_GROWBLACKCOC);
			pg.delayRemoveEffect(1.5f);
			m_tileMapInstance.handleGrowCOC(nMaxJointKey, "blackcoc");
		}

		/// <summary>
		/// Number of gingerman elements in the sub-board.
		/// </summary>
		public static int getCurLevelGingerMans()
		{
			var nRet = 0;
			TileLayer layerElem = getLayerByName("elem");
		    int nStartPosX = TileMap.GetInstance().getSubBoardStartX();
		    int nStartPosY = TileMap.GetInstance().getSubBoardStartY();
		    int nEndPosX = TileMap.GetInstance().getSubBoardEndX();
		    int nEndPosY = TileMap.GetInstance().getSubBoardEndY();
		    for (int colIndex = nStartPosX; colIndex < nEndPosX; colIndex ++) {
		        for (int rowIndex = nStartPosY; rowIndex < nEndPosY; rowIndex ++) {
					int nKey = (int)(m_tileMapInstance.MapSize.x * rowIndex + colIndex);
		            Tile layerElemTile = layerElem.Tiles [nKey];
				    if(layerElemTile == null) {
						continue;
					}
		            if (layerElemTile.isGingerman()) {
						nRet++;
					}
		        }
		    }                
		    return nRet;
		}

		/// <summary>
		/// Gingerman tag built on a common base colour, such as "elem2man"; an empty colour gives
		/// just "man".
		/// </summary>
		public static string getRandomGingermanTag()
		{
			string tag = getRandomBaseElemTag();
			string gingerManTag = tag + "man";
			return gingerManTag;
		}

		
		/// <summary>
		/// Clears m_bUpdateGingermanFlag on every gingerman in the sub-board so each can move
		/// again.
		/// </summary>
		public static void resetGingermanFlag()
		{
			TileLayer layerElem = getLayerByName("elem");
			int nStartPosX = TileMap.GetInstance().getSubBoardStartX();
			int nStartPosY = TileMap.GetInstance().getSubBoardStartY();
			int nEndPosX = TileMap.GetInstance().getSubBoardEndX();
			int nEndPosY = TileMap.GetInstance().getSubBoardEndY();
			for (int rowIndex = nStartPosY; rowIndex < nEndPosY; rowIndex++)
			{
				for (int colIndex = nStartPosX; colIndex < nEndPosX; colIndex++)
				{
                    int key = (int)(m_tileMapInstance.MapSize.x * rowIndex + colIndex);
                    Tile tile = layerElem.Tiles[key];
					if(tile == null)
					{
						continue;
					}
                    if (!tile.isGingerman())
					{
						continue;
					}
					tile.m_bUpdateGingermanFlag = false;
				}
			}
		}

		/// <summary>
		/// Occasionally plays the breathing animation on one random "nut1" tile in the sub-board.
		/// The float Random.Range includes both ends, so the chance per call is about 0.8%.
		/// </summary>
		public static void BubbleElemBearRandomAni()
		{
			float fRandom = UnityEngine.Random.Range(0.0f, 1.0f);
			if(fRandom > 0.008f)
			{
				return;
			}

			TileLayer layerElem = getLayerByName("elem");
			List<Tile> bubbleBear = new List<Tile>();
			int nStartPosX = TileMap.GetInstance().getSubBoardStartX();
			int nStartPosY = TileMap.GetInstance().getSubBoardStartY();
			int nEndPosX = TileMap.GetInstance().getSubBoardEndX();
			int nEndPosY = TileMap.GetInstance().getSubBoardEndY();
			for (int rowIndex = nStartPosY; rowIndex < nEndPosY; rowIndex++)
			{
				for (int colIndex = nStartPosX; colIndex < nEndPosX; colIndex++)
				{
					int nKey = (int)(m_tileMapInstance.MapSize.x * rowIndex + colIndex);
					Tile tile = layerElem.Tiles[nKey];
					if (tile == null)
					{
						continue;
					}
					if (tile.m_strTag == "nut1")
					{
						bubbleBear.Add(tile);

					}
				}
			}
			var nBubbleElemBearCount = bubbleBear.Count;
			if(nBubbleElemBearCount == 0)
			{
				return;
			}
			
			var nRandomIndex = UnityEngine.Random.Range(0, nBubbleElemBearCount);
			bubbleBear[nRandomIndex].playBubbleBearBreath();
		}

		/// <summary>
		/// Plays the idle animation on one random element whose tag contains strTag. Draws 0 to 100
		/// out of 0 to 9999 pass, which is 101 in 10000, about 1% per call.
		/// </summary>
		public static void randomElemNormalIdleAni(string strTag)
		{
			int nRandom = UnityEngine.Random.Range(0, 10000);
			if (nRandom > 100)
			{
				return;
			}

			TileLayer layerElem = getLayerByName("elem");
			List<Tile> elems = new List<Tile>();
			int nStartPosX = TileMap.GetInstance().getSubBoardStartX();
			int nStartPosY = TileMap.GetInstance().getSubBoardStartY();
			int nEndPosX = TileMap.GetInstance().getSubBoardEndX();
			int nEndPosY = TileMap.GetInstance().getSubBoardEndY();
			for (int rowIndex = nStartPosY; rowIndex < nEndPosY; rowIndex++)
			{
				for (int colIndex = nStartPosX; colIndex < nEndPosX; colIndex++)
				{
					int nKey = (int)(m_tileMapInstance.MapSize.x * rowIndex + colIndex);
					Tile tile = layerElem.Tiles[nKey];
					if (tile == null)
					{
						continue;
					}
					if (tile.m_strTag.Contains(strTag))
					{
						elems.Add(tile);
					}
				}
			}
			var nCount = elems.Count;
			if (nCount == 0)
			{
				return;
			}

			var nRandomIndex = UnityEngine.Random.Range(0, nCount);
			elems[nRandomIndex].playNormalIdleAni();
		}

        //-- Gingerman in the air take the initiative to blink
        public static void gingerManRandomBlink()
        {
			// Same 101-in-10000 chance per call as randomElemNormalIdleAni.
			int nRandom = UnityEngine.Random.Range(0, 10000);
			if (nRandom > 100)
			{
				return;
			}
            List<Tile> gingerMans = new List<Tile>();
            TileLayer layerElem = getLayerByName("elem");
            int nStartPosX = TileMap.GetInstance().getSubBoardStartX();
            int nStartPosY = TileMap.GetInstance().getSubBoardStartY();
            int nEndPosX = TileMap.GetInstance().getSubBoardEndX();
            int nEndPosY = TileMap.GetInstance().getSubBoardEndY();
            for (int colIndex = nStartPosX; colIndex < nEndPosX; colIndex ++) {
                for (int rowIndex = nStartPosY; rowIndex < nEndPosY; rowIndex ++) {
                    int nKey = (int)(TileMap.GetInstance().MapSize.x * rowIndex + colIndex);
                    Tile layerElemTile = layerElem.Tiles [nKey];
					if(layerElemTile == null) {
						continue;
					}
                    if (layerElemTile.isGingerman()) {
                        gingerMans.Add (layerElemTile);
                    }
                }
            }
			var nCount = gingerMans.Count;
			if (nCount == 0)
			{
				return;
			}

			var nRandomIndex = UnityEngine.Random.Range(0, nCount);
			Tile gingerMan = gingerMans[nRandomIndex];
			gingerMan.playGingermanBlink();
        }

		/// <summary>
		/// Moves gingermen one step per call. First, a gingerman in the map's last row that has not
		/// moved yet is destroyed, the game status becomes STATUS_OVER_MICERUNAWAY, and the call
		/// ends. Otherwise at most one gingerman jumps.
		/// </summary>
		public static void updateGingerman()
        {
            TileLayer layerElem = getLayerByName("elem");
			TileLayer layerFilter = getLayerByName("net");
            int nStartPosX = TileMap.GetInstance().getSubBoardStartX();
            int nStartPosY = TileMap.GetInstance().getSubBoardStartY();
			int nEndPosX = TileMap.GetInstance().getSubBoardEndX();
            int nEndPosY = TileMap.GetInstance().getSubBoardEndY();
            bool bPlaySound = false;
            
            for(var col = nStartPosX; col < nEndPosX; col++)
            {
                // This uses the map's last row, not the sub-board's last row.
                int bottomRow = (int)(m_tileMapInstance.MapSize.y - 1);
				var key = (int)(m_tileMapInstance.MapSize.x * bottomRow + col);
				Tile tile = layerElem.Tiles[key];
				if (tile == null)
				{
					continue;
				}
				if (!tile.isGingerman())
				{
					continue;
				}
                if(tile.m_bUpdateGingermanFlag)
                {
                    continue;
                }

                if(!bPlaySound)
                {
                    bPlaySound = true;
                }

				GameObject tileGo = tile.gameObject;
				GameObject.DestroyObject(tileGo);
				layerElem.Tiles[key] = null;
				m_tileMapInstance.m_enumGameStatus = enumGameStatus.STATUS_OVER_MICERUNAWAY;
				return;
            }

            // Gingerman updated its position
			bool bHasJumpFlag = false;
            // Columns are scanned left to right, and rows from the second-last sub-board row
            // toward the first; the first gingerman that can jump ends the scan. Gingermen under
            // net or already moved are skipped.
            for (var col = nStartPosX; col < nEndPosX; col++)
            {
                for(var row = nEndPosY - 2; row >= nStartPosY; row--)
                {
                    var nKey = (int)(m_tileMapInstance.MapSize.x * row + col);
                    Tile gingerman = layerElem.Tiles[nKey];
                    if(gingerman == null)
                    {
                        continue;      
                    }
                    if(!gingerman.isGingerman())
                    {
                        continue;
                    }
					Tile filtTile = layerFilter.Tiles[nKey];
					if (filtTile != null)
					{
						continue;
					}
					if (gingerman.m_bUpdateGingermanFlag)
                    {
                        continue;
                    }      
					// A diagonal move is blocked when a gingerman stands beside this one on that
					// side.
					bool isLeftJam = false;
					bool isRightJam = false;
					Tile leftTile = null;
					Tile rightTile = null;
					int dirKeyLeft = (int)(m_tileMapInstance.MapSize.x * row + col - 1);
                    if (col > nStartPosX)
                    {
                        leftTile = layerElem.Tiles[dirKeyLeft];
                    }
					int dirKeyRight = (int)(m_tileMapInstance.MapSize.x * row + col + 1);
					if (col < nEndPosX - 1)
					{
						rightTile = layerElem.Tiles[dirKeyRight];
					}
					if (leftTile != null && leftTile.isGingerman())
					{
						isLeftJam = true;
					}
					if (rightTile != null && rightTile.isGingerman())
					{
						isRightJam = true;
					}	

					var jumpDownKey = (int)(m_tileMapInstance.MapSize.x * (row + 1) + col);
                    Tile jumpTile = layerElem.Tiles[jumpDownKey];
					Tile jumpLeftDownTile = null;
					Tile jumpRightDownTile = null;
					int jumpDirKeyLeft = (int)(m_tileMapInstance.MapSize.x * (row + 1) + col - 1);
					if (col > nStartPosX)
					{
						jumpLeftDownTile = layerElem.Tiles[jumpDirKeyLeft];
					}
					int jumpDirKeyRight = (int)(m_tileMapInstance.MapSize.x * (row + 1) + col + 1);
					if (col < nEndPosX - 1)
					{
						jumpRightDownTile = layerElem.Tiles[jumpDirKeyRight];
					}

					// Targets are tried in order: straight to row + 1, then row + 1 on the left,
					// then row + 1 on the right. The target must hold a stable, droppable element
					// that is not a gingerman, and the gingerman is flagged as moved before it
					// jumps.
					if (jumpTile != null && jumpTile.canDrop()
					    && !jumpTile.isGingerman() && jumpTile.m_bStableFlag)
					{
						gingerman.m_bUpdateGingermanFlag = true;
						gingerManJump(ref gingerman, ref jumpTile);
						bHasJumpFlag = true;
						break;
					}
					if (jumpLeftDownTile != null && jumpLeftDownTile.canDrop()
					    && !jumpLeftDownTile.isGingerman() && !isLeftJam && jumpLeftDownTile.m_bStableFlag)
                    {
                        gingerman.m_bUpdateGingermanFlag = true;
						gingerManJump(ref gingerman, ref jumpLeftDownTile);
						bHasJumpFlag = true;
						break;
                    }
					if (jumpRightDownTile != null && jumpRightDownTile.canDrop()
					    && !jumpRightDownTile.isGingerman() && !isRightJam && jumpRightDownTile.m_bStableFlag)
                    {
                        gingerman.m_bUpdateGingermanFlag = true;
						gingerManJump(ref gingerman, ref jumpRightDownTile);
						bHasJumpFlag = true;
						break;
                    }
                    
                }
                if(bHasJumpFlag)
                {
                    break;
                }
            }
            return;

        }

		//-- Gingerman jump
		public static void gingerManJump(ref Tile gingerManTile, ref Tile targetTile)
		{
			// Both tiles are made unstable for the jump's 0.33 s. Each tween targets the object's
			// current position, so it acts as a timer whose completion calls setStableFlag on that
			// object. The visible jump comes from targetTile.playGingermanJump, and the layer
			// entries are not swapped here.
			float fJumpTime = 0.33f;
			if (gingerManTile == null || targetTile == null)
			{
				return;
			}
			gingerManTile.m_bStableFlag = false;
			targetTile.m_bStableFlag = false;
			Vector3 srcPos = gingerManTile.gameObject.transform.position;
			Vector3 targetPos = targetTile.gameObject.transform.position;
			LTDescr gingerManTween = LeanTween.move(gingerManTile.gameObject, srcPos, fJumpTime);
			LTDescr targetTileTween = LeanTween.move(targetTile.gameObject, targetPos, fJumpTime);
			gingerManTween.setOnComplete(setStableFlag).setOnCompleteParam(gingerManTile.gameObject);
			targetTileTween.setOnComplete(setStableFlag).setOnCompleteParam(targetTile.gameObject);

			targetTile.playGingermanJump(srcPos, targetPos, fJumpTime);

		}
        
		/// <summary>
		/// Shuffle flight time of 0.15 × d^0.6: d = 1 gives 0.15 s and d = 2 gives about 0.23 s, so
		/// longer flights take less time per unit of distance.
		/// </summary>
		public static float getShuffleTime1(float fDis)
		{
			float basicDis = 1.0f;
			float basicTime = 0.15f;
			float fNumeratorStep1 = (float)Math.Pow(fDis, 0.6f) * basicTime;
			float ret = fNumeratorStep1 / basicDis; 
			return ret;
		}

		/// <summary>
		/// Linear alternative: 0.10 s per unit of distance.
		/// </summary>
		public static float getShuffleTime2(float fDis)
		{
			float basicDis = 1.0f;
			float basicTime = 0.10f;
			float ret = basicTime * fDis; 
			return ret;
		}
		
		//-- Shuffle a single tile towards the center
		public static void SuffleSingleTile(ref Tile tile)
		{
			if (tile == null)
			{
				return;
			}
			// The tile is made unstable and drawn above the board on the bubble sorting layer with
			// order 2000 and the default material. It then flies to a random point within 0.3 of
			// the world origin, and on arrival suffleTileToCenter gets the tile, that point and
			// its start position.
			tile.m_bStableFlag = false;
			SpriteRenderer srcSprite = tile.GetComponent<SpriteRenderer>();
			srcSprite.sortingLayerName = "bubble";
			srcSprite.sortingOrder = 2000;
			srcSprite.material = LevelDataMapUtil.instance.m_spriteDefaultMaterial;
			
			Vector3 srcPos = tile.gameObject.transform.position;
			float offSet = 0.3f;
			float offSetX = UnityEngine.Random.Range(-offSet, offSet);
			float offSetY = UnityEngine.Random.Range(-offSet, offSet);
			Vector3 toPos = new Vector3(offSetX, offSetY, srcPos.z);
			float distance = Vector3.Distance(tile.gameObject.transform.position, toPos);

			float fMoveTime = getShuffleTime1(distance);
			LTDescr toCenterTween = LeanTween.move(tile.gameObject, toPos, fMoveTime).setEase (LeanTweenType.easeInQuad);
			TILEPOINT p1 = new TILEPOINT();
			p1.pos = toPos;
			TILEPOINT p2 = new TILEPOINT();
			p2.pos = srcPos;
			object[] arrayData = new object[]{ tile, p1, p2 };
			toCenterTween.setOnComplete(suffleTileToCenter).setOnCompleteParam(arrayData);
		}

		//-- Restore normal levels after cookies are shuffled
		public static void resetSuffleTileFlag(System.Object obj)
		{
			// Shuffle completion: makes the tile stable again and restores the elem sorting layer,
			// order 0 and the custom material.
			GameObject eventFromTile = obj as GameObject;
			Tile tile = eventFromTile.GetComponent(typeof(Tile)) as Tile;
			if (tile != null)
			{
				tile.m_bStableFlag = true;
				SpriteRenderer srcSprite = tile.GetComponent<SpriteRenderer>();
				srcSprite.sortingLayerName = "elem";
				srcSprite.sortingOrder = 0;
				srcSprite.material = LevelDataMapUtil.instance.m_customSpriteMaterial;
			}
		}

		//-- Cookies return to the center position 
		public static void suffleTileToCenter(System.Object obj)
		{
			// Hands the tween's array on to the map with a 0.4 s delay.
			m_tileMapInstance.delayShuffle(obj, 0.4f);
		}
		
		//-- Two cookies at a time
		public static void SuffleSwapTwoTile(ref Tile tile1, ref Tile tile2)
		{
			// Swaps two tiles with the shuffle animation. The layer entries are swapped first,
			// which also exchanges the references: afterwards tile1 is the object that was in
			// tile2's slot, now recorded in tile1's old cell. Each tile then flies near the origin
			// and is sent back to the position of its new cell.
			if(tile1 == null || tile2 == null)
			{
				return;
			}
			
			
			tile1.m_bStableFlag = false;
			tile2.m_bStableFlag = false;
			swapTileInMemory(ref tile1, ref tile2);
			SpriteRenderer srcSprite1 = tile1.GetComponent<SpriteRenderer>();
			srcSprite1.sortingLayerName = "bubble";
			srcSprite1.sortingOrder = 2000;

			SpriteRenderer srcSprite = tile2.GetComponent<SpriteRenderer>();
			srcSprite.sortingLayerName = "bubble";
			srcSprite.sortingOrder = 2000;
			srcSprite1.material = LevelDataMapUtil.instance.m_spriteDefaultMaterial;
			srcSprite.material = LevelDataMapUtil.instance.m_spriteDefaultMaterial;
			
			Vector3 srcPos = tile1.gameObject.transform.position;
			Vector3 targetPos = tile2.gameObject.transform.position;
			float offSet = 0.3f;
			float offSetX = UnityEngine.Random.Range(-offSet, offSet);
			float offSetY = UnityEngine.Random.Range(-offSet, offSet);
			float offSetX1 = UnityEngine.Random.Range(-offSet, offSet);
			float offSetY1 = UnityEngine.Random.Range(-offSet, offSet);
			Vector3 toPos1 = new Vector3(offSetX, offSetY, srcPos.z);
			Vector3 toPos2 = new Vector3(offSetX1, offSetY1, srcPos.z);
			float distance = Vector3.Distance(tile1.gameObject.transform.position, toPos1);

			float fMoveTime = getShuffleTime1(distance);
			LTDescr toCenterTween1 = LeanTween.move(tile1.gameObject, toPos1, fMoveTime).setEase (LeanTweenType.easeInQuad);
			distance = Vector3.Distance(tile2.gameObject.transform.position, toPos2);
			fMoveTime = getShuffleTime1(distance);
			LTDescr toCenterTween2 = LeanTween.move(tile2.gameObject, toPos2, fMoveTime).setEase (LeanTweenType.easeInQuad);

			
			TILEPOINT p1 = new TILEPOINT();
			p1.pos = toPos1;
			TILEPOINT p2 = new TILEPOINT();
			p2.pos = targetPos;
			object[] arrayData1 = new object[]{ tile1, p1, p2 };
			toCenterTween1.setOnComplete(suffleTileToCenter).setOnCompleteParam(arrayData1);

			TILEPOINT p3 = new TILEPOINT();
			p3.pos = toPos2;
			TILEPOINT p4 = new TILEPOINT();
			p4.pos = srcPos;
			object[] arrayData2 = new object[]{ tile2, p3, p4 };
			toCenterTween2.setOnComplete(suffleTileToCenter).setOnCompleteParam(arrayData2);
		}

		//-- Swap two tiles in the element layer
		public static void swapTileInMemory(ref Tile srcTile, ref Tile desTile)
		{
			// Swaps two tiles' cells in the elem layer. The references are exchanged through ref,
			// and each object takes the row, col, name and dir tag of the cell it moves into.
			// Example: srcTile at (row 2, col 3) and desTile at (row 5, col 1); afterwards srcTile
			// refers to the former desTile object, now labelled row 2, col 3. Transforms are not
			// moved.
			TileLayer layerElem = getLayerByName("elem");
			int srcRow = srcTile.m_nRow;
			int srcCol = srcTile.m_nCol;
			int desRow = desTile.m_nRow;
			int desCol = desTile.m_nCol;
			
			int srcKey = (int)(m_tileMapInstance.MapSize.x*srcRow + srcCol);
			int desKey = (int)(m_tileMapInstance.MapSize.x*desRow + desCol);
			string srcDirTag = srcTile.m_dirTag;
			string desDirTag = desTile.m_dirTag;
			
			Tile tempTile = srcTile;
			srcTile = desTile;
			desTile = tempTile;

			srcTile.m_nRow = srcRow;
			srcTile.m_nCol = srcCol;
            srcTile.gameObject.name = "Tile_" + srcCol + "_" + srcRow;
            srcTile.m_dirTag = srcDirTag;
			
			desTile.m_nRow = desRow;
			desTile.m_nCol = desCol;
            desTile.gameObject.name = "Tile_" + desCol + "_" + desRow;
            desTile.m_dirTag = desDirTag;
			    
			    layerElem.Tiles[srcKey] = srcTile;
			    layerElem.Tiles[desKey] = desTile;
		}


		/// <summary>
		/// Alias of CreateTile.
		/// </summary>
		public static GameObject getNewTile(Vector3 position, TileData tileData, float alpha, string sortingLayerName)
		{
			return CreateTile(position, tileData, alpha, sortingLayerName);
		}
		
		/// <summary>
		/// Builds a bare sprite GameObject from TileData, setting its position, flips via negative
		/// scale, optional Config.ELEMSCALE, sprite, sorting layer, order and alpha. Returns null
		/// when the data or its sprite is missing. No Tile component is added here.
		/// </summary>
		public static GameObject CreateTile(Vector3 position, TileData tileData, float alpha, string sortingLayerName)
		{
            if (tileData == null || tileData.Sprite == null)
			{
				return null;
			}
			GameObject tileObj = new GameObject();
            tileObj.transform.position = position;
            var scale = tileObj.transform.localScale;
            if (tileData.FlipHorizontally)
			{
                scale.x = -1.0f;
			}
			else
			{
				scale.x = 1.0f;
			}
            if (tileData.FlipVertically)
			{
                scale.y = -1.0f;
			}
			else
			{
				scale.y = 1.0f;
            }
			tileObj.transform.localScale = scale;
            if (Util.isNeedScaleElem(tileData.Tag))
            {
                tileObj.transform.localScale *= Config.ELEMSCALE;
            }

			SpriteRenderer batchRenderer = tileObj.AddComponent(typeof(SpriteRenderer)) as SpriteRenderer;
            batchRenderer.sprite = tileData.Sprite;
            batchRenderer.sortingLayerName = sortingLayerName;
			batchRenderer.sortingOrder = tileData.OrderInLayer;
			var color = batchRenderer.color;
			batchRenderer.color = new Color(color.r, color.g, color.b, alpha);
			return tileObj;
		}

		/// <summary>
		/// Creates an empty layer with one null slot per map cell, parented to the map and placed
		/// at its position.
		/// </summary>
		public static TileLayer CreateLayer(TileMap tileMap)
		{
			GameObject tileLayerObject = new GameObject("Tile Layer");
			TileLayer tileLayer = tileLayerObject.AddComponent(typeof(TileLayer)) as TileLayer;
            var nMapWidth = (int)tileMap.MapSize.x;
			var nMapHeight = (int)tileMap.MapSize.y;
			tileLayer.Tiles = new Tile[nMapWidth * nMapHeight];
			tileLayer.transform.parent = tileMap.transform;
			tileLayerObject.transform.position = tileMap.transform.position;
			return tileLayer;
		}

		/// <summary>
		/// Clears the fish-target marks on a cell: the dir tile and any tile in the elem, coc, ice,
		/// net, netTerrain, trans and cookie layers. All of these layers, and the dir tile, must
		/// exist.
		/// </summary>
		public static void resetFishTargetGrid(int nkey)
		{
			TileLayer layerElem = getLayerByName("elem");
			TileLayer layerCoc = getLayerByName("coc");
			TileLayer layerIce = getLayerByName("ice");
			TileLayer layerNet = getLayerByName("net");
			TileLayer layerNetTerrain = getLayerByName("netTerrain");
			TileLayer layerTrans = getLayerByName("trans");
			TileLayer cockieLayer = getLayerByName("cookie");
			TileLayer layerDir = getLayerByName("dir");
			Tile dirTile = layerDir.Tiles[nkey];
			dirTile.m_bFishTarget = false;

			Tile layerElemTile = layerElem.Tiles[nkey];
			if (layerElemTile != null)
			{
				layerElemTile.m_bFishTarget = false;
			}
			Tile layerCocTile = layerCoc.Tiles[nkey];
			if (layerCocTile != null)
			{
				layerCocTile.m_bFishTarget = false;
			}
			Tile layerIceTile = layerIce.Tiles[nkey];
			if (layerIceTile != null)
			{
				layerIceTile.m_bFishTarget = false;
			}
			Tile layerNetTile = layerNet.Tiles[nkey];
			if (layerNetTile != null)
			{
				layerNetTile.m_bFishTarget = false;
			}
			Tile layerNetTerrainTile = layerNetTerrain.Tiles[nkey];
			if (layerNetTerrainTile != null)
			{
				layerNetTerrainTile.m_bFishTarget = false;
			}
			Tile layerTransTile = layerTrans.Tiles[nkey];
			if (layerTransTile != null)
			{
				layerTransTile.m_bFishTarget = false;
			}
			Tile cockieTile = cockieLayer.Tiles[nkey];
			if (cockieTile != null)
			{
				cockieTile.m_bFishTarget = false;
			}
		}

		//-- Fly an effect from the move counter to the element
		public static void playRestMoveToPropEffect(Tile elem)
		{
			// Flies a particle from the move counter on the game UI to the element in 0.5 s. The
			// effect is removed at 0.6 s, and the tween's completion turns the element into a line
			// prop.
			if (elem == null)
			{
				CookieLog.Log("----playRestMoveToPropEffect(Tile elem) -- elem == null");
				return;
			}
			
			Vector3 stepTarget = LevelDataMapUtil.instance.m_GameSceneUI.getMoveCountPosition();
			Vector3 elemPos = elem.gameObject.transform.position;
			Vector2 targetPos = new Vector2(stepTarget.x, stepTarget.y);
			ParticleEffectObj pg = ParticleEffectObj.CreateAndShow(targetPos, enumParticleEffectType.EnumPSEffectType_MOVESTOPROP);
			GameObject effectGo = pg.getEffectGO();
			float fEscTime = 0.5f;
			pg.delayRemoveEffect(fEscTime + 0.1f);
			LTDescr rtween = LeanTween.move(effectGo, elemPos, fEscTime);
			rtween.setOnComplete(setRestMoveToPropComplete).setOnCompleteParam(elem.gameObject);
		}
		
		//-- Turn the element into a line blast prop
		public static void setRestMoveToPropComplete(System.Object obj)
		{
			// Replaces the element with a line prop of its colour. The colour is the first five
			// characters of the tag ("elem3_bottle" gives "elem3"), with elem7 mapped to elem6.
			// Draws 41 to 99 out of 0 to 99 give "_4H" (59 in 100), and the rest give "_4V".
			GameObject eventFromTile = obj as GameObject;
			if (eventFromTile == null)
			{
				return;
			}
			Tile tile = eventFromTile.GetComponent(typeof(Tile)) as Tile;
			if (tile != null)
			{
				tile.m_bStableFlag = true;
				
				var strTag = string.Empty;
				strTag = tile.m_strTag;
				if(strTag.Length > 5)
				{
					strTag = strTag.Substring(0, 5);
				}
				if(strTag == "elem7")
				{
					strTag = "elem6";
				}
				var rnd = UnityEngine.Random.Range(0, 100);
				string strCreateTag = string.Empty;
				bool isH4 = true;
				if (rnd > 40)
				{
					strCreateTag = strTag + "_4H";					
				}
				else
				{
					strCreateTag = strTag + "_4V";
					isH4 = false;
				}

				Tile propTile = getTileByTag(strCreateTag);
				propTile.m_bStableFlag = true;
				propTile.m_enumPropType = enumPROPTYPE.PropType_4H;
				if(!isH4)
				{
					propTile.m_enumPropType = enumPROPTYPE.PropType_4V;
				}
				// The new prop takes the element's cell and layer slot, and the old GameObject is
				// destroyed.
				replaceTileSrcToDes(tile, ref propTile);


				AudioManager.instance.PlayRestMoveToPropSound();
                ParticleEffectObj pg = ParticleEffectObj.CreateAndShow(propTile, enumParticleEffectType.EnumPSEffectType_CreateProp);
                pg.delayRemoveEffect(0.5f);
			}
		}
		
		//-- Put the remaining actions on the props
		public static bool restMoveToProp()
		{
			// Spends the remaining moves: picks distinct random basic tiles, one per move where
			// possible, and starts the timed conversion. Returns false when no moves are left.
			if (LevelDataMapUtil.instance.m_nCurMoves <= 0)
			{
				return false;
			}
			List<Tile> allBasicTiles = new List<Tile>();
			m_tileMapInstance.getAllBasicTiles(ref allBasicTiles);
			List<int> randomIndexs = new List<int>();
			List<int> fishIndexs = new List<int>();

			//-- Get a random number of elements from the full screen
			int nBasicTileCount = allBasicTiles.Count;
            // Random is reseeded from the current time in seconds, which also changes the sequence
            // for every later Random call.
            UnityEngine.Random.seed = Util.GetSecondNow();
			do {
				int nRandomTileIndex = UnityEngine.Random.Range(0, nBasicTileCount);
				// Each index is classified once, and tiles reserved by a fish go to fishIndexs and
				// are never converted. The loop ends when the picks equal the move count or every
				// tile has been classified; with 3 moves and 10 free tiles it stops after 3 picks.
				bool isChosen = randomIndexs.Contains(nRandomTileIndex) || fishIndexs.Contains(nRandomTileIndex);
				if(!isChosen)
				{
					int nTileKey = (int)(LevelDataMapUtil.instance.m_curTileMap.MapSize.x * allBasicTiles[nRandomTileIndex].m_nRow + allBasicTiles[nRandomTileIndex].m_nCol);
					if(isFishTargetGrid(nTileKey) == false)
					{
						randomIndexs.Add(nRandomTileIndex);
					}
					else
					{
						fishIndexs.Add(nRandomTileIndex);
					}
				}
				if(randomIndexs.Count == LevelDataMapUtil.instance.m_nCurMoves)
				{
					break;
				}
				// Every tile has been chosen or is a bee's target.
				if(randomIndexs.Count + fishIndexs.Count == nBasicTileCount)
				{
					break;
				}
			} while(true);
			
			m_tileMapInstance.handleMovesToPropTimer(0.2f, allBasicTiles, randomIndexs, 0);
			return true;
		}
		
		
		/// <summary>
		/// One timed step: converts the tile at randomIndexs[nIndex] unless it is already marked,
		/// adds 80 to the score, spends one move, updates the UI count and schedules the next step
		/// in 0.2 s. It stops when moves run out or every picked index is done. A marked tile still
		/// costs a move.
		/// </summary>
		public static void handleMovesToProp(List<Tile> allBasicTiles, List<int> randomIndexs, int nIndex)
		{

			if (LevelDataMapUtil.instance.m_nCurMoves <= 0)
			{
				return;
			}

			if (nIndex >= randomIndexs.Count)
			{
				return;
			}
			Tile srcTile = allBasicTiles[randomIndexs[nIndex]];
			if(!srcTile.m_bIsNeedRemove)
			{
				srcTile.m_bStableFlag = false;
				playRestMoveToPropEffect(srcTile);
			}
			else
			{
				UnityEngine.Debug.Log("11111111-----1111111-----1111111---handleMovesToProp");
			}
			
			m_tileMapInstance.addScore(80);
			nIndex++;
			LevelDataMapUtil.instance.m_nCurMoves--;
			LevelDataMapUtil.instance.m_GameSceneUI.moveCount = LevelDataMapUtil.instance.m_nCurMoves;
			m_tileMapInstance.handleMovesToPropTimer(0.2f, allBasicTiles, randomIndexs, nIndex);
		}

		//-- Automatically apply props
		public static bool useAutoProp()
		{
			// Fires the movable, unmarked props in the sub-board, scanning from the last row
			// toward the first and left to right. While m_bAutoRowProp is set, the call returns
			// true after the third prop fires; otherwise every prop is fired in one call.
			TileLayer layerElem = getLayerByName("elem");
			
            int nStartPosX = TileMap.GetInstance().getSubBoardStartX();
            int nStartPosY = TileMap.GetInstance().getSubBoardStartY();
            int nEndPosX = TileMap.GetInstance().getSubBoardEndX();
            int nEndPosY = TileMap.GetInstance().getSubBoardEndY();

            int nKeyCount = 0;
			for (var row = nEndPosY - 1; row >= nStartPosY; row--)
			{
				for (var col = nStartPosX; col < nEndPosX; col++)
				{
                    var key = (int)(TileMap.GetInstance().MapSize.x * row + col);
                    Tile elem = layerElem.Tiles[key];
					if(elem == null)
					{
						continue;
					}
                    bool canUseProp = elem.isCanMoveProp();
					if (!canUseProp)
					{
						continue;
					}
					if(elem.m_bIsNeedRemove)
					{
						continue;
					}

					useProp(elem);
					m_tileMapInstance.m_bGridStableFlag = false;
					m_tileMapInstance.m_fStableTime = 0.0f;
					if (m_tileMapInstance.m_bAutoRowProp)
					{
						nKeyCount++;
					}
					if (nKeyCount > 2)
					{
						return true;
					}
				}
			}

			// When row mode is on, the scan did not reach three props, and the board has been
			// stable for more than 0.5 s, the mode ends and m_bUseAutoPropFinished is set. The
			// return value is false.
			if (m_tileMapInstance.m_bAutoRowProp && m_tileMapInstance.m_fStableTime > 0.5f)
			{
				m_tileMapInstance.m_bAutoRowProp = false;

				m_tileMapInstance.m_bUseAutoPropFinished = true;
			}
			return false;
		}
		
		/// <summary>
		/// Score for removing a tile: 6 for the base tags elem1 to elem6 and 8 for others. Any
		/// level target tag scores 200 instead, or 120 when that target tag contains "bear".
		/// </summary>
		public static int getScore(string strTag)
		{
			int nRet = 8;
			if(strTag == "elem1" || strTag == "elem2" || strTag == "elem3" || strTag == "elem4" || strTag == "elem5" || strTag == "elem6")
			{nRet = 6;}
			var nLevelId = RamData.level;
			if(LevelDataMapUtil.instance.isTargetType(strTag))
			{
				nRet = 200;
				if(strTag.Contains("bear"))
				{
					nRet = 120;
				}
			}

			return nRet;
		}
		
		/// <summary>
		/// Cleared at the start of dropOldElement_newFunc.
		/// </summary>
		public static Dictionary<int, int> m_mapBugPos = new Dictionary<int, int>();
        /// <summary>
        /// While true, dropNewElement_newFunc and dropNewElement create nothing;
        /// dropOldElement_newFunc and dropOldCrossElement_newFunc reset it.
        /// </summary>
        public static bool m_bElemCrossFlag = false;
        /// <summary>
        /// Scratch map from dir tag to the first cell seen, rebuilt on each isDropPathHasElemCross
        /// call.
        /// </summary>
        public static Dictionary<string, Grid> m_mapPathDirGrid = new Dictionary<string, Grid>();

		//--Prob
		public static void hideProbTileImage()
		{
			// Hides the probability tile and its clip effect at every chain head. The probability
			// layer must exist.
			TileLayer probLayer = getLayerByName("probability");
			foreach (var dirKey in m_tileMapInstance.m_dictTilesDir.Keys)
			{
				List<Tile> iterDir = m_tileMapInstance.m_dictTilesDir[dirKey];
				var row = iterDir[0].m_nRow;
				var col = iterDir[0].m_nCol;
				var key = (int)(m_tileMapInstance.MapSize.x*row+col);
				Tile probTile = probLayer.Tiles[key];	
				if ( probTile == null )
				{					
					continue;
				}
				probTile.gameObject.SetActive(false);
                probTile.m_multiClipEffect.getEffectGO().SetActive(false);
			}
		}

		//--Prob
		public static void showProbTileImage()
		{
			// Shows the probability tile and its effect at each chain head inside the current
			// sub-board; heads outside are left as they are.
			int nStartPosX = TileMap.GetInstance().getSubBoardStartX();
            int nStartPosY = TileMap.GetInstance().getSubBoardStartY();
            int nEndPosX = TileMap.GetInstance().getSubBoardEndX();
            int nEndPosY = TileMap.GetInstance().getSubBoardEndY();
			TileLayer probLayer = getLayerByName("probability");
			foreach (var dirKey in m_tileMapInstance.m_dictTilesDir.Keys)
			{
				List<Tile> iterDir = m_tileMapInstance.m_dictTilesDir[dirKey];
				var row = iterDir[0].m_nRow;
				var col = iterDir[0].m_nCol;
				var key = (int)(m_tileMapInstance.MapSize.x*row+col);
				Tile probTile = probLayer.Tiles[key];	
				if ( probTile == null )
				{					
					continue;
				}
				bool bXout = col < nStartPosX || col > nEndPosX - 1;
				bool bYout = row < nStartPosY || row > nEndPosY - 1;
				if(bXout || bYout)
				{
					continue;
				}
				probTile.gameObject.SetActive(true);
                probTile.m_multiClipEffect.getEffectGO().SetActive(true);
			}
		}
		
    }
}
