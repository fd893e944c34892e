/*
 * Keeps the upgrade materials of the signed-in account, copied from LobbyNet's possession table
 * when the model is created and on each RefreshUserInfo call. Between refreshes the list does not
 * change.
 */
using System.Collections.Generic;
using GameClient.Network;

namespace GameClient.UI.MainMenu.Models.ArsenalWindow
{
	/// <summary>The materials store: the upgrade materials the account owns, and the one chosen.</summary>
	public class StorePanelModel
	{
		public CraftMaterial TargetItem { get; set; }

		public List<MaterialPossession> MaterialPossessions { get; private set; }

		public StorePanelModel()
		{
			MaterialPossessions = new List<MaterialPossession>();
			RefreshUserInfo();
		}

		public void RefreshUserInfo()
		{
			// The list is rebuilt from scratch. Each possession row is added on its own, so an
			// item held in several rows appears several times.
			MaterialPossessions.Clear();
			ulong account = LobbyNet.instance.CurrentProfile.UserId;
			var possession = LobbyNet.instance.Users.possession;
			for (int i = 0; i < possession.count; i++)
			{
				var row = possession.data[i];
				if (row.account == account && ItemsManager.Instance.IsMaterial(row.item))
				{
					MaterialPossessions.Add(new MaterialPossession { Id = row.item, PossessionId = possession.ids[i], Amount = row.amount });
				}
			}
		}

		public MaterialPossession FindMaterialPossession(ulong id)
		{
			// Returns the first entry with that item id.
			return MaterialPossessions.Find(possession => possession.Id == id);
		}
	}
}
