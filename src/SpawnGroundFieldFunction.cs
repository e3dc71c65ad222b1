/*
 * Spawns a networked ground effect field after the skill is applied, and only when not on a
 * client. The spawn point is the caster's position, or for ground-targeted skills a point just
 * short of the target. That point is snapped to the ground with downward raycasts and raised to at
 * least the biome entity height. The field is created through BoltNetwork and then set up with the
 * caster, the skill, this function, the effect name, calcValue, the tick time and the radius.
 * Subclasses can adjust the field through OnInit.
 */
using System.IO;
using BoltInternal;
using UnityEngine;

public class SpawnGroundFieldFunction : BaseNestedSkillFunction {
    private string m_fieldEffect;

    private float m_tickTime;

    private float m_radius;

    /// <summary>
    /// The duration is given to the base as its base value with a factor of 0.
    /// </summary>
    public SpawnGroundFieldFunction(TargetingHelper.ETarget target, string fieldeffect, float duration, float tickTime, float radius) : base(target, false, duration, 0f) {
        m_fieldEffect = fieldeffect;
        m_tickTime = tickTime;
        m_radius = radius;
    }

    public SpawnGroundFieldFunction(MemoryStream ms) : base(ms) {
        m_fieldEffect = ms.ReadFromStreamString();
        m_tickTime = ms.ReadFromStreamFloat();
        m_radius = ms.ReadFromStreamFloat();
    }

    protected override void OnPostApply() {
        if (GameVars.Session.IsClient) {
            return;
        }
        Vector3 vector = (myTargetType != TargetingHelper.ETarget.GroundTarget) ? mySkill.Caster.Position : mySkill.GroundTarget;
        if (myTargetType == TargetingHelper.ETarget.GroundTarget) {
            Vector3 vector2 = mySkill.GroundTarget - mySkill.Caster.Position;
            // Moves the point 0.1 units back toward the caster along the line to the target. For
            // example, a target 10 units away ends up 9.9 units away.
            vector = mySkill.Caster.Position + vector2 * (vector2.magnitude - 0.1f) / vector2.magnitude;
        }
        RaycastHit hitInfo;
        // The first cast starts 0.375 above the point and reaches 25 units down, hitting only
        // world colliders and ignoring triggers.
        if (!Physics.Raycast(vector + 0.375f * Vector3.up, Vector3.down, out hitInfo, 25f, LayerHelper.AllWorldColliders, QueryTriggerInteraction.Ignore)) {
            Debug.DrawRay(vector + 0.375f * Vector3.up, Vector3.down * 25f, Color.red, 10f);
            // As a fallback, a cast starts 0.75 above the point and reaches 1 unit down. If this
            // also misses, no field is spawned. The DrawRay calls only draw debug lines.
            if (!Physics.Raycast(vector + 0.75f * Vector3.up, Vector3.down, out hitInfo, 1f, LayerHelper.AllWorldColliders, QueryTriggerInteraction.Ignore)) {
                Debug.DrawRay(vector + 0.375f * Vector3.up, Vector3.down * 25f, Color.yellow, 15f);
                return;
            }
        }
        Debug.DrawRay(vector + 0.375f * Vector3.up, vector + 0.375f * Vector3.up - hitInfo.point, Color.green, 10f);
        vector = hitInfo.point;
        float biomeEntityHeight = TalDoriaWorldGen.getBiomeEntityHeight(new Vector2(vector.x, vector.z));
        // Keeps the field from spawning below the biome entity height at that x and z position.
        if (hitInfo.point.y < biomeEntityHeight) {
            hitInfo.point = new Vector3(hitInfo.point.x, biomeEntityHeight, hitInfo.point.z);
        }
        BoltEntity boltEntity = BoltNetwork.Instantiate(BoltPrefabs.GroundEffectField, hitInfo.point, Quaternion.identity);
        GameObject gameObject = boltEntity.gameObject;
        GroundEffectField component = gameObject.GetComponent<GroundEffectField>();
        // Sets the position and the caster's region and dungeon IDs before Init runs.
        component.setPosition(hitInfo.point, mySkill.Caster.RegionID, mySkill.Caster.DungeonID);
        component.Init(mySkill.Caster, mySkill, this, m_fieldEffect, calcValue(), m_tickTime, m_radius);
        OnInit(component);
    }

    /// <summary>
    /// Called after Init on the new field. It does nothing here, so subclasses can override it to
    /// configure the field further.
    /// </summary>
    protected virtual void OnInit(GroundEffectField bef) {
    }

    protected override string getMyTooltipLine() {
        return CUtils.Format(UIManager.GetLngSkills("SpawnGroundField.Desc"), calcValue(), m_tickTime, m_radius);
    }

    public override void Serialize(MemoryStream ms) {
        base.Serialize(ms);
        ms.WriteToStream(m_fieldEffect);
        ms.WriteToStream(m_tickTime);
        ms.WriteToStream(m_radius);
    }
}
