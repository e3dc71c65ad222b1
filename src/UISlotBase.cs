using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Basisklasse für Slots
/// </summary>
[DisallowMultipleComponent]
public abstract class UISlotBase : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler
{
    /// <summary>
    /// Wird aufgerufen wenn die Zuweisung geändert wird
    /// </summary>
    public EventHandler<UIAssignEventArgs> OnAssignChanged;
    /// <summary>
    /// Wird aufgerufen wenn auf den Slot geklickt wird
    /// </summary>
    public EventHandler<UIClickEventArgs> OnClickEvent;
    /// <summary>
    /// Wird aufgerufen wenn ein Item fallen gelassen wird, das nicht weiter verarbeitet (swap, ...) wurde
    /// </summary>
    public EventHandler OnDroppedNoTarget;
    /// <summary>
    /// Wird aufgerufen wenn sich die Gegenstände zweier Slots verändert hat
    /// </summary>
    public EventHandler<UISlotSwapEventArgs> OnSwap;

    /// <summary>
    /// der Container von den Bildern, nicht den Bildern selbst!
    /// </summary>
    public RectTransform ImageParent;

    /// <summary>
    /// das eigene Hauptcanvas
    /// </summary>
    private Canvas m_canvas;

    public bool TooltipEnabled = true;
    public float TooltipDelay = 0.2f;
    public bool PressTransitionInstaOut = true;
    public bool PressForceHoverNormal = true;
    

    /// <summary>
    /// das Hover-Ziel das verändert werden soll.
    /// </summary>
    public Graphic hoverTargetGraphic;
    public Color hoverNormalColor = new Color(1f, 1f, 1f, 0f);
    public Color hoverHighlightColor = Color.white;
    public float hoverTransitionDuration = 0.15f;
    /// <summary>
    /// das Press-Ziel das verändert werden soll.
    /// </summary>
    public Graphic pressTargetGraphic;
    public Color pressNormalColor = Color.white;
    public Color pressPressColor = new Color(0.675f, 0.675f, 0.675f, 1f);
    public float pressTransitionDuration = 0.15f;

    /// <summary>
    /// Referenz zur SlotCooldown (wenn vorhanden) damit Statusänderungen später korrekt angezeigt werden können
    /// </summary>
    public UISlotCooldown slotCooldown;

    /// <summary>
    /// das aktuell zugewiesene Objekt, wenn eins vorhanden ist
    /// </summary>
    protected UISlotObject m_assignedObject;

    // drag and drop
    /// <summary>
    /// das aktuell gedraggte Objekt
    /// </summary>
    private UISlotObject m_currentDraggedObject;
    /// <summary>
    /// die Dragging-Ebene
    /// </summary>
    private RectTransform m_currentDraggingPlane;
    /// <summary>
    /// gibt an, ob das Dragging gerade aktiv ist
    /// </summary>
    private bool m_DragHasBegan;

    /// <summary>
    /// Wird generiert sobald swap versucht wird, erst beim OnEndDrag abgeschickt um sicher zu gehen, dass das Item auch OnSwap benutzt
    /// </summary>
    private UISlotSwapEventArgs m_swapEventArgs;

    private bool m_isPointerInside; // Is the mouse currently hovering us?
    private bool m_isPointerDown; // Is the press defined by the mouse?

    //Tooltips
    /// <summary>
    /// Die eigene Tooltip
    /// </summary>
    private UITooltipCreaterBase[] m_myTooltip;
    private UITooltipCreaterBase[] m_myHelperTooltips;
    private int m_lastTooltipID;
    /// <summary>
    /// gibt an, ob die Tooltip gerade sichtbar ist (wird verwendet für den delayed Tooltip)
    /// </summary>
    private Boolean m_isShowingTooltip;

    /// <summary>
    /// Die generische Klick-Aktion des Slots
    /// </summary>
    protected UIConnectSlotAction mySlotAction;

    private bool IsBlocked
    {
        get
        {
            return this.InactiveWhilePlayerIsDead && (UnityEngine.Object)EntityManager.getCurrentPlayer() != (UnityEngine.Object)null && EntityManager.getCurrentPlayer().IsDead;
        }
    }

    protected virtual bool DragEnabled
    {
        get
        {
            return true;
        }
    }

    protected virtual bool DropEnabled
    {
        get
        {
            return true;
        }
    }

    protected virtual bool InactiveWhilePlayerIsDead
    {
        get
        {
            return true;
        }
    }

