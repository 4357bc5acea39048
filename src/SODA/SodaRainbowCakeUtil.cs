/*
 * Marks the rainbow cakes beside a matched chain for removal, each cake at most once per chain
 * even when several chain tiles touch it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SODA
{
    /// <summary>
    /// Rainbow cakes sit on the elem layer and are hit by the matches made next to them, once per match.
    /// </summary>
    public class SodaRainbowCakeUtil
    {
        public static void checkRainbowCake(ref List<Tile> chain)
        {
            TileLayer layerElem = SodaUtil.getLayerByName("elem");
            List<int> hitKeys = new List<int>();
            for (int i = 0; i < chain.Count; i++)
            {
                // The key is width * row + col; on a 9-wide map, row 2 and column 3 give key 21.
                int nKey = (int)(TileMap.GetInstance().MapSize.x * chain[i].m_nRow + chain[i].m_nCol);
                int[] neighbourKeys = TileMap.GetInstance().getNeighbourKeys(nKey);
                for (int j = 0; j < neighbourKeys.Length; j++)
                {
                    int key = neighbourKeys[j];
                    // A -1 is a side outside the window; hitKeys stops a cake beside two chain
                    // tiles from being handled twice.
                    if (key == -1 || hitKeys.Contains(key))
                    {
                        continue;
                    }
                    Tile tile = layerElem.Tiles[key];
                    if (tile != null && tile.m_strTag.Contains("rainbowcake"))
                    {
                        hitKeys.Add(key);
                        tile.m_bIsNeedRemove = true;
                    }
                }
            }
        }
    }
}
