using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace SODA
{
    /// <summary>
    /// Jam spreads over the board: a match, special or bee that touches a jam cell puts jam on every cell it
    /// touches. Jam tiles live on the "jam" layer; a cell has jam when its jam tile is shown. Every cell that
    /// gets jam counts for the "jam" goal.
    /// </summary>
    public class SodaJamUtil
    {
        public static bool isJamGridByTile(Tile tile)
        {
            int nKey = (int)(TileMap.GetInstance().MapSize.x * tile.m_nRow + tile.m_nCol);
            return isJamGrid(nKey);
        }

        public static bool isJamGrid(int nKey)
        {
            TileLayer layerJam = SodaUtil.getLayerByName("jam");
            if (layerJam == null)
            {
                return false;
            }
            Tile jamTile = layerJam.Tiles[nKey];
            return jamTile != null && jamTile.gameObject.activeSelf;
        }

        // A playable cell of a jam level that has no jam yet.
        public static bool isCanGrowJam(int nKey)
        {
            if (SodaUtil.getLayerByName("jam") == null || isJamGrid(nKey))
            {
                return false;
            }
            int nRow = nKey / (int)TileMap.GetInstance().MapSize.x;
            int nCol = nKey % (int)TileMap.GetInstance().MapSize.x;
            return !SodaUtil.isMetaGrid(nRow, nCol);
        }

        // A bee leaving a jam cell carries jam.
        public static bool isCanInfectJamGrid(int nKey)
        {
            return isJamGrid(nKey);
        }

        public static void delayGrowJam(int nKey, float fDelay)
        {
            TileMap tileMap = TileMap.GetInstance();
            tileMap.StartCoroutine(growJam(tileMap, nKey, fDelay));
        }

        private static IEnumerator growJam(TileMap tileMap, int nKey, float fDelay)
        {
            yield return new WaitForSeconds(fDelay);
            SodaUtil.InitTileMapInstance(tileMap);
            if (!isCanGrowJam(nKey))
            {
                yield break;
            }
            TileLayer layerJam = SodaUtil.getLayerByName("jam");
            Tile jamTile = layerJam.Tiles[nKey];
            if (jamTile == null)
            {
                int nRow = nKey / (int)tileMap.MapSize.x;
                int nCol = nKey % (int)tileMap.MapSize.x;
                jamTile = SodaUtil.getTileByTag("jam");
                jamTile.m_nRow = nRow;
                jamTile.m_nCol = nCol;
                jamTile.gameObject.name = "Tile_" + nCol + "_" + nRow;
                jamTile.transform.parent = layerJam.transform;
                jamTile.transform.position = SodaUtil.GetGridIndexPosInWorldSpace(new Vector2(nCol, nRow));
                layerJam.Tiles[nKey] = jamTile;
            }
            jamTile.gameObject.SetActive(true);

            LevelDataMapUtil.instance.addCollectTargetNum("jam", 1, 0);
            List<TargetInfo> targetInfoList = LevelDataMapUtil.instance.m_targetInfoList;
            for (int i = 0; i < targetInfoList.Count; i++)
            {
                if (targetInfoList[i].key == "jam")
                {
                    LevelDataMapUtil.instance.m_GameSceneUI.SetCollectedCount("jam", targetInfoList[i].collectCount, targetInfoList[i].targetCount);
                }
            }
        }

        // The bee flies with a drop of jam on it.
        public static void addBeeJamToTile(ParticleEffectObj beeEffect)
        {
            GameObject go = Object.Instantiate(Resources.Load<GameObject>("prefabs/effects/beeJam"));
            go.transform.SetParent(beeEffect.getEffectGO().transform, false);
        }

        public static void checkGrowJam(ref List<Tile> chain)
        {
            checkGrowJam(ref chain, false);
        }

        /// <summary>
        /// A chain with a tile on jam spreads jam over all its cells, once the swap has played out, or at once.
        /// </summary>
        public static void checkGrowJam(ref List<Tile> chain, bool bImmediately)
        {
            List<int> keys = new List<int>();
            for (int i = 0; i < chain.Count; i++)
            {
                keys.Add((int)(TileMap.GetInstance().MapSize.x * chain[i].m_nRow + chain[i].m_nCol));
            }
            growJamIfTouched(keys, bImmediately ? 0f : Config.SWAPTIME);
        }

        // The special a chain on jam makes is a jam bee.
        public static void checkJamFish(ref List<Tile> chain)
        {
            bool bJam = false;
            for (int i = 0; i < chain.Count; i++)
            {
                bJam = bJam || isJamGridByTile(chain[i]);
            }
            if (!bJam)
            {
                return;
            }
            for (int i = 0; i < chain.Count; i++)
            {
                if (chain[i].m_enumRewardPropType == enumPROPTYPE.PropType_FISH)
                {
                    chain[i].m_bJamBeeFlag = true;
                }
            }
        }

        // A bomb's square of nRange x nRange cells round the key.
        public static void checkJamGridPropT(int nKey, int nRange)
        {
            List<int> keys = new List<int>();
            int nRow = nKey / (int)TileMap.GetInstance().MapSize.x;
            int nCol = nKey % (int)TileMap.GetInstance().MapSize.x;
            for (int row = nRow - nRange / 2; row <= nRow + nRange / 2; row++)
            {
                for (int col = nCol - nRange / 2; col <= nCol + nRange / 2; col++)
                {
                    addKeyInBoard(keys, row, col);
                }
            }
            growJamIfTouched(keys, 0f);
        }

        public static void checkJamGridProp4V(int nKey)
        {
            growJamIfTouched(getLineKeys(nKey, 0, 1), 0f);
        }

        public static void checkJamGridProp4H(int nKey)
        {
            growJamIfTouched(getLineKeys(nKey, 0, 0), 0f);
        }

        public static void checkJamGridProp4Vand4H(int nKey)
        {
            List<int> keys = getLineKeys(nKey, 0, 1);
            keys.AddRange(getLineKeys(nKey, 0, 0));
            growJamIfTouched(keys, 0f);
        }

        // Three rows and three columns round the key.
        public static void checkJamGridProp4HVandT(int nKey)
        {
            List<int> keys = new List<int>();
            for (int nOffset = -1; nOffset <= 1; nOffset++)
            {
                keys.AddRange(getLineKeys(nKey, nOffset, 1));
                keys.AddRange(getLineKeys(nKey, nOffset, 0));
            }
            growJamIfTouched(keys, 0f);
        }

        // A colour bomb's target gets jam when the bomb or its partner sits on jam.
        public static void checkProp5TargetJamEnable(Tile prop5Tile, Tile partnerTile, Tile targetTile)
        {
            if (isJamGridByTile(prop5Tile) || isJamGridByTile(partnerTile))
            {
                int nKey = (int)(TileMap.GetInstance().MapSize.x * targetTile.m_nRow + targetTile.m_nCol);
                delayGrowJam(nKey, SodaUtil.m_fProp5Time);
            }
        }

        private static void growJamIfTouched(List<int> keys, float fDelay)
        {
            bool bJam = false;
            for (int i = 0; i < keys.Count; i++)
            {
                bJam = bJam || isJamGrid(keys[i]);
            }
            if (!bJam)
            {
                return;
            }
            for (int i = 0; i < keys.Count; i++)
            {
                if (isCanGrowJam(keys[i]))
                {
                    delayGrowJam(keys[i], fDelay);
                }
            }
        }

        // The row (nVertical 0) or column (1) of the key, moved by nOffset rows or columns.
        private static List<int> getLineKeys(int nKey, int nOffset, int nVertical)
        {
            List<int> keys = new List<int>();
            int nWidth = (int)TileMap.GetInstance().MapSize.x;
            int nRow = nKey / nWidth;
            int nCol = nKey % nWidth;
            if (nVertical == 1)
            {
                for (int row = 0; row < TileMap.GetInstance().MapSize.y; row++)
                {
                    addKeyInBoard(keys, row, nCol + nOffset);
                }
            }
            else
            {
                for (int col = 0; col < nWidth; col++)
                {
                    addKeyInBoard(keys, nRow + nOffset, col);
                }
            }
            return keys;
        }

        private static void addKeyInBoard(List<int> keys, int nRow, int nCol)
        {
            TileMap tileMap = TileMap.GetInstance();
            if (nRow < tileMap.getSubBoardStartY() || nRow >= tileMap.getSubBoardEndY()
                || nCol < tileMap.getSubBoardStartX() || nCol >= tileMap.getSubBoardEndX())
            {
                return;
            }
            keys.Add((int)(tileMap.MapSize.x * nRow + nCol));
        }
    }
}
