/*
 * Marker popup whose prefab is loaded from Resources at Prefabs/UI/MarkerAction.
 */
namespace GameClient.UI.MainMenu
{
    using UnityEngine;

    public class MarkerAction : PopupObject, IMarker
    {
        private const string PREFAB_PATH = "Prefabs/UI/MarkerAction";

        public ulong Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Returns null after logging a warning when no prefab exists at that path.
        /// </summary>
        protected override Transform DownloadPrefab()
        {
            Transform prefab = UnityEngine.Resources.Load<Transform>(PREFAB_PATH);

            if (prefab == null)
            {
                Debug.LogWarning("Can not download prefab at path: " + PREFAB_PATH);
            }

            return prefab;
        }
    }
}
