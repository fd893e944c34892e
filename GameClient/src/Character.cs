/*
 * Component that stores a numeric id, zero by default, on a character object.
 */
using UnityEngine;

namespace GameClient {
public class Character : MonoBehaviour {
	public ulong id = 0;
}
}
