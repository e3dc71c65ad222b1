/*
 * Sorts the level gap between two Livings into a band from -3 to 3 with getDiffModifier. Name
 * colors, XP and gold multipliers and drop eligibility are each looked up from that band. Bands
 * widen with the viewer's level through getDiffFactor, and for players they shift upward through
 * getMPDiffFactor, which reads the live player count. Name-color listeners share one static
 * delegate.
 */
using UnityEngine;
using System;

public static class LivingHelper {
	private static Action m_onRefreshColor;

	public static void AddNameColorRefreshListener(Action target) {
		LivingHelper.m_onRefreshColor += target;
	}

	public static void RemoveNameColorRefreshListener(Action target) {
		LivingHelper.m_onRefreshColor -= target;
	}

	public static void RefreshNameColor() {
		if(LivingHelper.m_onRefreshColor != null) {
			LivingHelper.m_onRefreshColor();
		}
	}

	/// <summary>
	/// Null input gives black and the same faction white. Another faction's Mob gets a level-band
	/// color and any other foe a fixed color; the player flag only shifts the bands when the viewer
	/// is a Player.
	/// </summary>
	public static Color getNameColor(Living from, Living to) {
		if(from == null || to == null) {
			return Color.black;
		}

		if(from.FactionID != to.FactionID) {
			if(to is Mob) {
				return LivingHelper.getLevelBasedNameColor(from.Level, to.Level, from is Player);
			} else {
				return CUtils.HexToColor("AA0000");
			}
		} else {
			return CUtils.HexToColor("FFFFFF");
		}
	}

    private static Color getLevelBasedNameColor(ushort fromLevel, ushort toLevel, bool fromIsPlayer) {
		int iDiff = LivingHelper.getDiffModifier(fromLevel, toLevel, fromIsPlayer);

		switch(iDiff) {
		case -3:
			return CUtils.HexToColor("808080");
		case -2:
			return CUtils.HexToColor("00FF00");
		case -1:
			return CUtils.HexToColor("0080FF");
		case 0:
			return CUtils.HexToColor("F0FF00");
		case 1:
			return CUtils.HexToColor("AA6700");
		case 2:
			return CUtils.HexToColor("FF0000");
		case 3:
			return CUtils.HexToColor("C800FF");
		default:
			return CUtils.HexToColor("FFFFFF");
		}
	}

	/// <summary>
	/// A missing side yields 1, while the same faction or a non-Player killer yields 0; band -3
	/// also maps to 0 below.
	/// </summary>
	public static float getXPModifier(Living from, Living to) {
		if(from == null || to == null) {
			return 1;
		}

		if(from.FactionID != to.FactionID && from is Player) {
			return LivingHelper.getXPModifierForPlayer(from.Level, to.Level);
		}  else {
			return 0;
		}
	}


	public static float getXPModifierForPlayer(ushort fromLevel, ushort toLevel) {
		switch(LivingHelper.getDiffModifier(fromLevel, toLevel, true)) {
		case -3:
			return 0;
		case -2:
			return 0.7f;
		case -1:
			return 0.9f;
		case 0:
			return 1;
		case 1:
			return 1.1f;
		case 2:
			return 1.25f;
		case 3:
			return 1.4f;
		default:
			return 0;
		}
	}

	public static float getGoldModifier(Living from, Living to) {
		if(from == null || to == null) {
			return 1;
		}

		if(from.FactionID != to.FactionID && from is Player) {
			return LivingHelper.getGoldModifierForPlayer(from.Level, to.Level);
		}  else {
			return 0;
		}
	}

	public static float getGoldModifierForPlayer(ushort fromLevel, ushort toLevel) {

		switch(LivingHelper.getDiffModifier(fromLevel, toLevel, true)) {
		case -3:
			return 0;
		case -2:
			return 0.6f;
		case -1:
			return 0.8f;
		case 0:
			return 1;
		case 1:
			return 1.2f;
		case 2:
			return 1.4f;
		case 3:
			return 1.6f;
		default:
			return 0;
		}
	}

