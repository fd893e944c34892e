namespace GameClient.UI.MainMenu.Controllers.Arsenal
{
    public sealed partial class LeaseItemsController
    {
        /// <summary>Equips a leased item that has just been taken.</summary>
        public void OnEquipButtonClick(EquipItemPossession item)
        {
            MainMenuApplication.Instance.Controller.ArsenalController.RequestEquip(item);
        }
    }
}
