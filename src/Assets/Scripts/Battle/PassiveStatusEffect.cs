/*
 * Describes a status-effect visual attached to a battle avatar and handles loading, placing and
 * removing it. Initialise runs as a coroutine: it takes the effect object from an asset bundle,
 * waiting for the download, or instantiates a Resources prefab, then calls Spawn to parent it to a
 * bind point on the avatar. FinishAndDestroy sets a flag that Spawn checks, so an effect ended
 * during the wait is not attached, and destroys any object already loaded. GetFallback builds
 * Resources-only descriptions for the known status types.
 */
using System;
using System.Collections;
using Bundles;
using UnityEngine;

/// <summary>
/// Serializable so lists of these can be edited in the inspector, as in PassiveStatusEffectMapper.
/// </summary>
[Serializable]
public class PassiveStatusEffect
{
    /// <summary>
    /// Status this description is for; each fallback sets it to the type it was built for.
    /// </summary>
    public Battle.StatusEffectType statusType;
    /// <summary>
    /// Avatar attachment point passed to GetBindPointTransform; BeneathSlot also exempts player
    /// effects from the tilt in Spawn.
    /// </summary>
    public Battle.AvatarBindPoint bindPoint;
    /// <summary>
    /// When non-null this wins over resourcesPath; every fallback leaves it null, so fallbacks load
    /// from Resources.
    /// </summary>
    public BundleKey bundleKey;
    /// <summary>
    /// Used only when bundleKey is null and this is non-empty.
    /// </summary>
    public string resourcesPath;

    /// <summary>
    /// Effect object set by Initialise, moved by Spawn and destroyed by FinishAndDestroy.
    /// </summary>
    GameObject particleGo;
    /// <summary>
    /// Set only by FinishAndDestroy and never cleared.
    /// </summary>
    bool isBeingDestroyed;

    /// <summary>
    /// Must be run as a coroutine to completion; the effect appears only at its end. The bundle
    /// download is high priority and kept after use, and the loop yields one frame at a time until
    /// the manager reports the asset downloaded. Spawn needs particleGo, so one of the two sources
    /// must be set.
    /// </summary>
    public IEnumerator Initialise(BattleAvatar avatar, bool isPlayer)
    {
        if (bundleKey != null)
        {
            BundleManager bm = BundleManager.Instance;
            bm.StartDownload(bundleKey, Requests.RequestType.BattleStatusEffectBundle, downloadHighPriority: true, clearAfterUse: false);

            while (!bm.IsAssetDownloaded(bundleKey))
            {
                yield return null;
            }

            particleGo = bm.GetSingleAsset<GameObject>(bundleKey);
        }
        else if (!string.IsNullOrEmpty(resourcesPath))
        {
            // Resources.Load returns an Object, so the new clone is cast to GameObject.
            particleGo = (GameObject)GameObject.Instantiate(Resources.Load(resourcesPath));
        }

        Spawn(avatar, isPlayer);
    }

    /// <summary>
    /// Hides the object while it is re-parented and placed, then shows it again at the bind point;
    /// returns without touching it if FinishAndDestroy already ran.
    /// </summary>
    void Spawn(BattleAvatar avatar, bool isPlayer)
    {
        if (isBeingDestroyed)
        {
            return;
        }

        particleGo.SetActive(false);
        particleGo.transform.parent = avatar.GetBindPointTransform(bindPoint);
        particleGo.transform.Reset();
        // Sets the world position from the new parent directly, putting the object exactly on the
        // bind point.
        particleGo.transform.position = particleGo.transform.parent.position;

        // Player-side effects get a fixed 90 degree X rotation relative to the bind point, except
        // those BeneathSlot, e.g. a Head effect on the player is tilted while a Wetness effect
        // keeps its rotation.
        if (isPlayer && bindPoint != Battle.AvatarBindPoint.BeneathSlot)
        {
            particleGo.transform.localEulerAngles = new Vector3(90, 0, 0);
        }

        particleGo.SetActive(true);
    }

    /// <summary>
    /// May run before Initialise has loaded anything: the flag makes a later Spawn return early,
    /// and with no object yet the destroy is skipped.
    /// </summary>
    public void FinishAndDestroy()
    {
        isBeingDestroyed = true;

        if (particleGo != null)
        {
            GameObject.Destroy(particleGo);
        }
    }

