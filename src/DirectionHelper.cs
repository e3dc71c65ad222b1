/*
 * Static helpers for the four compass directions: the opposite direction, snapping a yaw angle to
 * a direction, and unit vectors in 2D (x, y) and in 3D on the x–z plane.
 */
using UnityEngine;

public static class DirectionHelper
{
    public static EDirection getOtherDirection(EDirection dir)
    {
        if (dir == EDirection.North)
            return EDirection.South;

        if (dir == EDirection.East)
            return EDirection.West;

        if (dir == EDirection.South)
            return EDirection.North;

        // Reached for West and for any other value.
        return EDirection.East;
    }

    public static EDirection fromRotation(float f)
    {
        // Angles from 0 to 45 and above 315 fall through to North, and so does a negative angle,
        // which stays negative after %. Example: 100 gives East and 200 gives South.
        f = f % 360;

        if (f > 45 && f <= 135)
            return EDirection.East;

        if (f > 135 && f <= 225)
            return EDirection.South;

        if (f > 225 && f <= 315)
            return EDirection.West;

        return EDirection.North;
    }

    public static Vector2 getDirVector(EDirection dir)
    {
        // Each Vector3 is converted to Vector2, so North here is (0, 1) while getDirVector3 gives
        // (0, 0, 1).
        if (dir == EDirection.East)
            return new Vector3(1, 0);

        if (dir == EDirection.South)
            return new Vector3(0, -1);

        if (dir == EDirection.West)
            return new Vector3(-1, 0);

        return new Vector3(0, 1);
    }

    public static Vector3 getDirVector3(EDirection dir)
    {
        if (dir == EDirection.East)
            return new Vector3(1, 0, 0);

        if (dir == EDirection.South)
            return new Vector3(0, 0, -1);

        if (dir == EDirection.West)
            return new Vector3(-1, 0, 0);

        return new Vector3(0, 0, 1);
    }
}
