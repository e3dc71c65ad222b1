/*
 * Collects the entities a skill affects for one cast, by shape and by whether enemies or allies
 * are wanted. The shape is the caster, an area around the caster, an area around a ground point, a
 * line or a cone. Each candidate other than self must have no attack collider between it and a
 * point half a unit above the cast or ground position. Living candidates are then kept or dropped
 * by faction. Results are ordered by distance from the caster.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class TargetingHelper {
    public enum ETarget {
        Self,
        Selfbased,
        GroundTarget,
        Line,
        Cone
    }

    private Living m_caster;
    private Vector3 m_castPosition;
    private Vector3 m_direction;
    private Vector3 m_GTPosition;
    private float m_range;
    private float m_radius;
    private float m_width;
    private float m_angle;
    private List<WorldEntity>[] cacheEntities;
    private int m_add;

    public TargetingHelper(Living caster, Vector3 casterPosition, Vector3 direction, Vector3 target, float range, float radius, float width, float angle) {
        m_caster = caster;
        m_castPosition = casterPosition;
        m_direction = direction.normalized;
        m_GTPosition = target;
        m_range = range;
        m_radius = radius;
        m_width = width;
        m_angle = angle;
        m_add = Enum.GetNames(typeof(ETarget)).Length;
        // One slot per target type for enemies, then a second block for allies; with five types,
        // Cone for allies is index 4 + 5 = 9.
        cacheEntities = new List<WorldEntity>[m_add + m_add];
    }

    public IEnumerable<WorldEntity> getTargets(bool enemyOfCaster, ETarget type) {
        int i = (int)type + (enemyOfCaster ? 0 : m_add);
        if(cacheEntities[i] != null) { return cacheEntities[i]; }

        Vector3 realcaster = m_castPosition + 0.5f * Vector3.up;
        List<WorldEntity> l = new List<WorldEntity>();
        switch(type) {
            case ETarget.Self:
                // Self has no enemy form, so asking for enemies yields an empty list.
                if(!enemyOfCaster) { l.Add(m_caster); }
                break;
            case ETarget.Selfbased:
                l = EntityManager.Instance.getAllEntitiesInArea(m_castPosition, m_radius);
                break;
            case ETarget.GroundTarget:
                l = EntityManager.Instance.getAllEntitiesInArea(m_GTPosition, m_radius);
                realcaster = m_GTPosition + 0.5f * Vector3.up;
                break;
            case ETarget.Line:
                l = EntityManager.Instance.getAllEntitiesInLine(m_castPosition, m_direction, m_range, m_width);
                break;
            case ETarget.Cone:
                l = EntityManager.Instance.getAllEntitiesInCone(m_castPosition, m_direction, m_range, m_angle);
                break;
        }

        for(int j = 0; j < l.Count; j++) {
            // if not self skill -> check if something is blocking the effect
            if(type != ETarget.Self) {
                Vector3 pos = l[j].CenterPosition;
                Vector3 dir = pos - realcaster;
                if(Physics.Raycast(realcaster, dir.normalized, dir.magnitude, (int)LayerHelper.AttackColliders, QueryTriggerInteraction.Ignore)) {
                    Debug.DrawRay(realcaster, dir, Color.red, 10f);
                    // Stepping j back keeps the entity that shifts into this index from being
                    // skipped.
                    l.RemoveAt(j--);
                    continue;
                }
            }

            // check friendly status
            Living liv = l[j] as Living;
            if(liv == null) { continue; }
            // XOR keeps an entity when "different faction" equals enemyOfCaster: a request for
            // enemies drops same-faction livings, and a request for allies drops other-faction
            // ones; non-living entities skip this check and are kept.
            if((liv.FactionID != m_caster.FactionID) ^ enemyOfCaster) {
                l.RemoveAt(j--);
            }
        }

        // OrderBy is deferred, so the sort runs again each time the result is enumerated.
        return l.OrderBy(e => Vector3.Distance(e.Position, m_caster.Position));
    }
}
