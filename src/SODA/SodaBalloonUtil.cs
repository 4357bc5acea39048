using UnityEngine;

namespace SODA
{
    /// <summary>
    /// Balloons sit on the elem layer, hold their cell (nothing drops into it) and go when a match is made
    /// next to them.
    /// </summary>
    public class SodaBalloonUtil
    {
        public static bool isBalloonKey(int nKey)
        {
            TileLayer layerElem = SodaUtil.getLayerByName("elem");
            Tile tile = layerElem.Tiles[nKey];
            if (tile == null)
            {
                return false;
            }
            return tile.m_strTag.Contains("balloon");
        }

        /// <summary>
        /// Marks the balloons beside the cell for removal, unless a net holds them.
        /// </summary>
        public static void checkRemoveBalloon(int nKey)
        {
            TileLayer layerElem = SodaUtil.getLayerByName("elem");
            int[] neighbourKeys = TileMap.GetInstance().getNeighbourKeys(nKey);
            for (int i = 0; i < neighbourKeys.Length; i++)
            {
                int key = neighbourKeys[i];
                if (key == -1 || !isBalloonKey(key))
                {
                    continue;
                }
                if (!SodaUtil.handleNetTile(key))
                {
                    layerElem.Tiles[key].m_bIsNeedRemove = true;
                }
            }
        }
    }
}
