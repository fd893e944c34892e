/*
 * Shows a panel for a locked arsenal group. It lists that group's weapons with grayscale icons,
 * along with the tier name, the unlock cost, the upgrade point status and a buy button. Awake
 * binds the child objects, hooks the close button to Hide, and builds the icon manager. The pool's
 * first child is the template to clone, and the other children are added as ready entries. Show
 * fills the content first, then sets the animator's "ArsenalLockedGroup" flag and unselects the
 * arsenal toggles. Hide clears that flag. The animator is fetched from the application on first
 * use.
 */
using System.Collections.Generic;
using Common;
using GameClient.Network;
using GameClient.UI.MainMenu.Models.ArsenalWindow;
using GameClient.UI.MainMenu.Views;
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu.Views.Arsenal
{
    /// <summary>
    /// Показывает панель сверху от списка оружия, когда пользователь пытается выбрать 
    /// оружие, еще не откпленное на его уровне прокачки.
    /// </summary>
    public sealed class LockedGroupPanelView : MonoBehaviour
    {
        private class WeaponInfoObject : IPrefabButton
        {
            /// <summary>
            /// Loaded once in the static constructor and put on every weapon icon in this panel.
            /// </summary>
            public static Material GrayScaleMaterial { get; protected set; }

            static WeaponInfoObject()
            {
                GrayScaleMaterial = UnityEngine.Resources.Load<Material>("Materials/Grayscale");
            }

            public WeaponInfoObject(Transform objTransform)
            {
                Transform = objTransform;
                Icon = objTransform.FindChildComponent<DownloadableIcon>("Weapon*/WeaponImgFill*/WeaponImg*");
                IconImage = Icon.GetComponent<RawImage>();
            }

            public Transform Transform { get; private set; }
            public DownloadableIcon Icon { get; private set; }
            public RawImage IconImage { get; private set; }
            /// <summary>
            /// Entries bind no listeners, so there is nothing to release when they are hidden.
            /// </summary>
            public void OnPrefabHide()
            {
            }
        }

        private PrefabButtonsManager<WeaponInfoObject> prefabsManager;

        private Transform prefabsPoolTransform;
        private Transform contentTransform;
        private Button buyButton;
        private Text costLabel;
        private Animator animator;
        private Text infoLabel;
        private Button closeButton;
        private Text tierNameLabel;

        public void Show(int groupId)
        {
            // The content is filled before the animator flag is set, so the panel opens already
            // showing the requested group.
            FillInfo(groupId);

            // Show and Hide both fetch the animator when the cached field is null.
            if (animator == null)
            {
                animator = MainMenuApplication.Instance.GetComponent<Animator>();
            }
            animator.SetBool("ArsenalLockedGroup", true);

            MainMenuApplication.Instance.View.ArsenalView.UnselectToggles();
        }

        public void Hide()
        {
            if (animator == null)
            {
                animator = MainMenuApplication.Instance.GetComponent<Animator>();
            }
            animator.SetBool("ArsenalLockedGroup", false);
        }

        private void Awake()
        {
            BindGameObjects();
            BindInteractiveObjects();

            InitPrefabsManager();
            FillPrefabsManager();
        }

        /// <summary>
        /// Загружает основные игровые объекты для последующей работы с ними. 
        /// </summary>
        private void BindGameObjects()
        {
            prefabsPoolTransform = transform.FindChild("Window*/WeapopnsScrollView*/PrefabsPool*");
            contentTransform = transform.FindChild("Window*/WeapopnsScrollView*/Content*");
            buyButton = transform.FindChildComponent<Button>("Window*/BuyButton*");
            costLabel = transform.FindChildComponent<Text>("Window*/TextContainer*/CostText*");
            infoLabel = transform.FindChildComponent<Text>("Window*/LockedImage*/Text*");
            closeButton = transform.FindChildComponent<Button>("Window*/CloseButton*");
            tierNameLabel = transform.FindChildComponent<Text>("Window*/ItemName*");
        }

        private void BindInteractiveObjects()
        {
            // The close button only runs Hide, which clears the animator flag.
            closeButton.onClick.AddListener(Hide);
        }

        /// <summary>
        /// Создает менеджер для эффективной пометки ненужных объектов и переиспользования их при необходимости.
        /// </summary>
        private void InitPrefabsManager()
        {
            var prefab = prefabsPoolTransform.GetChild(0).gameObject;

            System.Func<WeaponInfoObject> constructor = () => new WeaponInfoObject(Object.Instantiate(prefab).transform);
            prefabsManager = new PrefabButtonsManager<WeaponInfoObject>(prefabsPoolTransform, constructor);
        }

        /// <summary>
        /// Добавляет остальные объекты из контейнера пула в менеджер.
        /// </summary>
        private void FillPrefabsManager()
        {
            // Starts at 1 because child 0 is the template used by the manager's constructor.
            for (int i = 1; i < prefabsPoolTransform.childCount; ++i)
            {
                prefabsManager.AddItemIntoPool(new WeaponInfoObject(prefabsPoolTransform.GetChild(i)));
            }
        }

        /// <summary>
        /// Заполняет информацию о заблокированной группе оружия перед показом панели.
        /// </summary>
        /// <param name="arsenalGroupId"></param>
        private void FillInfo(int arsenalGroupId)
        {
            WeaponListModel model = MainMenuApplication.Instance.Model.ArsenalPanelModel.WeaponsListModel;
            Dictionary<int, WeaponListModel.ArsenalGroupOpenRequirement> groupsRequirements = model.GroupsRequirements;
            
            // Returns the previous group's icons before adding this group's weapons.
            prefabsManager.HideAll();

            foreach (var item in model.AllWeapons)
            {
                if (item.ArsenalGroup == arsenalGroupId)
                    AddWeapon(item);
            }

            // Buying is possible only up to one group past the user's current group. With
            // UsersArsenalGroup 2, groups up to 3 can be bought and group 4 cannot.
            buyButton.interactable = arsenalGroupId <= model.UsersArsenalGroup + 1;
            // Listeners are removed before adding so that repeated Show calls do not stack
            // handlers. The handler added takes no group id.
            buyButton.onClick.RemoveAllListeners();
            buyButton.onClick.AddListener(MainMenuApplication.Instance.Controller.ArsenalController.WeaponsWindowController
                .OnGroupBuyClick);
            
            // The title is the localized "Tier" word followed by the group id.
            tierNameLabel.text = string.Format("{0} {1}", LocalizationManager.instance.GetLocalizedValue("Tier"), 
                arsenalGroupId.ToString());

            // Without requirements for the group, a warning is logged and the cost and info texts
            // keep what they showed before.
            if (groupsRequirements.ContainsKey(arsenalGroupId))
            {
                costLabel.text = groupsRequirements[arsenalGroupId].currencyAmount.ToString();

                SetInfoText(groupsRequirements[arsenalGroupId].upgradePoints,
                    MainMenuApplication.Instance.Model.UserInfoModel.UpgradePoints);
            }
            else
            {
                ClientMonitor.logger.Warning(Common.Debug.LogTag.UI, 
                    "Requirements for arsenal group with id " + arsenalGroupId + " doesn't exist");
            }
        }

        private void AddWeapon(EquipItemInfo item)
        {
            // Takes a pooled or newly cloned entry and moves it under the visible content, keeping
            // local layout values.
            var prefab = prefabsManager.Take();
            prefab.Transform.SetParent(contentTransform, false);

            prefab.Icon.DownloadIcon(item);

            // Every icon here is grayscale because the whole group is locked.
            prefab.IconImage.material = WeaponInfoObject.GrayScaleMaterial;
        }

        // Устанавливает текст состояния открытия группы.
        void SetInfoText(int upgradePointsRequirement, int usersUpgradePoints)
        {
            // Formats the localized "LockedTierComment" string with the required upgrade points
            // and the user's current points.
            infoLabel.text = string.Format(LocalizationManager.instance.GetLocalizedValue("LockedTierComment"),
                upgradePointsRequirement, usersUpgradePoints);
        }
    }
}
