/*
 * Keeps one row per visible player skill, keyed by skill ID, and each row shows the name, the
 * level and a skill slot. Each skill list change reconciles the rows: visible skills get a row
 * created or refreshed, and rows for skills that are gone or now hidden are destroyed. The list
 * event is detached in Unload rather than OnDeinit, so rows keep updating after deinit.
 */
using System;
using System.Collections.Generic;

using TMPro;

using UnityEngine;

public class UIConnectSkillList : UIAutoFill {

    private Dictionary<string, UISkillRow> m_skillRows;

    public override void OnAwake() {
        m_skillRows = new Dictionary<string, UISkillRow>();
    }

    public override void OnInit() {
        myPlayer.OnSkillListChanged += OnSkillListChanged;

        OnSkillListChanged(myPlayer, null);

    }

    public override void OnDeinit() {

    }

    protected override void Unload() {
        if (myPlayer != null) {
            myPlayer.OnSkillListChanged -= OnSkillListChanged;
        }
    }

    private void OnSkillListChanged(object sender, EventArgs e) {
        Player p = sender as Player;

        if (p == null) {
            return;
        }

        // All known IDs start as deletion candidates, and each visible skill removes its own.
        List<string> toDelete = new List<string>();

        foreach (string id in m_skillRows.Keys) {
            toDelete.Add(id);
        }

        for (int i = 0; i < p.SkillCount; i++) {

            LivingSkill livingSkill = p.getSkill(i);

            if (livingSkill.Hidden) {
                continue;
            }

            toDelete.Remove(livingSkill.ID);

            UISkillRow row;

            // A row whose object was destroyed compares equal to null under Unity's rules, so it
            // is rebuilt under the same key.
            if (!m_skillRows.TryGetValue(livingSkill.ID, out row) || row == null || row.transform == null) {
                row = UISkillRow.create();
                m_skillRows[livingSkill.ID] = row;
            }

            row.Name.text = livingSkill.getName();
            livingSkill.OnLevelChanged += OnLevelChanged;
            // Fills the level text right away through the same handler that level changes use.
            OnLevelChanged(livingSkill, null);

            UISlotObject object2 = UISlotObject.createSlotObject();
            object2.setSkill(livingSkill);

            // A new slot object is built on each refresh and replaces the old one.
            row.SkillSlot.Unassign(true);
            row.SkillSlot.Assign(object2);
            row.transform.SetParent(transform);
            // Scale is reset after reparenting, because SetParent with one argument keeps the
            // world scale.
            row.transform.localScale = Vector3.one;
        }

        foreach (string toDestroy in toDelete) {
            GameObject.Destroy(m_skillRows[toDestroy].gameObject);
            m_skillRows.Remove(toDestroy);
        }

    }


    private void OnLevelChanged(object sender, EventArgs e) {
        LivingSkill l = sender as LivingSkill;
        if (l == null) {
            return;
        }

        // Only the row whose key equals the skill's ID gets the new level.
        foreach (string id in m_skillRows.Keys) {
            if (id == l.ID) {
                m_skillRows[id].Level.text = l.Level.ToString();
            }
        }
    }
}
