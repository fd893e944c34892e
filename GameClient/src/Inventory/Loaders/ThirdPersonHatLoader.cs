/*
 * Loads a clothes description for the current item name and attaches the described model to the
 * avatar's head bone as the only clothes object. The description is deserialized from a Resources
 * text asset. Load then instantiates the model, parents it, destroys any previous clothes, records
 * the new instance in Clothes and signals ClothesCreated. Each load failure is logged as fatal and
 * leaves the current clothes in place; OnDestroy destroys them.
 */
using GameClient.Inventory.Clothes;
using GameClient.Resources;
using UnityEngine;
using Common.Debug;
using GameClient.Managers.Game;

namespace GameClient.Inventory.Loaders
{
    public class ThirdPersonHatLoader : ClothesLoader
    {
        #region Fields
        public bool delayed = false;
        protected ClothesDescription currentDescription = null;
        #endregion

        #region Private methods
        private Transform GetSkinTransform()
        {
            return transform.Find("Skin");
        }
        #endregion

        #region Unity methods
        protected override void OnDestroy()
        {
            DestroyClothes();
            base.OnDestroy();
        }
        #endregion

        protected override void ItemNameChanged()
        {
            var textAsset = UnityEngine.Resources.Load<TextAsset>(ResourceUtility.GetPathForResource(GetResourceName(), ResourceType.Clothes, ResourceFormat.Description));
            if (textAsset == null)
            {
                ClientMonitor.logger.Fatal(LogTag.Resources, "failed to load description " + GetResourceName());
                return;
            }
            // A failed deserialize leaves currentDescription null until the next name change.
            currentDescription = Common.Utility.DeserializeCustomObject<ClothesDescription>(textAsset.bytes, ClothesDescription.ExtraTypes);
            if (currentDescription == null)
            {
                var message = "Could not deserialize ClothesDescription from file: \"" + GetResourceName() + "\". Use \"Weapon Model Exporter\" for building valid ClothesDescription!";
                ClientMonitor.logger.Fatal(LogTag.Client, message);
                return;
            }

            Load();
        }

        /// <summary>
        /// Destroys each non-null clothes object, then clears Clothes and signals ClothesDestroyed.
        /// It does nothing when Clothes is already null, so the signal fires once per created set.
        /// </summary>
        private void DestroyClothes()
        {
            if (Clothes != null)
            {
                foreach (var item in Clothes)
                {
                    if (item != null)
                    {
                        Object.Destroy(item);
                    }
                }
                Clothes = null;
                ClothesDestroyed();
            }
        }

        private void Load()
        {
            if (string.IsNullOrEmpty(currentDescription.clothesModel))
            {
                var message = "Could not find clothes model name in ClothesDescription! File: \"" + GetResourceName() + "\". Use \"Clothes Exporter\" for building valid ClothesDescription!";
                ClientMonitor.logger.Fatal(LogTag.Client, message);
                return;
            }
            var clothesModel = UnityEngine.Resources.Load(ResourceUtility.GetPathForResource(currentDescription.clothesModel, ResourceType.Clothes, ResourceFormat.Model));
            if (clothesModel == null)
            {
                var message = "Could not instantiate clothes model! File: \"" + currentDescription.clothesModel;
                ClientMonitor.logger.Fatal(LogTag.Client, message);
                return;
            }
            var clothesInstance = Instantiate(clothesModel) as GameObject;
            // Passing false to SetParent keeps the model's local transform, so it sits relative to
            // the head bone.
            clothesInstance.transform.SetParent(Utility.FindChildRecursively(transform, AvatarManager.AvatarHeadBonePath), false);
            // Old clothes are destroyed only after the new model has been created, so every
            // failure path above keeps them.
            DestroyClothes();
            Clothes = new GameObject[] { clothesInstance };
            ClothesCreated();
        }

        protected virtual Transform GetRootTransform()
        {
            return GetSkinTransform();
        }
    }
}
