using UnityEngine;

/// <summary>
/// Holds one equipment attachment point and swaps between an equipped visual and an optional
/// placeholder object.
/// </summary>
public class VisualSlot
{
    public VisualSlot(Transform parent, EEquipmentSlot slot, EEquipmentClass equipmentClass, EWeaponType weaponType, EOffhandType offhandType, GameObject unequippedObject)
    {
        Parent = parent;
        Slot = slot;
        EquipmentClass = equipmentClass;
        WeaponType = weaponType;
        OffhandType = offhandType;
        UnequippedObject = unequippedObject;
    }

    /// <summary>
    /// Gets the parent transform.
    /// </summary>
    /// <value>The parent transform.</value>
    public Transform Parent { get; private set; }

    /// <summary>
    /// Gets the used slot.
    /// </summary>
    /// <value>The used slot.</value>
    public EEquipmentSlot Slot { get; private set; }

    /// <summary>
    /// Gets the equipment class.
    /// </summary>
    /// <value>The equipment class.</value>
    public EEquipmentClass EquipmentClass { get; private set; }

    /// <summary>
    /// Gets the type of the weapon.
    /// </summary>
    /// <value>The type of the weapon.</value>
    public EWeaponType WeaponType { get; private set; }

    /// <summary>
    /// Gets the type of the offhand weapon.
    /// </summary>
    /// <value>The type of the offhand weapon.</value>
    public EOffhandType OffhandType { get; private set; }

    /// <summary>
    /// Gets the GameObject that is used if the slot is unequipped.
    /// </summary>
    /// <value>The unequipped GameObject.</value>
    public GameObject UnequippedObject { get; private set; }

    /// <summary>
    /// Gets the visual object.
    /// </summary>
    /// <value>The visual object.</value>
    public GameObject VisualObject { get; private set; }

    /// <summary>
    /// Sets the visual object delegate.
    /// </summary>
    /// <param name="obj">The new visual object.</param>
    public void setVisualObject(GameObject obj)
    {
        // A null object is ignored, so any existing visual and the placeholder stay as they are.
        if (obj == null) return;
        // Any previous VisualObject is replaced without being destroyed here; call
        // removeVisualObject first to release it.
        VisualObject = obj;

        Transform t = VisualObject.transform;
        // Passing false keeps the local position, rotation and scale, so the visual sits at the
        // slot's local origin.
        t.SetParent(Parent, false);
        // Only the root object's layer is copied, so child objects keep their own layers.
        t.gameObject.layer = Parent.gameObject.layer;

        if (UnequippedObject != null)
        {
            UnequippedObject.SetActive(false);
        }
    }

    /// <summary>
    /// Removes the visual object delegate.
    /// </summary>
    public void removeVisualObject()
    {
        // The placeholder is reactivated even when no visual is set.
        if (UnequippedObject != null)
        {
            UnequippedObject.SetActive(true);
        }
        if (VisualObject == null) return;
        // Deactivating first hides the object at once, because Destroy only takes effect at the
        // end of the frame.
        VisualObject.SetActive(false);
        GameObject.Destroy(VisualObject);
        VisualObject = null;
    }
}
