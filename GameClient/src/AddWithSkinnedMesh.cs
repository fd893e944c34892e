/*
 * Declares an empty component with no fields or behaviour.
 */
using UnityEngine;


namespace GameClient
{
    public class AddWithSkinnedMesh : MonoBehaviour
    {
    }
}
