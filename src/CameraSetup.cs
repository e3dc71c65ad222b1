/*
 * Holds the camera tuning. Per-layer cull distances are scaled from the far clip plane. Two shaft
 * effects are switched every five seconds by whether the player is indoors and by the biome's
 * night flag.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class CameraSetup : MonoBehaviour
{
	public static CameraSetup Instance;

	protected Camera myCamera;
	public SunShafts SunShafts;
	public SunShafts MoonShafts;

	private float m_waitTime;

	/// <summary>
	/// There is one factor per Unity layer, and each is multiplied by the far clip plane: 0.5 with
	/// a far plane of 1000 culls that layer at 500, and 0 leaves the layer at the far plane.
	/// </summary>
	public float[] CullDistanceFactor = new float[32];

	private void Awake() {
		Instance = this;
	}

	void Start() {
		myCamera = GetComponent<Camera>();
		myCamera.layerCullSpherical = true;
		updateCulling();
	}

	void Update() {
		m_waitTime -= BaseManager<SGTimeManager>.Instance.DeltaTime;
		if (m_waitTime < 0 && EntityManager.getCurrentPlayer() != null) {
			m_waitTime = 5;

			bool interior = EntityManager.getCurrentPlayer().IsInterior;
			WorldBiomeBase biome = TalDoriaWorldGen.getMainPlayerBiome();
			bool night = biome != null ? biome.isNight : false;
			SunShafts.enabled = !interior && !night;
			MoonShafts.enabled = !interior && night;
		}
	}

	public void setFarPlane(float far) {
		myCamera.farClipPlane = far;
		updateCulling();
	}

	public void setShaftObjects(Transform sunShaft, Transform moonShaft) {
		this.SunShafts.sunTransform =  sunShaft;
		this.MoonShafts.sunTransform =  moonShaft;
	}

	void updateCulling() {
		float[] distances = new float[32];

		for (int i = 0; i < CullDistanceFactor.Length && i < distances.Length; i++) {
			distances[i] = CullDistanceFactor[i] * myCamera.farClipPlane;
		}

		myCamera.layerCullDistances = distances;
	}
}
