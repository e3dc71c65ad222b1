/*
 * Moves the living using the two movement axes. Requirement stores the axes in fields that Command
 * reads, so Command relies on Requirement running first in the same update.
 */
using UnityEngine;

[FactoryObject("Move")]
public class MoveCommand : BaseCommand {
    private float AxisH;
    private float AxisV;

    public MoveCommand(string name)
        : base(name)
    {
    }

    protected override bool Requirement() {
        if(myLiving.IsFreezed) { return false; }
        AxisV = myAdapter.checkAxis(AdapterNames.AXIS_MOVING_VERTICAL, AdapterNames.MOVE_FORWARD, AdapterNames.MOVE_BACKWARD);
        AxisH = myAdapter.checkAxis(AdapterNames.AXIS_MOVING_HORIZONTAL, AdapterNames.MOVE_RIGHT, AdapterNames.MOVE_LEFT);

        return AxisV != 0 || AxisH != 0;
    }

    protected override bool Command()
    {
        Vector3 moveVector = new Vector3(AxisH, 0, AxisV);

        if (!myLiving.CanMove) { return false; }
        // Diagonals are capped at length 1: (1,0,1) has a length of about 1.41 and becomes about
        // (0.71,0,0.71), while (0.5,0,0.5) stays as it is.
        if(moveVector.magnitude > 1.0f) {
            moveVector.Normalize();
        }
        //move with gravity
        myLiving.Move(moveVector, true);
        return true;
    }
}
