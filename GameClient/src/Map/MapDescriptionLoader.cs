using UnityEngine.SceneManagement;

namespace GameClient.Map
{
    /// <summary>
    /// The description of the map being played: the localized text keyed by the scene name and
    /// "_description", as the match search screen shows it. Null until the texts are loaded.
    /// </summary>
    public static class MapDescriptionLoader
    {
        public static string GetDescriptionText()
        {
            if (LocalizationManager.instance == null)
            {
                return null;
            }

            return LocalizationManager.instance.GetLocalizedValue(SceneManager.GetActiveScene().name + "_description");
        }
    }
}
