/*
 * Destroys a GameObject after a delay measured in real time, so Time.timeScale does not stretch
 * the delay. Awake runs inside AddComponent, which sets the start time before the delay is
 * assigned.
 */
using UnityEngine;

namespace GameClient {
    [ExecuteInEditMode]
    public class GameObjectRealTimeDestructor : MonoBehaviour {
        public static void Destroy(GameObject obj, float time) {
            GameObjectRealTimeDestructor d = obj.AddComponent<GameObjectRealTimeDestructor>();
            d.destroyTime = time;
        }

        float startTime;
        float destroyTime;
        bool destroyed = false;
        void Awake() {
            startTime = Time.realtimeSinceStartup;
        }

        void Update() {
            if(Time.realtimeSinceStartup - startTime >= destroyTime) {
                if(!destroyed) {
                    DestroyImmediate(gameObject);
                    destroyed = true;
                }
            }
        }
    }
}
