/*
 * Component describing one explosion: its position, the avatar and client behind it, and its
 * damage and distance bounds.
 */
using BEPUutilities;

namespace Common.Game {
public class Explosion : ES.IComponent {
	public ulong culpritAvatar;
	public ulong culpritClient;
	public Vector3 position;
	// Mine parameters.
	public float minDamage;
	public float maxDamage;
	public float minDamageDistance;
	public float maxDamageDistance;
	public ulong itemId;
}
}
