using UnityEngine;
using System.Collections.Generic;

namespace SODA
{
    /// <summary>
    /// Conveyor belts: per map, the tiles of its "conveyor" layer in the order their cells are read.
    /// </summary>
    public class SodaConveyorUtil
    {
        public static Dictionary<TileMap, List<Tile>> m_mapConveyors = new Dictionary<TileMap, List<Tile>>();

        public static void initConveyors(TileMap tileMap)
        {
            List<Tile> conveyors = new List<Tile>();
            m_mapConveyors[tileMap] = conveyors;
            if (!tileMap.m_dictTileLayers.ContainsKey("conveyor"))
            {
                return;
            }
            TileLayer layerConveyor = tileMap.m_dictTileLayers["conveyor"];
            for (int i = 0; i < layerConveyor.Tiles.Length; i++)
            {
                if (layerConveyor.Tiles[i] != null)
                {
                    conveyors.Add(layerConveyor.Tiles[i]);
                }
            }
        }
    }
}
