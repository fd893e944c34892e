/*
 * Turns an item name into worn clothing. When the name changes, ItemNameChanged reads the clothes
 * description, loads the model it names and skins copies of its meshes onto the child "Skin"
 * transform, then swaps them in for the earlier pieces. The loaded model instance serves only as a
 * source and is destroyed at once. OnDestroy clears the worn pieces through DestroyClothes.
 */
using Common.Debug;
using GameClient.Inventory.Clothes;
using GameClient.Resources;
using UnityEngine;

namespace GameClient.Inventory.Loaders
{
    /// <summary>
    /// Loads a piece of clothing from its clothes description and skins its meshes onto the
    /// character's "Skin" object.
    /// </summary>
    public class ThirdPersonClothesLoader : ClothesLoader
    {
        protected override void OnDestroy()
        {
            DestroyClothes();
            base.OnDestroy();
        }

        protected override void ItemNameChanged()
        {
            var textAsset = UnityEngine.Resources.Load<TextAsset>(ResourceUtility.GetPathForResource(GetResourceName(), ResourceType.Clothes, ResourceFormat.Description));
            var description = textAsset == null ? null : Common.Utility.DeserializeCustomObject<ClothesDescription>(textAsset.bytes, ClothesDescription.ExtraTypes);
            // A missing asset, an unreadable description or an empty model name all stop here, and
            // any clothes already worn stay on.
            if (description == null || string.IsNullOrEmpty(description.clothesModel))
            {
                ClientMonitor.logger.Fatal(LogTag.Resources, "failed to load description " + GetResourceName());
                return;
            }

            var model = UnityEngine.Resources.Load(ResourceUtility.GetPathForResource(description.clothesModel, ResourceType.Clothes, ResourceFormat.Model));
            var skin = transform.Find("Skin");
            if (model == null || skin == null)
            {
                ClientMonitor.logger.Fatal(LogTag.Client, "Could not instantiate clothes model! File: \"" + description.clothesModel);
                return;
            }

            var source = Instantiate(model) as GameObject;
            var results = SkinnedMeshTools.AddSkinnedMeshTo(source, skin);
            Destroy(source);
            // Old pieces are removed only after the new ones exist, so a load that fails earlier
            // keeps the previous look.
            DestroyClothes();
            Clothes = results.ToArray();
            ClothesCreated();
        }

        private void DestroyClothes()
        {
            if (Clothes == null)
            {
                return;
            }

            foreach (var item in Clothes)
            {
                if (item != null)
                {
                    Destroy(item);
                }
            }
            // Clearing the array makes a second call a no-op, for example OnDestroy after a load
            // has already cleared the pieces.
            Clothes = null;
            ClothesDestroyed();
        }
    }
}
