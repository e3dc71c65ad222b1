/*
 * Declares block options: collider kind, direction, facing, mesh rotation and transparency level.
 */
namespace Uniblocks
{
    public enum ColliderType
    {
        cube    = 0,
        mesh    = 1,
        none    = 2
    }

    public enum Direction
    {
        up      = 0,
        down    = 1,
        right   = 2,
        left    = 3,
        forward = 4,
        back    = 5
    }

    /// <summary>
    /// Facing has the same names and values as Direction, 0 to 5, but is a separate type, so
    /// converting between the two needs a cast.
    /// </summary>
    public enum Facing
    {
        up      = 0,
        down    = 1,
        right   = 2,
        left    = 3,
        forward = 4,
        back    = 5
    }

    public enum MeshRotation
    {
        none    = 0,
        back    = 1,
        left    = 2,
        right   = 3
    }

    public enum Transparency
    {
        solid           = 0,
        semiTransparent = 1,
        transparent     = 2
    }
}
