/*
 * Adds a TeamEffectCondition to every collider of a newly created skin instance and keeps each one
 * pointed at the current avatar description. Setting the same avatar again does nothing. Setting a
 * new one updates every condition already created, while conditions added later take whatever
 * avatar is set at that time.
 */
using System.Collections.Generic;
using GameClient.Player;
using UnityEngine;

namespace GameClient.Inventory.Loaders
{
    public class AvatarSkinAnimationLoader : SkinAnimationLoader
    {
        List<TeamEffectCondition> teamEffectConditions = new List<TeamEffectCondition>();
        private AvatarDescription avatarDescription;
        public void SetAvatar(AvatarDescription avatarDesc)
        {
            if (avatarDesc == avatarDescription)
            {
                return;
            }
            avatarDescription = avatarDesc;
            foreach (var teamEffectCondition in teamEffectConditions)
            {
                teamEffectCondition.avatarDescription = avatarDesc;
            }
        }

        protected override void SkinInstanceCreated()
        {
            var colliders = skinInstance.GetComponentsInChildren<Collider>();
            foreach (var col in colliders)
            {
                var teamEffectCondition = col.gameObject.AddComponent<TeamEffectCondition>();
                teamEffectCondition.avatarDescription = avatarDescription;
                teamEffectConditions.Add(teamEffectCondition);
            }
        }
    }
}
