/*
 * Clothes data naming a model, with an ExtraTypes list containing this class.
 */
using System;

namespace GameClient.Inventory.Clothes
{
    public class ClothesDescription
    {
        public string clothesModel = "";

        public static readonly Type[] ExtraTypes = {typeof(ClothesDescription)};
    }
}
