/*
 * Shows a prompt while the local player can interact with a world drop or an object, and makes the
 * prompt text blink between two colors. OnInit subscribes to the player's interaction event and
 * calls the handler once, so the hint matches the current state right away. OnDeinit removes the
 * subscription.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;

public class InteractionHint : UIAutoFill
{
    public GameObject Container;

    public TextMeshProUGUI Text;

    public float BlinkSpeed = 1.0f;
    public Color BlinkFromColor;
    public Color BlinkToColor;

    private float m_colorLerp;
    private float m_change = 1.0f;

    public override void OnInit()
    {
        myPlayer.OnInteractionTargetChanged += OnInteractionTargetChanged;
        OnInteractionTargetChanged(myPlayer, null);
    }

    public override void OnDeinit()
    {
        myPlayer.OnInteractionTargetChanged -= OnInteractionTargetChanged;
    }

    private void OnInteractionTargetChanged(object sender, EventArgs e)
    {
        Player player = sender as Player;
        if (player == null) return;

        // Hiding the container also resets the blink phase, so the next showing starts from
        // BlinkFromColor.
        Container.SetActive(player.canInteractWithWorldDrop || player.canInteractWithObjects);
        if(!Container.activeSelf)
        {
            m_colorLerp = 0.0f;
        }

        // A world drop takes precedence over an object when both are possible.
        if (player.canInteractWithWorldDrop)
        {
            Text.text = CUtils.Format(UIManager.GetLngInterface("InteractHint.WorldDrop"), KeyCode.F.ToString());         
        }
        else if (player.canInteractWithObjects)
        {
            Text.text = CUtils.Format(UIManager.GetLngInterface("InteractHint.Object"), KeyCode.F.ToString());
        }
    }

    void Update()
    {
        if (!Container.activeSelf) return;

        // m_colorLerp moves back and forth between 0 and 1, and m_change flips its direction at
        // each end.
        m_colorLerp += BlinkSpeed * m_change * SGTimeManager.Instance.IngameDeltaTime;
        if (m_colorLerp > 1.0f)
        {
            m_colorLerp = Mathf.Sign(m_colorLerp);
            m_change = -1.0f;
        }
        else if (m_colorLerp < 0.0f)
        {
            m_colorLerp = 0.0f;
            m_change = 1.0f;
        }

        Text.color = Color.Lerp(BlinkFromColor, BlinkToColor, m_colorLerp);
    }
}
