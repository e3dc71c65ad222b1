/*
 * Stores a player class and skill tree pair on a GameObject.
 */
using UnityEngine;

public class ClassHolder : MonoBehaviour
{
    public EPlayerClass PlayerClass;
    public ESkilltree Skilltree;
}
