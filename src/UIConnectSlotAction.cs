/*
 * Handles clicks on slot objects for the local player. A left click casts a skill or uses a
 * consumable, and a failed attempt plays the action bar error sound. Other buttons do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIConnectSlotAction : UIAutoFill {

    public override void OnInit() {

    }

    public override void OnDeinit() {

    }

    public void OnClick(UISlotObject slotobj, PointerEventData.InputButton button) {
        bool didError = false;

        if (button == PointerEventData.InputButton.Left) {

            if (slotobj.IsSkill) {
                // A skill fails if it cannot be cast now or if the cast returns false; castSkill
                // is not called when CanCastSkill is false.
                if (!slotobj.CanCastSkill || !slotobj.castSkill(myPlayer)) {
                    didError = true;
                }
            }

        }

        if (button == PointerEventData.InputButton.Left) {

            if (slotobj.IsConsumable && !slotobj.useConsumable(myPlayer)) {
                didError = true;
            }

        }

        if (didError) {
            IngameMenuScreen.Instance.PlaySound_ActionBarError();
        }

    }
}