    /// <summary>
    /// Returns a new description each call, or null for a type without a case, so callers must
    /// check; roundsLeft is used only for Rage.
    /// </summary>
    public static PassiveStatusEffect GetFallback(Battle.StatusEffectType type, int roundsLeft)
    {
        switch (type)
        {
            case Battle.StatusEffectType.Burning:
                return BurningFallback();
            case Battle.StatusEffectType.Stunned:
                return StunnedFallback();
            case Battle.StatusEffectType.Leaking:
                return LeakingFallback();
            case Battle.StatusEffectType.Wetness:
                return WetnessFallback();
            case Battle.StatusEffectType.DefensiveBubble:
                return DefensiveBubbleFallback();
            case Battle.StatusEffectType.Dizzy:
                return DizzyFallback();
            case Battle.StatusEffectType.Oily:
                return OilyFallback();
            case Battle.StatusEffectType.Rage:
                return RageFallback(roundsLeft);
            case Battle.StatusEffectType.Confused:
                return ConfusedFallback();
            case Battle.StatusEffectType.Revenge:
                return RevengeFallback();
            case Battle.StatusEffectType.Unleash:
                return UnleashFallback();
            case Battle.StatusEffectType.Stabilised:
                return StabilisedFallback();
            case Battle.StatusEffectType.Rejuvenation:
                return RejuvenationFallback();
            case Battle.StatusEffectType.Cold:
                return ColdFallback();
            case Battle.StatusEffectType.Frozen:
                return FrozenFallback();
            case Battle.StatusEffectType.FogFire:
                return FogFireFallback();
            case Battle.StatusEffectType.FogFireShield:
                return FogFireShieldFallback();
            case Battle.StatusEffectType.Inferno:
                return InfernoFallback();
        }

        return null;
    }

    static PassiveStatusEffect BurningFallback()
    {
        return new PassiveStatusEffect
        {
            statusType = Battle.StatusEffectType.Burning,
            bindPoint = Battle.AvatarBindPoint.Centre,
            bundleKey = null,
            resourcesPath = "Battle/StatusEffectFallbacks/VFX_BurningV2"
        };
    }

    static PassiveStatusEffect DizzyFallback()
    {
        return new PassiveStatusEffect
        {
            statusType = Battle.StatusEffectType.Dizzy,
            bindPoint = Battle.AvatarBindPoint.Head,
            resourcesPath = "Battle/StatusEffectFallbacks/VFX_Dizzy"
        };
    }

    static PassiveStatusEffect DefensiveBubbleFallback()
    {
        return new PassiveStatusEffect
        {
            statusType = Battle.StatusEffectType.DefensiveBubble,
            bindPoint = Battle.AvatarBindPoint.Centre,
            resourcesPath = "Battle/StatusEffectFallbacks/VFX_DefensiveBubble"
        };
    }

    static PassiveStatusEffect LeakingFallback()
    {
        return new PassiveStatusEffect
        {
            statusType = Battle.StatusEffectType.Leaking,
            bindPoint = Battle.AvatarBindPoint.Centre,
            resourcesPath = "Battle/StatusEffectFallbacks/VFX_Leaking"
        };
    }

    /// <summary>
    /// BeneathSlot here, as with Oily, means player-side wetness keeps its rotation in Spawn.
    /// </summary>
    static PassiveStatusEffect WetnessFallback()
    {
        return new PassiveStatusEffect
        {
            statusType = Battle.StatusEffectType.Wetness,
            bindPoint = Battle.AvatarBindPoint.BeneathSlot,
            resourcesPath = "Battle/StatusEffectFallbacks/VFX_Wet"
        };
    }

    static PassiveStatusEffect OilyFallback()
    {
        return new PassiveStatusEffect
        {
            statusType = Battle.StatusEffectType.Oily,
            bindPoint = Battle.AvatarBindPoint.BeneathSlot,
            resourcesPath = "Battle/StatusEffectFallbacks/VFX_Oily"
        };
    }

    /// <summary>
    /// Picks the crown prefab by rounds left: 0 and 1 give level 1, 2 gives level 2, 3 gives level
    /// 3, and anything else, such as 7 or a negative number, gives level 4.
    /// </summary>
    static PassiveStatusEffect RageFallback(int roundsLeft)
    {
        PassiveStatusEffect effect = new PassiveStatusEffect();
        effect.statusType = Battle.StatusEffectType.Rage;
        effect.bindPoint = Battle.AvatarBindPoint.Head;

        switch (roundsLeft)
        {
            case 0:
            case 1:
                effect.resourcesPath = "Battle/StatusEffectFallbacks/RageFireCrown_LVL01_VFX";
                break;
            case 2:
                effect.resourcesPath = "Battle/StatusEffectFallbacks/RageFireCrown_LVL02_VFX";
                break;
            case 3:
                effect.resourcesPath = "Battle/StatusEffectFallbacks/RageFireCrown_LVL03_VFX";
                break;
            default:
                effect.resourcesPath = "Battle/StatusEffectFallbacks/RageFireCrown_LVL04_VFX";
                break;
        }

        return effect;
    }