	/// <summary>
	/// Drops are refused for band -3, for the same faction, or when either side is null.
	/// </summary>
	public static bool canGetDrops(Living from, Living to) {
		if(from == null || to == null) {
			return false;
		}

		if(from.FactionID != to.FactionID) {
			int iDiff = LivingHelper.getDiffModifier(from.Level, to.Level, from is Player);

			return iDiff > -3;
		}
		return false;
	}

    public static ushort getGreyMobLevel(Living living) {
        return LivingHelper.getGreyMobLevel(living.Level);
    }
    /// <summary>
    /// For a solo viewer at level 10, getLevelDiff gives (int)(-3 * 1.6) = -4, so the result is 6,
    /// which getDiffModifier also puts in band -3 while 7 is band -2; Max stops the sum going below
    /// 0.
    /// </summary>
    public static ushort getGreyMobLevel(ushort level) {
        return (ushort)Mathf.Max(0, level + getLevelDiff(level, -3));
    }

    public static ushort getVioletMobLevel(Living living) {
        return LivingHelper.getVioletMobLevel(living.Level);
    }
    /// <summary>
    /// For a solo viewer at level 10 this gives 10 + (int)(3 * 1.6) = 14, the first level that
    /// getDiffModifier puts in band 3.
    /// </summary>
    public static ushort getVioletMobLevel(ushort level) {
        return (ushort)(level + getLevelDiff(level, 3));
    }

    private static int getLevelDiff(ushort level, float factor) {
        float mpDiffFactor = getMPDiffFactor(level);
        float levelDiffFactor = getDiffFactor(level);

        return (int)(factor * levelDiffFactor + mpDiffFactor);
    }

    /// <summary>
    /// Each band edge is truncated toward zero by an int cast. Solo at level 10 the factor is 1.6,
    /// so the edges are 1, 3 and 4 upward and -1, -3 and -4 downward: targets 11 and 12 are band 1,
    /// 14 is band 3, 8 is -1 and 6 is -3.
    /// </summary>
    public static int getDiffModifier(ushort fromLevel, ushort toLevel, bool isPlayer) {
        float diff = (toLevel - fromLevel);

        float mpDiff = 0;

        float LdiffFactor = getDiffFactor(fromLevel);
        if (isPlayer) {
            mpDiff = getMPDiffFactor(fromLevel);
        }

        // With other players present, mpDiff moves every edge up, so an equal level can fall below
        // zero. At level 10 with one other player mpDiff is 1.2, and a diff of 0 lands in band -1.
        if ((diff - mpDiff) == 0)
            return +0;

        // +
        if (diff > 0) {
            if (diff < (int)(LdiffFactor + mpDiff)) {
                return 0;
            } else if (diff < (int)(2 * LdiffFactor + mpDiff)) {
                return 1;
            } else if (diff < (int)(3 * LdiffFactor + mpDiff)) {
                return 2;
            } else {
                return 3;
            }
        }
        // -
        else {
            if (diff > (int)(-LdiffFactor + mpDiff)) {
                return 0;
            } else if (diff > (int)(-2 * LdiffFactor + mpDiff)) {
                return -1;
            } else if (diff > (int)(-3 * LdiffFactor + mpDiff)) {
                return -2;
            } else {
                return -3;
            }
        }
    }

    private static float getMPDiffFactor(ushort level) {
        // CountPlayers minus the local player, capped at 3; with nobody else the shift is 0.
        int playerCount = Mathf.Min(3, BaseManager<EntityManager>.Instance.CountPlayers - 1);
        if (playerCount <= 0)
            return 0;

        float faktor = 0.5f + 3.5f * (level) / 50.0f;
        if (playerCount == 1) {
            return faktor;
        }else if (playerCount == 2) {
            return faktor * 1.5f;
        } else {
            return faktor * 2;
        }
    }

    private static float getDiffFactor(ushort level) {
        return 1 + 3f * (level) / 50.0f;
    }

    /// <summary>
    /// Zero below level 50, then 0.1 at levels 50 and 51 and 0.6 at 52, growing with the product of
    /// the two offsets.
    /// </summary>
    public static float getDifficultyRaiseByLevel(ushort level) {
        if (level < 50) {
            return 0;
        } else {
            return 0.1f + (level - 50) * (level - 51) * 0.25f;
        }
    }
}
