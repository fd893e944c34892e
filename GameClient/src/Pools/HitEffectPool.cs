using System.Collections.Generic;
using GameClient.Managers.Game;
using GameClient.Resources;
using UnityEngine;

namespace GameClient.Pools
{
    /// <summary>
    /// Lets code that holds only an avatar object reach its pool entry.
    /// </summary>
    public class AvatarPoolInfo : MonoBehaviour
    {
        public AvatarPool.AvatarItem avatarPoolItem;
    }

    /// <summary>
    /// Surface hit effects, pooled by effect name: each shown effect goes back to its pool after
    /// EffectManager.EffectLifeTime seconds.
    /// </summary>
    public class HitEffectPool
    {
        private class ShownEffect
        {
            public string effect;
            public GameObject gameObject;
            public float endTime;
        }

        private readonly Dictionary<string, Stack<GameObject>> free = new Dictionary<string, Stack<GameObject>>();
        private readonly List<ShownEffect> shown = new List<ShownEffect>();

        /// <summary>
        /// Shows the hit effect of a surface material at a point; materials without an effect show nothing.
        /// </summary>
        public void Emit(string materialName, Vector3 position, Quaternion rotation)
        {
            string effect;
            if (!EffectManager.HitParticleEffects.TryGetValue(materialName, out effect))
            {
                return;
            }

            Stack<GameObject> pool;
            if (!free.TryGetValue(effect, out pool))
            {
                free[effect] = pool = new Stack<GameObject>();
            }

            GameObject gameObject;
            if (pool.Count > 0)
            {
                gameObject = pool.Pop();
            }
            else
            {
                var prefab = UnityEngine.Resources.Load<GameObject>(ResourceUtility.GetPathForResource(effect, ResourceType.General, ResourceFormat.ParticlesEffect));
                if (prefab == null)
                {
                    return;
                }
                gameObject = Object.Instantiate(prefab);
            }

            gameObject.transform.SetPositionAndRotation(position, rotation);
            gameObject.SetActive(true);
            shown.Add(new ShownEffect { effect = effect, gameObject = gameObject, endTime = Time.time + EffectManager.EffectLifeTime });
        }

        public void FrameUpdate()
        {
            for (int i = shown.Count - 1; i >= 0; i--)
            {
                if (shown[i].endTime > Time.time)
                {
                    continue;
                }

                if (shown[i].gameObject != null)
                {
                    shown[i].gameObject.SetActive(false);
                    free[shown[i].effect].Push(shown[i].gameObject);
                }
                shown.RemoveAt(i);
            }
        }
    }
}
