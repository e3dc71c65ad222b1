/*
 * Declares an empty MonoBehaviour component with no fields or behaviour.
 */
using UnityEngine;

namespace Uniblocks
{
    public class ChunkLoader : MonoBehaviour
    {

    }
}
