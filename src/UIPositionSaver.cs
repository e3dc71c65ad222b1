/*
 * Lets a draggable UI window remember its position between sessions through PlayerPrefs. Awake
 * connects a child UIDragObject to this RectTransform, records the starting anchored position and
 * restores any saved position. Each time a drag ends, the window is pushed back onto the screen
 * and its position is saved. Static lists track all savers, so ResetAllUIs can delete every saved
 * key and move live windows back to their start positions. They also collect marker objects that
 * ShowAllMarkers shows or hides together.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIPositionSaver : MonoBehaviour
{
    public enum EUISaveKey
    {
        /// <summary>
        /// The default value means the component is not configured, and Awake destroys the
        /// component in that case.
        /// </summary>
        _Unknown,

        PlayerView,
        Minimap,
        BuffView,

        /// <summary>
        /// Window keys have explicit values starting at 11; saved keys are built from the names,
        /// not the numbers.
        /// </summary>
        WindowCharacter = 11,
        WindowBackpack = 12,
        WindowSkillbook = 13,
        WindowShop = 14,
        WindowExplorersBook = 15,
        WindowUpgrade = 16,
        WindowVault = 17,
        WindowCrafting = 18,
        WindowTeleporterStones = 19,
    }

    public bool HideableMarker;
    public EUISaveKey UISaveKey;

    private UIDragObject m_dragObject;
    protected RectTransform myTarget;

    /// <summary>
    /// The anchored position from Awake, taken before any saved position is applied; resetPosition
    /// returns the window to it.
    /// </summary>
    private Vector2 m_basePosition;

    /// <summary>
    /// Shared by all instances; each instance adds itself in Start and removes itself in OnDestroy.
    /// </summary>
    private static List<UIPositionSaver> m_allPositionSaver;

    private static List<GameObject> m_marker;

    void Awake()
    {
        if(UISaveKey == EUISaveKey._Unknown)
        {
            Debug.LogWarning("UIPositionSaver added to '" + gameObject.name + "', but not configured yet!", gameObject);
            Destroy(this);
            return;
        }

        m_dragObject = GetComponentInChildren<UIDragObject>();
        if (m_dragObject == null)
        {
            Debug.LogWarning("UIPositionSaver drag object could not be found!", gameObject);
            // When a lookup fails, Awake stops early and no saved position is loaded.
            return;
        }

        myTarget = GetComponent<RectTransform>();
        if (myTarget == null)
        {
            Debug.LogWarning("UIPositionSaver has no target.", gameObject);
            return;
        }
        m_dragObject.target = myTarget;

        m_basePosition = myTarget.anchoredPosition;

        if (HideableMarker)
        {
            // The drag object's parent is registered as a marker and hidden at once, until
            // ShowAllMarkers shows it.
            addMarker(m_dragObject.transform.parent.gameObject);
        }

        loadPosition();
    }

    void Start()
    {
        addPositionSaver(this);
        m_dragObject.onEndDrag.AddListener(dragEnd);
    }

    void OnDestroy()
    {
        remPositionSaver(this);
    }

    private void dragEnd(BaseEventData data)
    {
        checkPosition();
        savePosition();
    }

    private void savePosition()
    {
        // Keys are "UIPos" followed by the enum name and then x or y, for example UIPosMinimapx.
        PlayerPrefs.SetFloat(this.getKey() + "x", myTarget.anchoredPosition.x);
        PlayerPrefs.SetFloat(this.getKey() + "y", myTarget.anchoredPosition.y);
    }

    private void loadPosition()
    {
        // Both coordinates must be stored; otherwise the current position stays.
        if (!PlayerPrefs.HasKey(this.getKey() + "x") || !PlayerPrefs.HasKey(this.getKey() + "y")) return;

        float x = PlayerPrefs.GetFloat(this.getKey() + "x", 0.0f);
        float y = PlayerPrefs.GetFloat(this.getKey() + "y", 0.0f);
        myTarget.anchoredPosition = new Vector2(x, y);

        // Checking after loading keeps the window visible if it was saved at a position outside
        // the current screen.
        checkPosition();
    }

    private void resetPosition()
    {
        myTarget.anchoredPosition = m_basePosition;
    }

    private void checkPosition()
    {
        // Builds the window's on-screen rectangle with the origin at the top left by flipping y
        // against Screen.height, then shifts it by the pivot.
        Vector2 size = Vector2.Scale((myTarget).rect.size, myTarget.lossyScale);
        Rect position = new Rect(myTarget.position.x, Screen.height - myTarget.position.y, size.x, size.y);

        position.x -= myTarget.pivot.x * size.x;
        position.y -= (1.0f - myTarget.pivot.y) * size.y;
        float newX = 0.0f;
        float newY = 0.0f;

        if (position.xMin < 0.0f)
        {
            newX = -position.xMin;
        }
        if (position.yMin < 0.0f)
        {
            newY = -position.yMin;
        }
        // If an edge is off screen, the rectangle is shifted back onto it. For a window wider than
        // the screen, the right-edge check overrides the left-edge one.
        if (position.xMax > Screen.width)
        {
            newX = Screen.width - position.xMax;
        }
        if (position.yMax > Screen.height)
        {
            newY = Screen.height - position.yMax;
        }

        if (newX != 0.0f || newY != 0.0f)
        {
            // newY is measured downward, so it is subtracted from the anchored y.
            myTarget.anchoredPosition = new Vector2(myTarget.anchoredPosition.x + newX, myTarget.anchoredPosition.y - newY);
        }
    }

    private string getKey()
    {
        return getKey(UISaveKey.ToString());
    }

    private static string getKey(string key)
    {
        return "UIPos" + key;
    }

    private void addPositionSaver(UIPositionSaver saver)
    {
        if (m_allPositionSaver == null)
        {
            m_allPositionSaver = new List<UIPositionSaver>();
        }
        if (m_allPositionSaver.Contains(saver)) return;
        m_allPositionSaver.Add(saver);
    }

    private void remPositionSaver(UIPositionSaver saver)
    {
        m_allPositionSaver.Remove(saver);
    }

    private static void addMarker(GameObject go)
    {
        if (m_marker == null)
        {
            m_marker = new List<GameObject>();
        }
        if (m_marker.Contains(go)) return;
        m_marker.Add(go);
        go.SetActive(false);
    }

    public static void ShowAllMarkers(bool b)
    {
        if (m_marker == null) return;
        foreach(GameObject go in m_marker)
        {
            go.SetActive(b);
        }
    }

    public static void Reset()
    {
        if (m_marker == null) return;
        m_marker.Clear();
    }

    public static void ResetAllUIs()
    {
        // Deletes the saved keys for every enum name, including windows that are not currently
        // open.
        string[] keyArray = System.Enum.GetNames(typeof(EUISaveKey));
        foreach(string key in keyArray)
        {
            PlayerPrefs.DeleteKey(getKey(key + "x"));
            PlayerPrefs.DeleteKey(getKey(key + "y"));
        }
        PlayerPrefs.Save();

        if(m_allPositionSaver != null)
        {
            foreach(UIPositionSaver saver in m_allPositionSaver)
            {
                saver.resetPosition();
            }
        }
    }
}
