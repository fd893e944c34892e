using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient
{
    /// <summary>
    /// Helpers for objects, animators and layers of the client's models.
    /// </summary>
    public static class Utility
    {
        public static Transform FindChildRecursively(Transform transform, string name)
        {
            return transform.FindChildRecursively(name);
        }

        /// <summary>
        /// Components of type T on the transform and all its children, inactive ones included.
        /// </summary>
        public static T[] FindObjectsOfType<T>(Transform transform)
        {
            return transform.GetComponentsInChildren<T>(true);
        }

        public static bool ContainsParameter(Animator animator, string name)
        {
            foreach (var parameter in animator.parameters)
            {
                if (parameter.name == name)
                {
                    return true;
                }
            }
            return false;
        }

        public static void SetLayerRecursively(GameObject gameObject, int layer)
        {
            gameObject.layer = layer;
            foreach (Transform child in gameObject.transform)
            {
                SetLayerRecursively(child.gameObject, layer);
            }
        }

        /// <summary>
        /// Cross-fades to a state unless the layer is already in it or going to it.
        /// </summary>
        public static void CrossFadeAnimationOnce(Animator animator, int stateHash, float duration, int layer, float normalizedTimeOffset = 0f)
        {
            if (animator.GetCurrentAnimatorStateInfo(layer).shortNameHash == stateHash
                || (animator.IsInTransition(layer) && animator.GetNextAnimatorStateInfo(layer).shortNameHash == stateHash))
            {
                return;
            }
            animator.CrossFade(stateHash, duration, layer, normalizedTimeOffset);
        }
    }

    public static class SkinnedMeshTools
    {
        /// <summary>
        /// Moves copies of the source's skinned meshes under root, one object per mesh, and returns them.
        /// </summary>
        public static List<GameObject> AddSkinnedMeshTo(GameObject source, Transform root)
        {
            var results = new List<GameObject>();
            foreach (var renderer in source.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                var gameObject = new GameObject(renderer.name);
                gameObject.layer = root.gameObject.layer;
                gameObject.transform.SetParent(root, false);
                var copy = gameObject.AddComponent<SkinnedMeshRenderer>();
                copy.material = renderer.material;
                copy.enabled = renderer.enabled;
                results.Add(gameObject);
            }
            return results;
        }
    }

    public static class UiExtensions
    {
        /// <summary>
        /// The first object of that name below the transform, depth first.
        /// </summary>
        public static Transform FindChildRecursively(this Transform transform, string name)
        {
            foreach (Transform child in transform)
            {
                if (child.name == name)
                {
                    return child;
                }
                var found = child.FindChildRecursively(name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// The component of type T on the object at a path below the transform; the path may start
        /// at any depth and each of its names may hold '*' for any characters.
        /// </summary>
        public static T FindChildComponent<T>(this Transform transform, string path)
        {
            var child = FindAnywhere(transform, path.Split('/'));
            return child == null ? default(T) : child.GetComponent<T>();
        }

        public static GameObject FindChildObject(this Transform transform, string path)
        {
            var child = FindAnywhere(transform, path.Split('/'));
            return child == null ? null : child.gameObject;
        }

        public static void SwapSprites(this Image image, Image other)
        {
            var sprite = image.sprite;
            image.sprite = other.sprite;
            other.sprite = sprite;
        }

        private static Transform FindAnywhere(Transform transform, string[] names)
        {
            var found = FindPath(transform, names, 0);
            foreach (Transform child in transform)
            {
                if (found != null)
                {
                    break;
                }
                found = FindAnywhere(child, names);
            }
            return found;
        }

        private static Transform FindPath(Transform transform, string[] names, int index)
        {
            if (index == names.Length)
            {
                return transform;
            }
            var pattern = "^" + Regex.Escape(names[index]).Replace("\\*", ".*") + "$";
            foreach (Transform child in transform)
            {
                if (Regex.IsMatch(child.name, pattern))
                {
                    var found = FindPath(child, names, index + 1);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }
    }
}
