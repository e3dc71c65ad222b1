/*
 * Shows one vital stat of the local player as a VitalBar, with a localized prefix named after the
 * stat. OnInit checks class visibility, then subscribes to the stat's current and maximum value
 * events and draws the bar instantly, while later changes animate. Losing control zeroes the bar,
 * and the control-lost handler stays registered from OnInit until Unload.
 */
using System;

using UnityEngine;

public class UIConnectVitalBar : UIAutoFill {

    public EStatType VitalStat;
    private VitalBar m_vitalBar;

    public override void OnInit() {
        m_vitalBar = GetComponent<VitalBar>();

        m_vitalBar.Prefix = UIManager.GetLngInterface(VitalStat.ToString());

        // This is registered before the visibility check, so hidden bars also get zeroed; Unload
        // removes it.
        MultiplayerGameManager.OnControlLost += OnDestroyMe;

        gameObject.SetActive(isVisible());

        if (!isVisible()) {
            return;
        }

        VitalStat vs = myPlayer.getStat(VitalStat) as VitalStat;

        vs.OnCurrentValueChange += OnValueChanged;
        vs.OnValueChange += OnValueChanged;

        setValue(vs, true);
    }

    private void OnDestroyMe(object sender, EventArgs e) {
        if (m_vitalBar != null) {
            m_vitalBar.setValue(0, 0, true);
        }
    }

    public override void OnDeinit() {

        // Hidden bars returned from OnInit before subscribing to the stat.
        if (!gameObject.activeSelf) {
            return;
        }
        VitalStat vs = myPlayer.getStat(VitalStat) as VitalStat;

        vs.OnCurrentValueChange -= OnValueChanged;
        vs.OnValueChange -= OnValueChanged;

        m_vitalBar.setValue(0, 0, true);
    }


    protected override void Unload() {
        MultiplayerGameManager.OnControlLost -= OnDestroyMe;
    }

    public void OnValueChanged(object sender, EventArgs args) {
        VitalStat valueStat = sender as VitalStat;

        setValue(valueStat, false);
    }

    private void setValue(VitalStat vs, bool instant) {
        // The bar receives the current value and then the full value, for example 40 of 120.
        m_vitalBar.setValue(vs.CurrentValue, vs.Value, instant);
    }

    /// <summary>
    /// Mana shows only for Mage, Adrenaline only for Knight and Focus only for Archer; any other
    /// stat always shows.
    /// </summary>
    private bool isVisible() {
        if (VitalStat == EStatType.Mana) {
            if (myPlayer.PlayerClass != EPlayerClass.Mage) {
                return false;
            }
        }

        if (VitalStat == EStatType.Adrenaline) {
            if (myPlayer.PlayerClass != EPlayerClass.Knight)
                return false;
        }

        if (VitalStat == EStatType.Focus) {
            if (myPlayer.PlayerClass != EPlayerClass.Archer) {
                return false;
            }
        }

        return true;
    }

}