    protected virtual bool CopyWhenDragged
    {
        get
        {
            return false;
        }
    }

    protected virtual bool HoldObject
    {
        get
        {
            return false;
        }
    }

    protected virtual bool HasGenericClickAction
    {
        get
        {
            return true;
        }
    }

    protected override void Start()
    {
        base.Start();
        // The Canvas found here becomes the parent for tooltips created in OnTooltip.
        this.m_canvas = UIUtility.FindInParents<Canvas>(this.gameObject);

        if (this.HasGenericClickAction)
        {
            // HasGenericClickAction is read only once, here; the added UIConnectSlotAction
            // receives every click on an assigned slot before OnClick runs.
            this.mySlotAction = this.gameObject.AddComponent<UIConnectSlotAction>();
        }

        this.updateAssignedObject();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        this.updateAssignedObject();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Pointer flags are cleared so that a slot enabled again does not start out hovered or
        // pressed.
        this.m_isPointerInside = false;
        this.m_isPointerDown = false;
        this.updateAssignedObject();
    }

    private void Update()
    {
        if (this.m_DragHasBegan)
        {
            // Fallback for a release that ended no drag through the event system. PointerUp and
            // PointerExit reset the colours first. Because eventData is null, OnEndDrag keeps the
            // object only on HoldObject slots or after a swap. The m_DragHasBegan guard makes
            // whichever OnEndDrag call comes second do nothing.
            if (Input.GetMouseButtonUp(0))
            { // wenn man nicht über nem Slot-Feld losgelassen hat, muss er zurückspringen
                this.OnPointerUp(null);
                this.OnPointerExit(null);
                this.OnEndDrag(null);
            }
        }
        // The Alt switch works only when both the tooltip and helper arrays have at least two
        // entries, because index 1 is used on both.
        if (m_myTooltip != null && m_myHelperTooltips != null && m_myTooltip.Length > 1 && m_myHelperTooltips.Length > 1)
        {
            // Holding LeftAlt shows tooltip set 1, and releasing it returns to set 0. Each change
            // is made once, not on every frame.
            if (m_lastTooltipID == 0 && Input.GetKey(KeyCode.LeftAlt))
            {
                changeTooltipsTo(1);
            }
            else if (m_lastTooltipID == 1 && !Input.GetKey(KeyCode.LeftAlt))
            {
                changeTooltipsTo(0);
            }
        }
    }

    private void changeTooltipsTo(int id)
    {
        if (id == m_lastTooltipID) return;
        m_myTooltip[m_lastTooltipID].Hide();
        m_myHelperTooltips[m_lastTooltipID].Hide();
        this.m_lastTooltipID = id;
        m_myTooltip[m_lastTooltipID].Show(false);
        m_myHelperTooltips[m_lastTooltipID].Show(false);
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        this.m_isPointerInside = true;
        this.EvaluateAndTransitionHoveredState(false);

        if (this.TooltipEnabled && this.IsActive())
        {
            if (this.TooltipDelay > 0.0f)
            {
                // The coroutine is started by name so that InternalHideTooltip can stop it by the
                // same string. Renaming TooltipDelayedShow breaks both calls.
                this.StartCoroutine("TooltipDelayedShow");
            }
            else
            {
                this.InternalShowTooltip();
            }
        }
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        this.m_isPointerInside = false;
        this.EvaluateAndTransitionHoveredState(false);

        this.InternalHideTooltip();
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        this.m_isPointerDown = true;
        this.EvaluateAndTransitionPressedState(false);

        // Pressing hides the tooltip and cancels any delayed show that is still waiting.
        this.InternalHideTooltip();
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
        this.m_isPointerDown = false;
        this.EvaluateAndTransitionPressedState(this.PressTransitionInstaOut);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Clicks on an empty slot do nothing: no slot action, no OnClick and no OnClickEvent.
        if (this.m_assignedObject == null)
        {
            return;
        }

        //ClickActions ausführen
        if (this.mySlotAction != null)
        {
            this.mySlotAction.OnClick(this.m_assignedObject, eventData.button);
        }

        //Abgeleitete Klassen extra Aktions ausführen
        this.OnClick(eventData.button);

        if (this.OnClickEvent != null)
        {
            this.OnClickEvent(this, new UIClickEventArgs(eventData.button));
        }
    }

    protected virtual void OnClick(PointerEventData.InputButton button)
    {
    }

