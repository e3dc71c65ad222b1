/*
 * Declares an empty Unity component in the Uniblocks namespace without behaviour.
 */
using System;
using UnityEngine;
using Random=UnityEngine.Random;

namespace Uniblocks
{
    public class ChunkManager : MonoBehaviour
    {
        //--------------------------
        //Empty Manager class
        //--------------------------
    }
}
