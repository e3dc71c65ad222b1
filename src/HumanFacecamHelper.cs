/*
 * Renders the current player's look through a camera that stays disabled and draws only when
 * RenderImage is called. The player's customization and equipment visuals are first copied onto a
 * local model. ActivateWhileRendering is switched on just for that render.
 */
using UnityEngine;

public class HumanFacecamHelper : MonoBehaviour {
    public static HumanFacecamHelper Instance;
    public PlayerCustomization Customization;

    public GameObject ActivateWhileRendering;

    private Camera m_camera;

    private void Awake() {
        Instance = this;
        this.Customization.Init();
        this.m_camera = GetComponent<Camera>();
        this.m_camera.enabled = false;
    }

    public void RenderImage() {
        EntityManager.getCurrentPlayer().PlayerCustomization.TransferTo(this.Customization);
        this.Customization.UpdateVisualSlots(EntityManager.getCurrentPlayer().Equipment.getVisualGroup());
        this.m_camera.Render();
    }

    private void OnPreCull() {
        if(this.ActivateWhileRendering != null) {
            this.ActivateWhileRendering.SetActive(true);
        }
    }

    private void OnPostRender() {
        if(this.ActivateWhileRendering != null) {
            this.ActivateWhileRendering.SetActive(false);
        }
    }
}
