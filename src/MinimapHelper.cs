/*
 * Drives a minimap from a camera that stays disabled and is rendered by hand in LateUpdate when
 * the player moves or a timer runs out. Fog and shadows are off for just that render. Every
 * WaitBetweenMarkerUpdate, generateMarkers binds nearby entities to a pool of UI markers, reusing
 * free ones of the same type. Every frame, updateMarkers places the bound markers and hides the
 * free ones. The zoom step is kept in PlayerPrefs.
 */
using UnityEngine;
using System.Collections.Generic;

public class MinimapHelper : MonoBehaviour {

    public static MinimapHelper Instance;
    /// <summary>
    /// Orthographic sizes for the zoom steps, indexed by m_curDistance; index 0 is the closest
    /// view.
    /// </summary>
    public float[] Distances = new float[] { 20, 30, 40, 50 };

    public float MinDistanceToRender = 0.1f;
    public float WaitBetweenMarkerUpdate = 0.1f;
    public float WaitBetweenRenderUpdate = 0.5f;
    public float ForcedUpdateAfter = -0.5f;

    public float MapSize = 512;
    /// <summary>
    /// Height of the camera above the player; generateMarkers also uses it to bound the vertical
    /// search.
    /// </summary>
    public float HeightDiff;

    private List<MarkerDefinition> m_MarkerDefinitions;
    public Transform MarkerParent;

    private Camera m_camera;
    private Player m_myPlayer;
    private Transform m_transform;

    private Vector3 m_lastPosition;
    private int m_curDistance = 0;
    private float m_waitRenderTime = 0;
    private float m_waitMarkerTime = 0;

    private bool m_fogSettings;
    private ShadowQuality m_shadowQuality;

    /// <summary>
    /// A marker whose Entity is null is free: updateMarkers hides it and generateMarkers may rebind
    /// it to a new entity of the same MarkerType.
    /// </summary>
    private class MarkerDefinition {
        public WorldEntity Entity;
        public RectTransform MarkerTransform;
        public GameObject MarkerGO;
        public EMarkerType MarkerType;
        public RectTransform DirectionTransform;
    }

    private enum EMarkerType {
        _Unknown = 0, Player, Friend, NPC, Enemy, Dungeon, Teleporter, Passage, OreVein, Tree, Plant
    }

    private void Awake() {
        MinimapHelper.Instance = this;
        m_MarkerDefinitions = new List<MarkerDefinition>();
        m_camera = GetComponent<Camera>();
        m_camera.enabled = false;
        m_transform = transform;
        // Sentinel position: the first distance check forces a render unless the player stands
        // within MinDistanceToRender of it.
        m_lastPosition = new Vector3(0, 0, -100);
        m_waitMarkerTime = WaitBetweenMarkerUpdate;
        // updateDistance clamps a saved value that lies outside Distances and zeroes the marker
        // timer, so markers are built on the first frame with a positive delta.
        m_curDistance = PlayerPrefs.GetInt("MinimapZoom", 1);
        updateDistance();
    }

    private void LateUpdate() {
        if (m_myPlayer == null) {
            this.initPlayer();
        }

        if(m_myPlayer == null || m_myPlayer.IsLoading)
            return;

        // The render timer starts at 0, so the first positive in-game delta also forces a render.
        m_waitRenderTime -= BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
        if (Vector3.Distance(m_lastPosition, m_myPlayer.Position) > MinDistanceToRender || m_waitRenderTime < 0) {
            m_lastPosition = m_myPlayer.Position;
            m_transform.position = m_myPlayer.Position + new Vector3(0, HeightDiff, 0);

            m_camera.Render();
            m_waitRenderTime = WaitBetweenRenderUpdate;
        }

        m_waitMarkerTime -= BaseManager<SGTimeManager>.Instance.IngameDeltaTime;
        if (m_waitMarkerTime < 0) {
            m_waitMarkerTime = WaitBetweenMarkerUpdate;
            this.generateMarkers();
        }

        this.updateMarkers();
    }