    /// <summary>
    /// True when the pointer is over this slot and not pressed, or when it is pressed, has moved
    /// outside, and the press began on this slot. OnEndDrag uses this to decide whether a released
    /// item lands back here.
    /// </summary>
    protected bool IsHighlighted(BaseEventData eventData)
    {
        if (!IsActive() || eventData == null || this.IsBlocked)
        {
            return false;
        }

        PointerEventData pointer = eventData as PointerEventData;
        if (pointer != null)
        {
            // Special case: if we are using a pointer and we are currently already pressing this slot, use a special check
            return this.m_isPointerDown && !this.m_isPointerInside && pointer.pointerPress == this.gameObject
                // We are *not* currently pressing the slot, and we are hovering it.
                || !this.m_isPointerDown && this.m_isPointerInside;
        }

        return false;
    }

    protected bool IsPressed(BaseEventData eventData)
    {
        return IsActive() && this.m_isPointerInside && this.m_isPointerDown && !this.IsBlocked;
    }

    protected virtual void EvaluateAndTransitionHoveredState(bool instant)
    {
        // The colour stays unchanged while the slot is blocked, inactive, or its target graphic is
        // missing or inactive.
        if (this == null || base.gameObject == null || !IsActive() || this.hoverTargetGraphic == null || !this.hoverTargetGraphic.gameObject.activeInHierarchy || this.IsBlocked)
        {
            return;
        }

        // With PressForceHoverNormal set, the hover colour drops back to normal while the pointer
        // is held down.
        var shouldBeHover = this.PressForceHoverNormal ? (this.m_isPointerInside && !this.m_isPointerDown) : this.m_isPointerInside;

        this.StartColorTween(this.hoverTargetGraphic, shouldBeHover ? this.hoverHighlightColor : this.hoverNormalColor, instant ? 0f : this.hoverTransitionDuration);
    }

    protected virtual void EvaluateAndTransitionPressedState(bool instant)
    {
        if (this == null || base.gameObject == null || !IsActive() || this.pressTargetGraphic == null || !this.pressTargetGraphic.gameObject.activeInHierarchy || this.IsBlocked)
        {
            return;
        }

        var shouldBePressed = this.m_isPointerDown;

        this.StartColorTween(this.pressTargetGraphic, shouldBePressed ? this.pressPressColor : this.pressNormalColor, instant ? 0f : this.pressTransitionDuration);

        // Hover depends on m_isPointerDown, so every change in press state re-evaluates it.
        if (this.PressForceHoverNormal)
        {
            this.EvaluateAndTransitionHoveredState(false);
        }
    }

    /// <summary>Tween the specified image's color.</summary>
    protected virtual void StartColorTween(Graphic target, Color targetColor, float duration)
    {
        if (target == null)
        {
            return;
        }


        // The fade ignores Time.timeScale and includes alpha. hoverNormalColor has alpha 0, so
        // hover fades the highlight fully out.
        target.CrossFadeColor(targetColor, duration, true, true);
    }

    /// <summary>
    /// weißt diesem Slot das Item zu
    /// </summary>
    /// <param name="newObj"></param>
    public void Assign(UISlotObject newObj)
    {
        // Assign neither unassigns nor destroys a previous object. Callers that replace one call
        // Unassign first, as OnDrop does.
        this.m_assignedObject = newObj;
        this.updateAssignedObject();
        this.OnAssign();

        if (this.OnAssignChanged != null)
        {
            this.OnAssignChanged(this, new UIAssignEventArgs(this.m_assignedObject));
        }
    }

    protected virtual void OnAssign()
    {
    }

    /// <summary>
    /// gibt zurück, ob ein Item diesem Slot zugewiesen ist
    /// </summary>
    /// <returns></returns>
    public virtual Boolean IsAssigned()
    {
        return this.m_assignedObject != null;
    }

    /// <summary>
    /// gibt an, ob diesem Slot ein Item zugewiesen werden kann
    /// </summary>
    /// <returns></returns>
    public virtual Boolean IsAssignable()
    {
        // This also returns true during a drag that started here, even though a moved object has
        // already been unassigned.
        return this.m_assignedObject != null || this.m_DragHasBegan;
    }

    /// <summary>
    /// Aktualisiert den Stack des ggf. vorhandenen Objektes
    /// </summary>
    public virtual void updateVisual()
    {
        if (this.m_assignedObject == null) return;

        this.m_assignedObject.updateVisual();
    }

