/*
 * Component that only holds an avatar description reference.
 */
using UnityEngine;
using GameClient.Player;

namespace GameClient {
public class TeamEffectCondition : MonoBehaviour {
	public AvatarDescription avatarDescription;
}
}