    private void initPlayer() {
        m_myPlayer = EntityManager.getCurrentPlayer();
    }

    /// <summary>
    /// Fog and shadow settings are global, so they are saved before this camera culls and restored
    /// in OnPostRender for the other cameras.
    /// </summary>
    private void OnPreCull() {
        m_fogSettings = RenderSettings.fog;
        RenderSettings.fog = false;
        m_shadowQuality = QualitySettings.shadows;
        QualitySettings.shadows = ShadowQuality.Disable;
    }

    private void OnPostRender() {
        RenderSettings.fog = m_fogSettings;
        QualitySettings.shadows = m_shadowQuality;
    }

    private void generateMarkers() {
        // The box spans orthographicSize each way in X and Z. Since the camera sits HeightDiff
        // above the player, it runs vertically from HeightDiff below to HeightDiff above the
        // player.
        Vector3 extents = new Vector3(m_transform.position.x - m_camera.orthographicSize, m_transform.position.y - 2 * this.HeightDiff, m_transform.position.z - m_camera.orthographicSize);
        Vector3 extents2 = new Vector3(m_transform.position.x + m_camera.orthographicSize, m_transform.position.y + 0, m_transform.position.z + m_camera.orthographicSize);
        List<WorldEntity> allEntitiesInChunk = BaseManager<EntityManager>.Instance.getAllEntitiesInChunk(extents, extents2);
        for(int i = 0; i < allEntitiesInChunk.Count; i++) {
            WorldEntity we = allEntitiesInChunk[i];
            if(CUtils.calcXZDistanceSquared(m_transform.position, we.Position) > CGlobals.PLAYER_MINIMAP_MAX_DISTANCE_SQUARED) {
                // The i-- keeps the element that slides into slot i from being skipped.
                allEntitiesInChunk.RemoveAt(i--);
            }
        }

        // A marker whose entity is still in range keeps it, and that entity leaves the list so it
        // gets no second marker; every other marker is freed.
        foreach (MarkerDefinition m in m_MarkerDefinitions) {
            if(m.Entity == null)
                continue;

            bool contains = allEntitiesInChunk.Contains(m.Entity);
            if(contains) {
                allEntitiesInChunk.Remove(m.Entity);
            } else {
                m.Entity = null;
            }
        }

        foreach (WorldEntity we in allEntitiesInChunk) {
            EMarkerType markerType = this.getMarkerType(we);
            if(markerType == EMarkerType._Unknown)
                continue;

            MarkerDefinition md = null;
            for(int i = 0; i < m_MarkerDefinitions.Count; i++) {
                if(m_MarkerDefinitions[i].MarkerType == markerType && m_MarkerDefinitions[i].Entity == null) {
                    md = m_MarkerDefinitions[i];
                    md.MarkerGO.SetActive(true);
                    break;
                }
            }

            // With no free marker of this type, the prefab named Marker plus the type name, such
            // as MarkerEnemy, is instantiated; if it is missing, the entity gets no marker. Pool
            // entries are never destroyed.
            if(md == null) {
                md = new MarkerDefinition();

                GameObject marker = BaseManager<SGDataManager>.Instance.LoadPrefabUIMap("Marker" + markerType.ToString());
                if(marker == null) {
                    Debug.LogWarning("Tried to add map-marker '" + markerType + "'. Couldn't find prefab for it :(");
                    continue;
                }

                md.MarkerGO = GameObject.Instantiate(marker);
                md.MarkerTransform = md.MarkerGO.transform as RectTransform;
                md.MarkerTransform.SetParent(this.MarkerParent);
                md.MarkerTransform.localScale = Vector3.one;
                md.MarkerType = markerType;
                // Null when the prefab has no Cone child; updateMarkers then skips the rotation.
                md.DirectionTransform = md.MarkerTransform.Find("Cone") as RectTransform;

                m_MarkerDefinitions.Add(md);
            }

            md.Entity = we;
        }
        
    }