    /// <summary>
    /// entfernt das zugewiesene Item
    /// </summary>
    /// <param name="delete"></param>
    public virtual void Unassign(Boolean delete)
    {
        // Pointer state and colours are reset instantly before the object leaves, so no tween runs
        // on the graphic that goes with it.
        this.m_isPointerDown = false;
        this.m_isPointerInside = false;
        this.EvaluateAndTransitionHoveredState(true);
        this.EvaluateAndTransitionPressedState(true);

        this.OnPreUnassign();

        //cooldown abmelden falls vorhanden
        if (this.m_assignedObject != null)
        {
            // The cooldown is detached before any Destroy, so the object no longer refers to this
            // slot's cooldown display.
            this.m_assignedObject.setCooldown(null);
        }

        //objekt löschen falls gewünscht
        if (delete && this.m_assignedObject != null)
        {
            UnityEngine.Object.Destroy(this.m_assignedObject.gameObject);
        }

        this.m_assignedObject = null;
        this.updateAssignedObject();
        this.OnUnassign();

        if (this.OnAssignChanged != null)
        {
            // Listeners receive null as the object after an unassign.
            this.OnAssignChanged(this, new UIAssignEventArgs(this.m_assignedObject));
        }
    }

    protected virtual void OnPreUnassign()
    {
    }

    protected virtual void OnUnassign()
    {
    }

    private void updateAssignedObject()
    {
        // The press colour is applied to the assigned object's TargetImage. An empty slot has no
        // press target, so press tweens are skipped.
        this.pressTargetGraphic = m_assignedObject != null ? m_assignedObject.TargetImage : null;

        this.EvaluateAndTransitionHoveredState(true);
        this.EvaluateAndTransitionPressedState(true);

        if (this.m_assignedObject == null)
        {
            return;
        }

        //cooldown anmelden falls vorhanden
        this.m_assignedObject.setCooldown(this.slotCooldown);

        RectTransform trans = this.m_assignedObject.transform as RectTransform;
        if (trans == null)
        {
            return;
        }

        // Parenting keeps the world position, so position and scale are reset to sit centred under
        // ImageParent. This also undoes the placement made while dragging.
        trans.SetParent(this.ImageParent);
        trans.anchoredPosition = Vector2.zero;
        trans.localScale = Vector3.one;
    }

    // drag & drop implementation (unity 4.6)
    /// <summary>
    /// wird von Unity bei Objekträgung aufgerufen
    /// </summary>
    /// <param name="eventData"></param>
    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        // Only left-button drags of an assigned, draggable object start, and none start while
        // blocked.
        if (!this.enabled || !this.IsAssigned() || !this.DragEnabled || !this.canBeDragged(this.m_assignedObject) || eventData.button != PointerEventData.InputButton.Left || this.IsBlocked)
        {
            eventData.Reset();
            return;
        }

        // Swap args left undelivered by an earlier drag do not count for this one.
        this.m_swapEventArgs = null;
        this.makeDraggableObject(eventData);
        // A drag counts as begun only if a dragged object was produced.
        this.m_DragHasBegan = this.m_currentDraggedObject != null;