    static PassiveStatusEffect RevengeFallback()
    {
        return new PassiveStatusEffect
        {
            statusType = Battle.StatusEffectType.Revenge,
            bindPoint = Battle.AvatarBindPoint.Centre,
            resourcesPath = "Battle/StatusEffectFallbacks/Revenge_VFX"
        };

    }

    static PassiveStatusEffect UnleashFallback()
    {
        return new PassiveStatusEffect
        {
            statusType = Battle.StatusEffectType.Unleash,
            bindPoint = Battle.AvatarBindPoint.Head,
            resourcesPath = "Battle/StatusEffectFallbacks/Unleash_VFX"
        };

    }

    static PassiveStatusEffect ColdFallback()
    {
        return new PassiveStatusEffect
        {
            statusType = Battle.StatusEffectType.Cold,
            bindPoint = Battle.AvatarBindPoint.Head,
            resourcesPath = "Battle/StatusEffectFallbacks/VFX_Cold"
        };
    }

    static PassiveStatusEffect FrozenFallback()
    {
        return new PassiveStatusEffect
        {
            statusType = Battle.StatusEffectType.Frozen,
            bindPoint = Battle.AvatarBindPoint.Head,
            resourcesPath = "Battle/StatusEffectFallbacks/VFX_Frozen"
        };

    }

    /// <summary>
    /// Points at a burning prefab on the Head, while BurningFallback uses a different V2 prefab on
    /// Centre.
    /// </summary>
    static PassiveStatusEffect InfernoFallback()
    {
        return new PassiveStatusEffect
        {
            statusType = Battle.StatusEffectType.Inferno,
            bindPoint = Battle.AvatarBindPoint.Head,
            resourcesPath = "Battle/StatusEffectFallbacks/VFX_Burning"
        };

    }

    static PassiveStatusEffect StunnedFallback()
    {
        return new PassiveStatusEffect
        {
            statusType = Battle.StatusEffectType.Stunned,
            bindPoint = Battle.AvatarBindPoint.Head,
            resourcesPath = "Battle/StatusEffectFallbacks/VFX_Stunned"
        };
    }

    /// <summary>
    /// Uses the same prefab path as StunnedFallback, so a confused avatar shows the stunned effect.
    /// </summary>
    static PassiveStatusEffect ConfusedFallback()
    {

        return new PassiveStatusEffect
        {
            statusType = Battle.StatusEffectType.Confused,
            bindPoint = Battle.AvatarBindPoint.Head,
            resourcesPath = "Battle/StatusEffectFallbacks/VFX_Stunned"
        };
    }

    static PassiveStatusEffect StabilisedFallback()
    {
        return new PassiveStatusEffect
        {
            statusType = Battle.StatusEffectType.Stabilised,
            bindPoint = Battle.AvatarBindPoint.Centre,
            bundleKey = null,
            resourcesPath = "Battle/StatusEffectFallbacks/StabilityVFX"
        };
    }

    static PassiveStatusEffect RejuvenationFallback()
    {
        return new PassiveStatusEffect
        {
            statusType = Battle.StatusEffectType.Rejuvenation,
            bindPoint = Battle.AvatarBindPoint.Head,
            bundleKey = null,
            resourcesPath = "Battle/StatusEffectFallbacks/RejuvenateVFX"
        };
    }

    static PassiveStatusEffect FogFireFallback()
    {
        return new PassiveStatusEffect
        {
            statusType = Battle.StatusEffectType.FogFire,
            bindPoint = Battle.AvatarBindPoint.Centre,
            bundleKey = null,
            resourcesPath = "Battle/StatusEffectFallbacks/VFX_FogFireStatus"
        };
    }

    static PassiveStatusEffect FogFireShieldFallback()
    {
        return new PassiveStatusEffect
        {
            statusType = Battle.StatusEffectType.FogFireShield,
            bindPoint = Battle.AvatarBindPoint.Centre,
            bundleKey = null,
            resourcesPath = "Battle/StatusEffectFallbacks/BigFootFogFire_VFX"
        };
    }
}
