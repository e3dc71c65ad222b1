/*
 * Skill function that creates a named visual effect when it is applied to an entity, and only when
 * not running as a client. A height setting chooses between the entity's bottom, center or top
 * position. When attachToLiving is set, the effect is created on a Living through CreateEffectOnMe
 * and given the height setting, and any other entity is skipped. Otherwise the effect is sent to
 * all through SGEffectManager at the computed position. The stream constructor reads fields in the
 * same order that Serialize writes them, after the base data.
 */
using System.IO;
using UnityEngine;

public class EffectFunction : BaseSkillFunction {
    private EHeightPlace m_myTarget;
    private string m_effect;
    private bool m_attachToLiving;

    /// <summary>
    /// Each shorter constructor chains to the seven-argument one. Missing arguments default to no
    /// attaching, a duration and factor of 0, and the Bottom position.
    /// </summary>
    public EffectFunction(TargetingHelper.ETarget targets, bool targetIsEnemy, string effect) : this(targets, targetIsEnemy, effect, false, 0f, 0f, EHeightPlace.Bottom) {
    }

    public EffectFunction(TargetingHelper.ETarget targets, bool targetIsEnemy, string effect, EHeightPlace position) : this(targets, targetIsEnemy, effect, false, 0f, 0f, position) {
    }

    public EffectFunction(TargetingHelper.ETarget targets, bool targetIsEnemy, string effect, float duration, float durationFactor, EHeightPlace position) : this(targets, targetIsEnemy, effect, false, duration, durationFactor, position) {
    }

    public EffectFunction(TargetingHelper.ETarget targets, bool targetIsEnemy, string effect, bool attachToLiving) : this(targets, targetIsEnemy, effect, attachToLiving, 0f, 0f, EHeightPlace.Bottom) {
    }

    public EffectFunction(TargetingHelper.ETarget targets, bool targetIsEnemy, string effect, bool attachToLiving, EHeightPlace position) : this(targets, targetIsEnemy, effect, attachToLiving, 0f, 0f, position) {
    }

    public EffectFunction(TargetingHelper.ETarget targets, bool targetIsEnemy, string effect, bool attachToLiving, float duration, float durationFactor, EHeightPlace position) : base(targets, targetIsEnemy, duration, durationFactor) {
        m_effect = effect;
        m_myTarget = position;
        m_attachToLiving = attachToLiving;
    }

    public EffectFunction(MemoryStream ms) : base(ms) {
        m_effect = ms.ReadFromStreamString();
        m_myTarget = (EHeightPlace)ms.ReadFromStreamInt();
        m_attachToLiving = ms.ReadFromStreamBool();
    }

    protected override void OnApplyTo(WorldEntity entity) {
        if (GameVars.Session.IsClient) {
            return;
        }
        // Bottom, and any value other than Top or Center, uses entity.Position.
        Vector3 position = entity.Position;
        if (m_myTarget == EHeightPlace.Top) {
            position = entity.TopPosition;
        }
        if (m_myTarget == EHeightPlace.Center) {
            position = entity.CenterPosition;
        }
        // When attaching is requested, a target that is not a Living gets no effect at all.
        Living living = entity as Living;
        if (living == null && m_attachToLiving) {
            return;
        }
        if (m_attachToLiving) {
            living.CreateEffectOnMe(m_effect, calcValue(), (!(living != null)) ? Vector3.forward : living.DirectionForward, m_myTarget, true);
        } else {
            // A non-Living target has no facing, so Vector3.forward is sent as the direction.
            BaseManager<SGEffectManager>.Instance.SendEffectCreationToAll(m_effect, calcValue(), position, (!(living != null)) ? Vector3.forward : living.DirectionForward);
        }
    }

    public override void Serialize(MemoryStream ms) {
        base.Serialize(ms);
        ms.WriteToStream(m_effect);
        ms.WriteToStream((int)m_myTarget);
        ms.WriteToStream(m_attachToLiving);
    }
}