        if (this.m_DragHasBegan)
        {
            eventData.Use();
        }
        else
        {
            eventData.Reset();
        }
    }
    /// <summary>
    /// erstellt die Objektträger für die Trägung
    /// </summary>
    /// <param name="eventData"></param>
    private void makeDraggableObject(PointerEventData eventData)
    {
        if (this.m_assignedObject == null) return;
        if (!this.CopyWhenDragged)
        {   //entfernen wenn es raus genommen wird
            // Moving unassigns without deleting, so the object lives on as the drag visual and
            // OnAssignChanged fires with null at drag start.
            this.m_currentDraggedObject = this.m_assignedObject;
            this.Unassign(false);
        }
        else
        {   //kopie erstellen falls raus genommen wird
            this.m_currentDraggedObject = UISlotObject.createSlotObject();
            this.m_currentDraggedObject.cloneFrom(this.m_assignedObject);
        }

        // find the root Canvas
        Canvas rootCanvas = UIUtility.FindInParents<Canvas>(this.gameObject);
        RectTransform trans = this.m_currentDraggedObject != null ? this.m_currentDraggedObject.transform as RectTransform : null;

        if (rootCanvas == null || trans == null)
        {
            return;
        }

        // The dragged object is parented to this Canvas and made the last sibling so it draws
        // above the other children.
        this.m_currentDraggingPlane = rootCanvas.transform as RectTransform;
        trans.SetParent(rootCanvas.transform);
        trans.SetAsLastSibling();
        this.UpdateDraggedPosition(eventData);
    }

    /// <summary>
    /// Wird durch Unity ausgeführt wenn der Drag durchgeführt wird
    /// </summary>
    /// <param name="eventData"></param>
    public virtual void OnDrag(PointerEventData eventData)
    {
        if (!this.m_DragHasBegan) return;

        if (this.m_currentDraggedObject != null)
        {
            this.UpdateDraggedPosition(eventData);
        }

        eventData.Use();
    }
    /// <summary>
    /// aktualisiert die Objektträger Position beim Drag
    /// </summary>
    /// <param name="data"></param>
    private void UpdateDraggedPosition(PointerEventData data)
    {
        var rt = (RectTransform)this.m_currentDraggedObject.GetComponent<RectTransform>();
        Vector3 globalMousePos;
        // The screen point is converted to a world point on the canvas plane. When it misses the
        // plane, the object stays where it was.
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(this.m_currentDraggingPlane, data.position, data.pressEventCamera, out globalMousePos))
        {
            rt.position = globalMousePos;
            rt.rotation = this.m_currentDraggingPlane.rotation;
        }
    }

    /// <summary>
    /// wird durch Unity aufgerufen wenn Drag beendet wurde
    /// </summary>
    /// <param name="eventData"></param>
    public virtual void OnEndDrag(PointerEventData eventData)
    {
        if (!this.m_DragHasBegan) return;
        // The flag is cleared first so a second call, from Update or from the event system,
        // returns early.
        this.m_DragHasBegan = false;
        if (this.m_currentDraggedObject != null)
        {
            // The object is kept here when this slot holds objects, or, for a moved object, when
            // it is released while this slot is highlighted or is the object a swap gave back.
            // Otherwise it is destroyed.
            if (this.HoldObject || (!this.CopyWhenDragged && (this.m_swapEventArgs != null || eventData != null && this.IsHighlighted(eventData))))
            {
                this.Assign(m_currentDraggedObject); //neu zuweisen falls man nichtmehr zurück switchen kann
                // This fires for every HoldObject drag that ends with an object, whether or not a
                // drop took place, and passes null args.
                if (HoldObject && OnDroppedNoTarget != null)
                {
                    OnDroppedNoTarget(this, null);
                }
            }
            else
            {
                UnityEngine.Object.Destroy(this.m_currentDraggedObject.gameObject);
            }
        }
        this.m_currentDraggedObject = null;
        this.m_currentDraggingPlane = null;

        if (eventData != null) eventData.Use();

        // OnSwap is delivered only here, after the drag has finished. The args were stored on this
        // source slot by the target's OnDrop and are cleared only once delivered.
        if (this.OnSwap != null && this.m_swapEventArgs != null)
        {
            this.OnSwap(this, this.m_swapEventArgs);
            this.m_swapEventArgs = null;
        }
    }

    /// <summary>
    /// wird durch Unity aufgerufen wenn von einem anderen "Veranlasser" auf dieses Objekt gedroppt wird
    /// </summary>
    /// <param name="eventData"></param>
    public virtual void OnDrop(PointerEventData eventData)
    {
        // The slot the press started on is the drag source.
        UISlotBase slot = eventData.pointerPress != null ? eventData.pointerPress.GetComponent<UISlotBase>() : null;

        // A HoldObject target accepts drops only from HoldObject sources. The target's
        // canBeDropped can veto any drop.
        if (!enabled || !this.DropEnabled || slot == null || slot.m_currentDraggedObject == null || (this.HoldObject && !slot.HoldObject) || !this.canBeDropped(slot.m_currentDraggedObject))
        {
            return;
        }

        eventData.Use();

        // A HoldObject source dropped on a normal slot yields a copy that references the original.
        // The source keeps its own object through OnEndDrag.
        bool doCopy = !this.HoldObject && slot.HoldObject;

        // The object is placed rather than swapped when the target is empty, the source accepts no
        // drops, or a copy is made. Any current occupant is destroyed.
        if (!IsAssigned() || !slot.DropEnabled || doCopy)
        {
            if (IsAssigned()) this.Unassign(true);
            UISlotObject obj = slot.m_currentDraggedObject;
            if (doCopy)
            {
                obj = UISlotObject.createSlotObject();
                obj.cloneFrom(slot.m_currentDraggedObject);
                obj.setReference(slot.m_currentDraggedObject);
            }
            this.Assign(obj); //einem neuen Slot zuweisen
            // Clearing the source's dragged reference stops its OnEndDrag from reassigning or
            // destroying the moved object.
            if (!doCopy) slot.m_currentDraggedObject = null;
        }
        else //vertauschen
        {
            // In a swap, the target's old object becomes the source's dragged object and is
            // handled by the source's OnEndDrag.
            UISlotObject temp = this.m_assignedObject;
            this.Assign(slot.m_currentDraggedObject); //einem neuen Slot zuweisen
            slot.m_currentDraggedObject = temp;
        }

        slot.m_swapEventArgs = new UISlotSwapEventArgs() { To = this };
    }
    /// <summary>
    /// ist ein schnelles Interface zum verhindern des Draggings
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    protected virtual Boolean canBeDragged(UISlotObject obj)
    {
        return true;
    }
    /// <summary>
    /// ist ein schnelles Interface zum verhindern des Droppings
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    protected virtual Boolean canBeDropped(UISlotObject obj)
    {
        return true;
    }

    //Tooltips
    /// <summary>
    /// ruft ShowTooltip auf und setzt den Status Tooltip Sichtbar auf true
    /// </summary>
    protected void InternalShowTooltip()
    {
        // The flag is set even for an empty slot, so the next hide still runs OnTooltip(false),
        // which handles null arrays.
        if (!this.m_isShowingTooltip)
        {
            this.m_isShowingTooltip = true;
            if (this.m_assignedObject != null)
            {
                this.OnTooltip(this.m_isShowingTooltip);
            }
        }
    }
    /// <summary>
    /// Ruft HideTooltip auf und setzt den Status Tooltip Sichtbar auf false
    /// </summary>
    protected void InternalHideTooltip()
    {
        this.StopCoroutine("TooltipDelayedShow");
        if (this.m_isShowingTooltip)
        {
            this.m_isShowingTooltip = false;
            this.OnTooltip(this.m_isShowingTooltip);
        }
    }
    /// <summary>
    /// Zum Anzeigen der Tooltips
    /// </summary>
    /// <param name="show"></param>
    public virtual void OnTooltip(bool show)
    {
        if (show && this.m_assignedObject != null)
        {
            this.m_myTooltip = m_assignedObject.createTooltip(this.m_canvas);
            for (int i = 0; i < m_myTooltip.Length; ++i)
            {
                // Null tooltips are skipped. Only index 0 is shown; the others are positioned and
                // hidden, ready for the Alt switch.
                if (this.m_myTooltip[i] == null) continue;

                this.m_myTooltip[i].anchorToRect((transform as RectTransform));
                if (i == 0)
                {
                    this.m_myTooltip[i].Show();
                }
                else
                {
                    this.m_myTooltip[i].InitPositionAndPivot();
                    this.m_myTooltip[i].Hide();
                }
            }
            this.m_myHelperTooltips = m_assignedObject.createHelperTooltip(m_canvas);
            if (m_myHelperTooltips != null)
            {
                // Helpers are paired by index with the main tooltips, up to the shorter array, and
                // each helper is anchored to its main tooltip.
                int minLength = Mathf.Min(m_myTooltip.Length, m_myHelperTooltips.Length);
                for (int i = 0; i < minLength; ++i)
                {
                    if (this.m_myTooltip[i] == null) continue;
                    this.m_myHelperTooltips[i].anchorToRect((RectTransform)m_myTooltip[i].transform);
                    if (i == 0)
                    {
                        this.m_myHelperTooltips[i].Show();
                    }
                    else
                    {
                        this.m_myHelperTooltips[i].InitPositionAndPivot();
                        this.m_myHelperTooltips[i].Hide();
                    }
                }
            }
            // Every new tooltip starts on set 0, whatever set was shown last time.
            m_lastTooltipID = 0;
        }
        else
        {
            if (this.m_myTooltip != null)
            {
                foreach (var tt in this.m_myTooltip)
                {
                    if (tt != null) tt.DestroyMe();
                }
            }
            if (this.m_myHelperTooltips != null)
            {
                foreach (var tt in this.m_myHelperTooltips)
                {
                    tt.DestroyMe();
                }
            }
            this.m_myTooltip = null;
            this.m_myHelperTooltips = null;
        }
    }

    //hilfsmethoden für Tooltip
    protected IEnumerator TooltipDelayedShow()
    {
        yield return new WaitForSeconds(this.TooltipDelay);
        this.InternalShowTooltip();
    }

    public static UISlotObject getSlotObject(UISlotBase slot)
    {
        // This returns the object being dragged from this slot, not the assigned one. It is null
        // when no drag is active.
        return slot.m_currentDraggedObject;
    }
}
