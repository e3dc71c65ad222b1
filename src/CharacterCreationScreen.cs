/*
 * Runs the two-page character creation screen: it builds a new DBCharacter with default
 * customization, spawns a frozen preview player, and updates the customization and the preview
 * whenever the name field, a toggle group or the hair arrows change. Dragging in the drag zone
 * turns the preview. Next needs a name of 3 to 20 characters and a class; Create checks the name
 * again, saves the character to the database, stores its list index under CharacterListLastID and
 * returns to the character selection scene. Both exits destroy the preview player first and use a
 * latch so only one scene change starts.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using TMPro;

public class CharacterCreationScreen : MonoBehaviour
{
    // Inspector
    public float RotationDamping = 0.5f;
    public Transform CharacterParent;
    public GameObject Page1;
    public GameObject Page2;
    public Button ButtonNext;
    public Button ButtonCreate;

    public TMP_InputField InputName;
    public ToggleGroup GroupRace;
    public ToggleGroup GroupClass;
    public TextMeshProUGUI TextClass;
    public Toggle ToggleHardcore;
    public ToggleGroup GroupGender;
    public ToggleGroup GroupSkin1Color;
    public TextMeshProUGUI TextHairStyle;
    public ToggleGroup GroupHairColor;
    public ToggleGroup GroupEyeColor;
    public UIDragZone DragZone;
    public float BaseRotation = 0;

    /// <summary>
    /// Current preview angle; OnDragChanged eases it toward the drag angle.
    /// </summary>
    float m_targetRotation;
    DBCharacter m_currentCharacter;
    PlayerCustomization m_playerCustomization;
    /// <summary>
    /// Taken from m_currentCharacter.Customization in Start; every change handler writes to it and
    /// the preview reads it.
    /// </summary>
    CharacterCustomizationToken m_customization;
    bool m_clickedSomething;

    private void Start()
    {
        DragZone.OnDragChanged += OnDragChanged;
        // Starting the drag value at BaseRotation makes the first spawned preview face that angle.
        DragZone.DragValue = new Vector2(BaseRotation, 0);

        m_currentCharacter = new DBCharacter(new CharacterCustomizationToken(string.Empty, ESpeciesGender.Male, Color.white, Color.white, 
            CUtils.HexToColor("F2B8D3"), Color.white, 0, EPlayerSpecies.Human, EPlayerClass.Knight, ESkilltree.Paladin), false);
        m_customization = m_currentCharacter.Customization;

        // The defaults are overwritten with the colors of the toggles active in the scene, so the
        // preview matches the UI when first shown; hair starts at index 3.
        m_customization.Skin1Color = GroupSkin1Color.GetActive().GetComponent<ColorHolder>().Color;
        m_customization.HairID = 3;
        m_customization.HairColor= GroupHairColor.GetActive().GetComponent<ColorHolder>().Color;
        m_customization.EyeColor = GroupEyeColor.GetActive().GetComponent<ColorHolder>().Color;

        // updateCharacter spawns the preview; updateHairstyle wraps the hair index and sets its
        // label.
        updateCharacter();
        updateHairstyle();
        updateClassText();
        updateButtons();
        setPage(1);

        InputName.Select();
        InputName.ActivateInputField();
    }

    public void OnNameChanged()
    {
        m_customization.Name = InputName.text;
        updateButtons();
    }

    public void OnSpeciesChanged()
    {
        var newRace = GroupRace.GetActive().GetComponent<SpeciesHolder>().PlayerSpecies;
        // A species change destroys the preview and clears m_playerCustomization so
        // updateCharacter spawns a new one; the early return avoids respawning when the same
        // species is picked.
        if (m_customization.MySpecies == newRace)
            return;
        
        m_customization.MySpecies = newRace;
        updateButtons();

        if (m_playerCustomization != null)
            Destroy(m_playerCustomization.gameObject);

        m_playerCustomization = null;
        updateCharacter();
    }

    public void OnClassChanged()
    {
        m_customization.MyClass = GroupClass.GetActive().GetComponent<ClassHolder>().PlayerClass;
        m_customization.MySkilltree = GroupClass.GetActive().GetComponent<ClassHolder>().Skilltree;
        // The class holder's skill tree is passed through ClassHelper.checkSkilltree before it is
        // used.
        checkSkilltree();
        
        updateClassText();
        updateButtons();
        updateCharacter();
    }

    public void OnHardcoreChanged()
    {
        // Hardcore is stored on the character's Values, not on the customization.
        m_currentCharacter.Values.HardcoreMode = ToggleHardcore.isOn;
        updateButtons();
    }

    public void OnGenderChanged()
    {
        m_customization.MyGender = GroupGender.GetActive().GetComponent<GenderHolder>().SpeciesGender;
        updateHairstyle();
        updateButtons();
        updateCharacter();
    }

    public void OnSkin1ColorChange()
    {
        m_customization.Skin1Color = GroupSkin1Color.GetActive().GetComponent<ColorHolder>().Color;
        updateButtons();
        updateCharacter();
    }

    public void OnHairColorChange()
    {
        m_customization.HairColor = GroupHairColor.GetActive().GetComponent<ColorHolder>().Color;
        updateButtons();
        updateCharacter();
    }

    public void OnEyeColorChange()
    {
        m_customization.EyeColor = GroupEyeColor.GetActive().GetComponent<ColorHolder>().Color;
        updateButtons();
        updateCharacter();
    }

    public void OnPreviousHairStyle()
    {
        // This can reach -1; updateHairstyle wraps it to the gender's last style, e.g. a male at 0
        // goes to HAIRAMOUNT_HUMANM - 1.
        m_customization.HairID--;
        updateHairstyle();
        updateButtons();
        updateCharacter();
    }

    public void OnNextHairStyle()
    {
        m_customization.HairID++;
        updateHairstyle();
        updateButtons();
        updateCharacter();
    }

    public void Page1Cancel()
    {
        if (m_clickedSomething)
            return;
        m_clickedSomething = true;

        // The preview player is destroyed before leaving the scene.
        m_currentCharacter.MyPlayer.DestroyMe();

        LoadingScreen.Instance.ChangeScene(CGlobals.SCENE_CHARACTER_SCREEN);
    }

    public void Page1Next()
    {
        setPage(2);
    }

    public void Page2Back()
    {
        setPage(1);
    }

    public void Page2Create()
    {
        if (m_clickedSomething)
            return;
        m_clickedSomething = true;

        // An invalid name discards the character as Cancel does; the latch is cleared first
        // because Page1Cancel returns at once when it is set.
        if(!CUtils.isValidName(m_currentCharacter.Customization.Name))
        {
            m_clickedSomething = false;
            Page1Cancel();
            return;
        }

        // Checked again just before saving.
        checkSkilltree();

        CharacterDatabase.Instance.Add(m_currentCharacter);
        CharacterDatabase.Instance.Save();
        // The new character is last, so its index is the count minus one, e.g. 4 after a fifth
        // character is added.
        PlayerPrefs.SetInt("CharacterListLastID", CharacterDatabase.Instance.CharacterCount-1);

        m_currentCharacter.MyPlayer.DestroyMe();

        LoadingScreen.Instance.ChangeScene(CGlobals.SCENE_CHARACTER_SCREEN);
    }

    void OnDragChanged(object sender, System.EventArgs args)
    {
        // The drag x is reduced modulo 360 and LerpAngle takes the shorter way round: from 350
        // toward 10 with damping 0.5 the angle moves 10 degrees to 360, not back through 180.
        m_targetRotation = Mathf.LerpAngle(m_targetRotation, DragZone.DragValue.x % 360, RotationDamping);

        m_currentCharacter.MyPlayer.setRotation(m_targetRotation, true);
    }
    
    void updateHairstyle()
    {
        // Wraps HairID per gender, e.g. a male at HAIRAMOUNT_HUMANM goes back to 0; female uses
        // its own count.
        if (m_customization.MyGender == ESpeciesGender.Male && m_customization.HairID >= CGlobals.PLAYER_CUSTOMIZATION_HAIRAMOUNT_HUMANM)
            m_customization.HairID = 0;
        if (m_customization.MyGender == ESpeciesGender.Male && m_customization.HairID < 0)
            m_customization.HairID = CGlobals.PLAYER_CUSTOMIZATION_HAIRAMOUNT_HUMANM - 1;

        if (m_customization.MyGender == ESpeciesGender.Female && m_customization.HairID >= CGlobals.PLAYER_CUSTOMIZATION_HAIRAMOUNT_HUMANF)
            m_customization.HairID = 0;
        if (m_customization.MyGender == ESpeciesGender.Female && m_customization.HairID < 0)
            m_customization.HairID = CGlobals.PLAYER_CUSTOMIZATION_HAIRAMOUNT_HUMANF - 1;

        // The label key follows the species, gender and index, e.g. "Hair.Human.Male.3".
        TextHairStyle.text = UIManager.GetLngInterface("Hair." + m_customization.MySpecies.ToString() + "." + m_customization.MyGender.ToString() + "." + m_customization.HairID);
    }

    void updateClassText()
    {
        TextClass.text = UIManager.GetLngInterface("CharacterCreation.Class." + m_customization.MyClass.ToString());
    }

    void updateButtons()
    {
        ButtonNext.interactable = isPage1Correct();
        ButtonCreate.interactable = isPage2Correct();
    }

    void updateCharacter()
    {
        // The first call spawns the preview under CharacterParent, freezes it, turns it to the
        // drag angle and binds the customization; later calls only refresh its appearance.
        if (m_playerCustomization == null)
        {
            m_currentCharacter.SpawnPlayer();
            m_currentCharacter.MyPlayer.transform.SetParent(CharacterParent, false);

            m_currentCharacter.MyPlayer.IsFreezed = true;
            m_currentCharacter.MyPlayer.setRotation(DragZone.DragValue.x % 360, true);
            m_targetRotation = DragZone.DragValue.x % 360;

            m_playerCustomization = m_currentCharacter.MyPlayer.GetComponent<PlayerCustomization>();
            m_playerCustomization.initCustomization(m_customization);
            m_playerCustomization.SetShowName(false);
        }

        m_playerCustomization.updateAppearance();
    }

    void checkSkilltree()
    {
        m_customization.MySkilltree = ClassHelper.checkSkilltree(m_customization.MyClass, m_customization.MySkilltree);
    }

    bool isPage1Correct()
    {
        // Name length must be 3 to 20 characters inclusive.
        if (m_customization.Name.Length < 3 || m_customization.Name.Length > 20)
            return false;
        if (m_customization.MyClass == EPlayerClass.None)
            return false;

        return true;
    }

    bool isPage2Correct()
    {
        // Page 2 has no requirement, so Create is always enabled.
        return true;
    }

    void setPage(int id)
    {
        Page1.SetActive(id == 1);
        Page2.SetActive(id == 2);
    }
}
