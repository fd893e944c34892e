/*
 * Holds client settings as instance fields with built-in defaults, such as download retries,
 * content and logger addresses, analytics and ads keys, and the lobby host and port. Constants
 * cover resource and prefab object names, the default loadout, item and price ids, and limits.
 * GetDefault returns an instance that has only these initializer values.
 */
using System;
using UnityEngine;

namespace GameClient.Storage
{
    public class Config
    {
        /// <summary>
        /// Number of download attempts allowed before giving up.
        /// </summary>
        public int maxDownloadingTryCount = 5;

        public string resourceUrl = "http://localhost:8080/content_android/";

        public string MixpanelToken = "YOUR_MIXPANEL_TOKEN";
        public string MixpanelUrl = Analytics.MixpanelAnalytics.apiURL;

        public string DevToDevAppId = "YOUR_DEVTODEV_APP_ID";
        public string DevToDevSecretKey = "YOUR_DEVTODEV_SECRET_KEY";

        public string lobbyAddress = "127.0.0.1";
        /// <summary>
        /// Lobby port, used together with lobbyAddress.
        /// </summary>
        public int lobbyPort = 4000;

        public string autoserverProxy = "localhost";

        public string tranquility = "";

        public string unityAdsGameId = "YOUR_UNITY_ADS_GAME_ID";

        public string loggerControlConfigUrl = "http://localhost:8080/logger_control.config";

        public int vkAppId = 6067521;
        public int vkAppGroupId = 148424850;

        public const string ConfigResourceName = "Config";

        // object names from prefabs from bundles
        public const string MainLevelName = "Main";

        public const string MainMenuGuiSceneName = "MainMenu";

        public const string SkinObjectName = "Skin";
        public const string QteCameraDummyObjectName = "cameraRootDummy";
        public const string QteKnifeDummyObjectName = "knifeRootDummy";
        /// <summary>
        /// AvatarPool looks up this child name to find the root for hand items.
        /// </summary>
        public const string ItemDummyObjectName = "itemDummy";

        public const string WeaponObjectName = "Weapon";
        public const string ItemObjectName = "Item";
        public const string HandsObjectName = "Hands";

        public const string DefaultWeapon = "mp5";
        /// <summary>
        /// DefaultBody and DefaultPants are declared below but are const, so their values are fixed
        /// at compile time and the array still holds both names.
        /// </summary>
        public static readonly string[] DefaultClothes =
        {
            DefaultBody,
            DefaultPants
        };

        public const string DefaultBody = "mcset_tribalwarrior_torso";
        public const string DefaultPants = "mcset_tribalwarrior_legs";

        public static readonly Type[] ExtraTypes = { typeof (Config) };

        public const ulong MP5_UPGRADE_ALTERNATIVE_PRICE_ID = 4000230017UL;
        public const ulong TUTOR_CLOTHES_TO_BUY_ID = 2000200194UL;
        public const ulong TUTOR_CLOTHES_ALTERNATIVE_PRICE_ID = 4000230013UL;
        public const string AWARD_CATEGORY_NAME = "menu_tutor_award";

        /// <summary>
        /// Upper limit on quest slots.
        /// </summary>
        public const int QUEST_SLOTS_MAX_COUNT = 3;
        public const int VkGamesGroupdId = 78616012;

        /// <summary>
        /// Every call builds a new instance, so changing one returned Config does not affect the
        /// others.
        /// </summary>
        public static Config GetDefault()
        {
            var config = new Config();

            return config;
        }
    }
}