    /// <summary>
    /// The current player is tested before the Player check, so it alone gets the Player icon;
    /// entities matching no case get _Unknown and are skipped.
    /// </summary>
    private EMarkerType getMarkerType(WorldEntity we) {
        if(EntityManager.getCurrentPlayer() == we) {
            return EMarkerType.Player;
        } else if(we is Player) {
            return EMarkerType.Friend;
        } else if(we is Mob) {
            if(we is NPC) {
                return EMarkerType.NPC;
            } else {
                return EMarkerType.Enemy;
            }
        } else {
            //get minimap icon from all objects
            WorldObject worldObject = we as WorldObject;
            if(worldObject != null) {
                if (worldObject.MinimapIcon == EMinimapIcon.Dungeon) {
                    return EMarkerType.Dungeon;
                } else if (worldObject.MinimapIcon == EMinimapIcon.Passage) {
                    return EMarkerType.Passage;
                } else if (worldObject.MinimapIcon == EMinimapIcon.OreVein) {
                    return EMarkerType.OreVein;
                } else if (worldObject.MinimapIcon == EMinimapIcon.Tree) {
                    return EMarkerType.Tree;
                } else if (worldObject.MinimapIcon == EMinimapIcon.Plant) {
                    return EMarkerType.Plant;
                } else if (worldObject.MinimapIcon == EMinimapIcon.Teleporter) {
                    return EMarkerType.Teleporter;
                }
            }
        }
        return EMarkerType._Unknown;
    }

    private void updateMarkers() {
        foreach (MarkerDefinition m in m_MarkerDefinitions) {
            if(m.Entity == null) {
                if(m.MarkerGO.activeSelf) {
                    m.MarkerGO.SetActive(false);
                }
                continue;
            }

            Vector3 pos = m_camera.WorldToScreenPoint(m.Entity.Position);

            // Screen pixels are divided by the render size and scaled to MapSize. For example, x =
            // 128 on a 256-pixel-wide render lands at 256 on a 512 map.
            m.MarkerTransform.anchoredPosition = new Vector2(MapSize * pos.x / m_camera.pixelWidth, MapSize * pos.y / m_camera.pixelHeight);
            if(m.DirectionTransform != null) {
                if(m.MarkerType == EMarkerType.Player) {
                    // The local player's cone follows its camera angle; other entities use their
                    // own rotation.
                    m.DirectionTransform.rotation = Quaternion.Euler(0, 0, -((Player)m.Entity).CameraAngle);
                } else {
                    m.DirectionTransform.rotation = Quaternion.Euler(0, 0, -m.Entity.RotationValue);
                }
            }
        }
    }

    /// <summary>
    /// Moves to a smaller index, a smaller orthographic size and so a closer view, stopping at 0.
    /// </summary>
    public void DistancePlus() {
        if(m_curDistance <= 0)
            return;
        m_curDistance--;
        updateDistance();
    }

    /// <summary>
    /// Widens the view, up to the last Distances entry.
    /// </summary>
    public void DistanceMinus() {
        if(m_curDistance >= Distances.Length - 1)
            return;
        m_curDistance++;
        updateDistance();
    }

    private void updateDistance() {
        if(m_curDistance < 0)
            m_curDistance = 0;
        if(m_curDistance >= Distances.Length)
            m_curDistance = Distances.Length - 1;

        PlayerPrefs.SetInt("MinimapZoom", m_curDistance);
        
        m_camera.orthographicSize = Distances[m_curDistance];
        // Resetting the sentinel and the marker timer makes the next LateUpdate re-render and
        // rebuild the markers at the new size.
        m_lastPosition = new Vector3(0, 0, -100);
        m_waitMarkerTime = 0;
    }
}
