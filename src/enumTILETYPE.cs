/// <summary>
/// The layer a fish target was picked from.
/// </summary>
public enum enumTILETYPE
{
	TileType_NULL = 0,
	TILE_NULL = TileType_NULL,
	TileType_ELEM,
	TileType_NET,
	TileType_NETTERRAIN,
	TileType_COC,
	TileType_COOKIE,
	TileType_ICE,
	TileType_TRANCE,
	TileType_BUBBLE,
}
