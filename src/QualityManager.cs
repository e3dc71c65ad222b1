/*
 * Maps Unity's quality level to view distance and chunk spawn distance, and keeps the vSync choice
 * persisted in PlayerPrefs. Both tables have six entries, one for each level from 0 to 5, and
 * setQualitySettings enforces that range before applying a level and refreshing the camera.
 */
using UnityEngine;

[Manager("Quality Manager")]
public class QualityManager : BaseManager<QualityManager>
{
    public const float FOG_DISTANCE = 80.0f;

    /// <summary>
    /// Example: level 2 gives 0.8, so the far plane becomes 80 × 0.8 = 64.
    /// </summary>
    private float[] VISIBLE_DISTANCES_FACTOR = new float[] { 0.4f, 0.6f, 0.8f, 0.9f, 1.0f, 1.2f };
    /// <summary>
    /// Added to the base chunk spawn distance: level 0 uses one chunk fewer and level 5 uses two
    /// more.
    /// </summary>
    private int[] CHUNK_DISTANCES_FACTOR = new int[] { -1, 0, 0, 1, 1, 2 };

    public bool isVSync { get { return QualitySettings.vSyncCount == 1; } }

	public override void OnAwake()
	{
        updateVSync();
    }

    public float getDistanceFactor(float val)
    {
        return val * VISIBLE_DISTANCES_FACTOR[QualitySettings.GetQualityLevel()];
    }

    public int getChunkSpawnDistance()
    {
        return CGlobals.VOXELENGINE_CHUNK_SPAWN_DISTANCE + CHUNK_DISTANCES_FACTOR[QualitySettings.GetQualityLevel()];
    }

    public float getBiomeUnloadDistance(bool sqr)
    {
        // 2.25 is 1.5 squared, for comparing against squared distances.
        return sqr ? 2.25f : 1.5f;
    }

    public void setQualitySettings(int id)
    {
        if (id < 0 || id > 5)
            return;
        QualitySettings.SetQualityLevel(id, true);
        if(CameraSetup.Instance != null)
        {
            CameraSetup.Instance.setFarPlane(QualityManager.Instance.getDistanceFactor(FOG_DISTANCE));
            CameraSetup.Instance.setShaftObjects(DayNightCycle.Instance.GetSunshaftGO(), DayNightCycle.Instance.GetMoonshaftGO());
        }
        
        updateVSync();
    }

    public void setVSync(bool b)
    {
        QualitySettings.vSyncCount = b ? 1 : 0;
        PlayerPrefs.SetInt("VSync", QualitySettings.vSyncCount);
        updateVSync();
    }

    private void updateVSync()
    {
        // Reapplied after each quality change, because a Unity quality level carries its own vSync
        // count; the stored preference defaults to 0, which means off.
        QualitySettings.vSyncCount = PlayerPrefs.GetInt("VSync",0);
    }
}
