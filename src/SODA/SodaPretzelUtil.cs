using UnityEngine;

namespace SODA
{
    /// <summary>
    /// Pretzels sit on the elem layer. A line blast stops at a pretzel that no net covers; a match next to a
    /// pretzel removes it.
    /// </summary>
    public class SodaPretzelUtil
    {
        public static bool isNoNetPretzelKey(int nKey)
        {
            if (!isPretzelKey(nKey))
            {
                return false;
            }
            TileLayer layerNet = SodaUtil.getLayerByName("net");
            TileLayer layerNetTerrain = SodaUtil.getLayerByName("netTerrain");
            return layerNet.Tiles[nKey] == null && layerNetTerrain.Tiles[nKey] == null;
        }

        /// <summary>
        /// Marks the pretzels beside the cell for removal, unless a net holds them.
        /// </summary>
        public static void checkRemovePretzel(int nKey)
        {
            TileLayer layerElem = SodaUtil.getLayerByName("elem");
            int[] neighbourKeys = TileMap.GetInstance().getNeighbourKeys(nKey);
            for (int i = 0; i < neighbourKeys.Length; i++)
            {
                int key = neighbourKeys[i];
                if (key == -1 || !isPretzelKey(key))
                {
                    continue;
                }
                if (!SodaUtil.handleNetTile(key))
                {
                    layerElem.Tiles[key].m_bIsNeedRemove = true;
                }
            }
        }

        private static bool isPretzelKey(int nKey)
        {
            TileLayer layerElem = SodaUtil.getLayerByName("elem");
            Tile tile = layerElem.Tiles[nKey];
            return tile != null && tile.m_strTag == "pretzel";
        }
    }
}
