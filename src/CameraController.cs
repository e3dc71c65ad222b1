/*
 * Runs a third-person orbit camera around a Living and sets the player's aim point. While the
 * cursor is hidden, Update turns mouse movement into yaw and clamped pitch and scroll into
 * distance and height, and passes the yaw on to the living's movement rotation. FixedUpdate turns
 * those values into a damped camera pose, pulls the camera in front of obstacles with a sphere
 * cast, and then ray-casts along the view to pick AimPoint. The sensitivity, inversion and damping
 * settings are saved to PlayerPrefs by their property setters and read back in Awake. parentTo
 * must supply a Player, because FixedUpdate dereferences m_myPlayer.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class CameraController : MonoBehaviour {

    /// <summary>
    /// Set by Awake, so the most recently awoken camera is the one returned.
    /// </summary>
    public static CameraController Instance;
    /// <summary>
    /// CameraSize is the sphere-cast radius. CameraRayTestLength is how far past the center, away
    /// from the camera, the obstacle cast begins.
    /// </summary>
    public float CameraSize = 0.75f, MouseYFactor = 1, CameraRayTestLength = 2;

    public PostProcessProfile ProfileDefault, ProfileDead;
    public Living Living;
    private Player m_myPlayer;

    [Header("Position & Angles & Distance")]
    public float TargetHeightOffset;

    public float MinHeight;
    public float MaxHeight;

    public float DefaultAngle;

    public float StartDistance;
    public float MinDistance;
    public float MaxDistance;

    private float m_sensitivityX;
    private float m_sensitivityY;

    private bool m_invertX;
    private bool m_invertY;

    public float MinAngle, MaxAngle;

    private float m_dampingMultiplicator;
    public float DampingMovementFactor;
    public float DampingRotationFactor;

    public bool ShouldCollideAndMove;

    [Header("Aim Point")]
    public bool Debug_ShowAimRay;

    public float AimDistanceOffset;

    /// <summary>
    /// m_rotateX is the yaw in degrees. m_rotateY is a pitch offset that is added to DefaultAngle.
    /// </summary>
    private float m_rotateX, m_rotateY;
    private Transform m_myTransform;
    private PostProcessVolume m_ppvolume;
    private Vector3 m_myPosition, m_myDirection;
    private float m_curDistance, m_curHeight;
    private bool m_specialCam;
    private float m_addedX;

    /// <summary>
    /// Each of these settings setters writes through to PlayerPrefs at once, under the same keys
    /// that Awake reads.
    /// </summary>
    public float SensitivityX {
        get { return m_sensitivityX; }
        set {
            m_sensitivityX = value;
            PlayerPrefs.SetFloat("CameraSensitivityX", value);
        }
    }

    public float SensitivityY {
        get { return m_sensitivityY; }
        set {
            m_sensitivityY = value;
            PlayerPrefs.SetFloat("CameraSensitivityY", value);
        }
    }

    public bool InvertX {
        get { return m_invertX; }
        set {
            m_invertX = value;
            PlayerPrefs.SetInt("CameraInvertX", value ? 1 : 0);
        }
    }

    public bool InvertY {
        get { return m_invertY; }
        set {
            m_invertY = value;
            PlayerPrefs.SetInt("CameraInvertY", value ? 1 : 0);
        }
    }

    public float DampingMultiplicator {
        get { return m_dampingMultiplicator; }
        set {
            m_dampingMultiplicator = value;
            PlayerPrefs.SetFloat("CameraDamping", value);
        }
    }

    public Vector3 Position {
        get { return this.m_myTransform.position; }
    }

    private void Awake() {
        Instance = this;
        this.m_myTransform = base.transform;
        m_ppvolume = GetComponent<PostProcessVolume>();

        // Defaults apply when no key is saved: sensitivity 1.5 and 1, no inversion, damping 1.
        m_sensitivityX = PlayerPrefs.GetFloat("CameraSensitivityX", 1.5f);
        m_sensitivityY = PlayerPrefs.GetFloat("CameraSensitivityY", 1f);
        m_invertX = (PlayerPrefs.GetInt("CameraInvertX", 0) == 0 ? false : true);
        m_invertY = (PlayerPrefs.GetInt("CameraInvertY", 0) == 0 ? false : true);
        m_dampingMultiplicator = PlayerPrefs.GetFloat("CameraDamping", 1f);

        m_curDistance = StartDistance;
        // Height starts at MinHeight whatever StartDistance is, until the first scroll recomputes
        // it.
        m_curHeight = MinHeight;
    }

    private void Update() {
        if (Living == null) return;

        // Calc x/y rot
        if (!BaseManager<UIManager>.Instance.isCursorEnabled()) {
            // The remainder keeps yaw between -360 and 360, so 350 plus 20 wraps to 10.
            m_rotateX = (m_rotateX + Input.GetAxis("Mouse X") * (InvertX ? -1 : 1) * SensitivityX) % 360f;
            m_rotateY = Mathf.Clamp(m_rotateY + Input.GetAxis("Mouse Y") * (InvertY ? -1 : 1) * SensitivityY, MinAngle, MaxAngle);

            Living.SetMoveTransformRotation(m_rotateX);

            // Calc distance + height
            if (Input.mouseScrollDelta.y != 0) {
                // A positive scroll (wheel up) moves the camera closer; the result is then clamped
                // to the allowed range.
                m_curDistance += -Input.mouseScrollDelta.y;
                if (m_curDistance < MinDistance)
                    m_curDistance = MinDistance;
                if (m_curDistance > MaxDistance)
                    m_curDistance = MaxDistance;

                // Height follows distance linearly. With distances 2 to 10 and heights 1 to 3, a
                // distance of 6 gives fraction 0.5 and height 2.
                float fraction = (m_curDistance - MinDistance) / (MaxDistance - MinDistance);
                m_curHeight = MinHeight + fraction * (MaxHeight - MinHeight);
            }
        }
    }

    public void setCameraProfileToDead(bool b) {
        m_ppvolume.profile = b ? ProfileDead : ProfileDefault;
    }

    private void FixedUpdate() {
        // Holding F1 freezes the camera, and the aim point stops updating as well.
        if (Living == null || Input.GetKey(KeyCode.F1)) return;

        float distance = m_curDistance;
        float height = m_curHeight;

        Vector3 center = Living.Position + new Vector3(0, this.TargetHeightOffset, 0);

        Vector3 horDir = Quaternion.AngleAxis(m_rotateX, Vector3.up) * Vector3.forward;
        // Unpitched target: behind the center along the yaw direction, raised by the current
        // height.
        Vector3 defaultCameraTarget =
            center
            - distance * horDir
            + new Vector3(0, height, 0);

        Vector3 dirLivingToCam = center - defaultCameraTarget;
        // Rotating the living-to-camera vector about its horizontal perpendicular by DefaultAngle
        // plus pitch puts the camera on the orbit.
        Vector3 verDir = Quaternion.AngleAxis(DefaultAngle + m_rotateY, Vector3.Cross(dirLivingToCam, Vector3.up)) * dirLivingToCam;
        Vector3 cameraTarget = center - verDir;

        // Direction uses DampingMovementFactor and position uses DampingRotationFactor.
        // Vector3.Slerp clamps t, so a large factor snaps straight to the target.
        m_myDirection = Vector3.Slerp(m_myDirection, verDir.normalized, DampingMovementFactor * DampingMultiplicator * Time.deltaTime);
        Vector3 myPos = Vector3.Slerp(m_myPosition, cameraTarget, DampingRotationFactor * DampingMultiplicator * Time.deltaTime);

        Vector3 newCameraPositionTemp = myPos;
        // Damping continues from this unobstructed position, so the obstacle pull-in below never
        // feeds back into the next step.
        m_myPosition = myPos;

        m_myTransform.rotation = Quaternion.LookRotation(m_myDirection);

        // Camera transform & look dir done -> recalc distance
        // Raycast & spherecast
        Vector3 dirCamLivingNormalized = myPos - center;

        // The cast starts on the far side of the center and sweeps past it out to the camera. It
        // only tests the CameraCollision layers and ignores triggers.
        RaycastHit[] hits = Physics.SphereCastAll(center - CameraRayTestLength * dirCamLivingNormalized.normalized, CameraSize, dirCamLivingNormalized, dirCamLivingNormalized.magnitude + CameraRayTestLength, (int)LayerHelper.CameraCollision, QueryTriggerInteraction.Ignore);
        if(hits.Length > 0) {
            int closest = -1;
            float closestDistance = 0f;
            for (int i=0; i<hits.Length; i++) {
                // Unity reports colliders that already overlap the start of a cast with a zero
                // point and zero distance, so these hits are skipped.
                if (hits[i].point == Vector3.zero && hits[i].distance == 0) continue;

                Vector3 hitVector = new Vector3(hits[i].point.x - center.x, 0, hits[i].point.z - center.z);
                float angle = Vector3.Angle(Quaternion.AngleAxis(m_myTransform.rotation.eulerAngles.y, Vector3.up) * Vector3.forward, hitVector);
                // Hits whose horizontal direction is within 90 degrees of the camera's facing lie
                // beyond the living, not between the living and the camera.
                if (angle < 90) continue;

                float hitDistance = Vector3.Distance(center, hits[i].point);
                // The hit nearest the center wins.
                if (closest < 0 || hitDistance < closestDistance) {
                    closest = i;
                    closestDistance = hitDistance;
                }
            }

            if (closest >= 0) {
                // The camera moves to the hit point's projection onto the center-to-camera line.
                // The aim math then uses the shortened distance.
                newCameraPositionTemp = CUtils.GetClosestPointOnLine(hits[closest].point, center, center + dirCamLivingNormalized);
                distance = closestDistance;
            }
        }
        
        m_myTransform.position = newCameraPositionTemp;

        // Calc aim point
        Vector3 newAimPoint = newCameraPositionTemp + ((distance + CGlobals.PLAYER_AIM_DISTANCE) - AimDistanceOffset) * m_myDirection;
        // The ray starts distance plus AimDistanceOffset ahead of the camera, roughly at the
        // living. This keeps anything between the camera and the living from being aimed at.
        hits = Physics.RaycastAll(newCameraPositionTemp + (m_myDirection * (distance + AimDistanceOffset)), m_myDirection, CGlobals.PLAYER_AIM_DISTANCE, LayerHelper.CameraTarget, QueryTriggerInteraction.Ignore);

        float minDistance = CGlobals.PLAYER_AIM_DISTANCE;
        foreach (RaycastHit hit in hits) {
            Living aimTarget = hit.collider.GetComponent<Living>();
            if(aimTarget != null) {
                // Living allies that are alive are skipped. Enemies, dead allies and colliders
                // without a Living can all become the aim target.
                if (!aimTarget.IsDead && aimTarget.FactionID == m_myPlayer.FactionID) continue;
            }

            float curDistance = Vector3.Distance(hit.point, newCameraPositionTemp);
            // The hit closest to the camera wins; because of <=, a tie goes to the later hit.
            if(curDistance <= minDistance) {
                minDistance = curDistance;
                newAimPoint = hit.point;
            }
        }
        
        m_myPlayer.AimPoint = newAimPoint;

        // The extra orbit is applied after the aim point is chosen, so AimPoint ignores it.
        if(m_specialCam) {
            Vector3 dir = newCameraPositionTemp - center;
            Vector3 dirAdded = Quaternion.AngleAxis(m_addedX, Vector3.up) * dir;

            m_myTransform.position = center + dirAdded;
            m_myTransform.rotation = Quaternion.LookRotation(Quaternion.AngleAxis(m_addedX, Vector3.up) * m_myTransform.forward);
        }
    }

    public void parentTo(Living target) {
        Living = target;
        m_myPlayer = Living as Player;
    }

    public void setSpecialRotation(float x) {
        // Zero turns the extra orbit off; other values wrap modulo 360.
        m_specialCam = x != 0;
        m_addedX = x % 360;
    }

    public void setRotationX(float x) {
        m_rotateX = x;
        // Living must already be set by parentTo.
        Living.SetMoveTransformRotation(m_rotateX);
    }

    public void OnDrawGizmos() {
        if (Living == null) return;

        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(Living.Position + new Vector3(0f, this.TargetHeightOffset, 0), 0.1f);
    }
}
