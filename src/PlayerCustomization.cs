/*
 * Applies a character's stored look (colors, gender, hair, name label) to the child parts of a
 * character model. initCustomization gathers the parts and keeps the customization token.
 * updateAppearance then pushes the token's values to every part, and it reruns whenever visual
 * equipment slots change, so hair follows the helmet. Nothing is applied until a token has been
 * given.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Класс, отвечающий за кастомизацию внешности игрока
/// </summary>
public class PlayerCustomization : LivingCustomization {
	public GameObject[] InactivateObjectsWhenDead;
    protected CustomEyeColor[] myColorListEye;
    protected CustomHairColor[] myColorListHair;
    protected CustomSkin1Color[] myColorListSkin1;
    protected CustomSkin2Color[] myColorListSkin2;
    protected CustomGenderType[] myTypeListGender;
    protected CustomHairType[] myTypeListHair;
    protected CharacterCustomizationToken myCustomization = null;
    
    /// <summary>
    /// Инициализировать кастомизацию внешности
    /// </summary>
    /// <param name="customization">Параметры кастомизации персонажа</param>
	public void initCustomization(CharacterCustomizationToken customization)
    {
        // Passing true includes inactive children, so parts hidden now still get their colors and
        // show correctly when enabled later.
        myColorListEye = GetComponentsInChildren<CustomEyeColor>(true);
        myColorListHair = GetComponentsInChildren<CustomHairColor>(true);
        myColorListSkin1 = GetComponentsInChildren<CustomSkin1Color>(true);
        myColorListSkin2 = GetComponentsInChildren<CustomSkin2Color>(true);

        myTypeListGender = GetComponentsInChildren<CustomGenderType>(true);
        myTypeListHair = GetComponentsInChildren<CustomHairType>(true);
        myCustomization = customization;

        updateAppearance();
    }

    /// <summary>
    /// The target gathers its own parts and receives the same token object, so both follow later
    /// changes to it.
    /// </summary>
    public void TransferTo(PlayerCustomization newCustom)
    {
        newCustom.initCustomization(myCustomization);
    }

    public override void UpdateVisualSlots(VisualEquipmentToken group)
    {
        // Appearance is reapplied after the base handling of the new slots, so the hair state
        // matches equipment as it stands after that call.
        base.UpdateVisualSlots(group);
        updateAppearance();
    }

    public void updateAppearance()
    {
        if (myCustomization == null)
            return;

        foreach (CustomEyeColor part in myColorListEye)
        {
            part.setColor(myCustomization.EyeColor);
        }
        foreach (CustomHairColor part in myColorListHair)
        {
            part.setColor(myCustomization.HairColor);
        }
        foreach (CustomSkin1Color part in myColorListSkin1)
        {
            part.setColor(myCustomization.Skin1Color);
        }
        foreach (CustomSkin2Color part in myColorListSkin2)
        {
            part.setColor(myCustomization.Skin2Color);
        }
        foreach (CustomGenderType part in myTypeListGender)
        {
            part.updateGender(myCustomization.MyGender);
        }
        // Hair uses NoHead unless a visual group exists and its head slot holds equipment, in
        // which case every hair part switches to HelmEquipped.
        CustomHairType.EShowState hairShowState = CustomHairType.EShowState.NoHead;
        if (myVisualGroup != null && myVisualGroup.getEquipmentData(EEquipmentSlot.Head) != null)
            hairShowState = CustomHairType.EShowState.HelmEquipped;
        foreach (CustomHairType part in myTypeListHair)
        {
            part.updateID(myCustomization.HairID, hairShowState);
        }
        // The name label is set only when a text component is assigned and name display is
        // enabled.
        if (TextName != null && myShowName)
            TextName.text = myCustomization.Name;
    }
}
