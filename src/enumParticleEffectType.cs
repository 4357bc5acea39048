/// <summary>
/// The board's effects. Each plays the prefab of its name without the prefix.
/// </summary>
public enum enumParticleEffectType
{
	/// <summary>
	/// No member is given a value, so this one is 0 and is also the enum's default; each later
	/// member is one more than the one above, so adding or moving a member renumbers every member
	/// below it.
	/// </summary>
	EnumPSEffectType_BOMBT1,
	EnumPSEffectType_BOMBT2,
	EnumPSEffectType_COOKIEBLAST,
	EnumPSEffectType_CreateProp,
	EnumPSEffectType_EFFECT4H,
	EnumPSEffectType_EFFECT4HV,
	EnumPSEffectType_EFFECT4HV_T,
	EnumPSEffectType_EFFECT4V,
	EnumPSEffectType_EFFECTSWAPTWO5,
	EnumPSEffectType_EFFECT_BOMB,
	EnumPSEffectType_EFFECT_SUPERBOMB,
	EnumPSEffectType_FISHFLY,
	EnumPSEffectType_FISHFLY_HV,
	EnumPSEffectType_FISHFLY_T,
	EnumPSEffectType_FISH_PRECRUSH,
	EnumPSEffectType_FLASHBG,
	EnumPSEffectType_FishSel,
	EnumPSEffectType_GROWBLACKCOC,
	/// <summary>
	/// These four members differ only in their last letter, so each one's prefab name differs in
	/// that letter too.
	/// </summary>
	EnumPSEffectType_GROWNETTERRAIN_B,
	EnumPSEffectType_GROWNETTERRAIN_L,
	EnumPSEffectType_GROWNETTERRAIN_R,
	EnumPSEffectType_GROWNETTERRAIN_T,
	EnumPSEffectType_GROWWHITECOC1,
	EnumPSEffectType_GROWWHITECOC2,
	EnumPSEffectType_MOVESTOPROP,
	EnumPSEffectType_PROP5_ENERGY,
}
