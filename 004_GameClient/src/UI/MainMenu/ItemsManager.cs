using System;
using GameClient.Network;

namespace GameClient.UI.MainMenu
{
	/// <summary>
	/// The client's item catalogue, read from LobbyNet's item tables (the lobby fills them after login). It is
	/// initialised after Singleton, which creates LobbyNet.
	/// </summary>
	public class ItemsManager : IInitializator
	{
		public static ItemsManager Instance { get; private set; }

		private Common.ItemTables items;

		public ItemsManager()
		{
			Instance = this;
			SingletonManager.AddInitializator(this);
		}

		public void Initialize()
		{
			items = LobbyNet.instance.Items;
			MainCanvas.AddProgress(0.01f);
		}

		public Common.Item GetItemById(ulong id)
		{
			return items.item.GetCopy(id);
		}

		// The catalogue's items that stand for the currencies and the player's progress, found by name.
		public ulong HardCurrencyId { get { return ItemIdByName("hard_currency"); } }
		public ulong SoftCurrencyId { get { return ItemIdByName("soft_currency"); } }
		public ulong LevelId { get { return ItemIdByName("level"); } }
		public ulong ExperienceId { get { return ItemIdByName("experience"); } }

		/// <summary>
		/// Indexed by level: the experience that level starts at and the price that buys it. A level-up is a bundle
		/// that gives the level item; it requires the level before (its level amount) and the experience.
		/// Entry 0 and levels no bundle reaches stay zero.
		/// </summary>
		public LevelUpRequirementInfo[] LevelUpRequirements
		{
			get
			{
				ulong levelId = LevelId, experienceId = ExperienceId;
				var requirements = new LevelUpRequirementInfo[1];
				for (int i = 0; i < items.bundleContent.count; i++) {
					if (items.bundleContent.data[i].item != levelId) {
						continue;
					}
					ulong bundle = items.bundleContent.data[i].bundle;
					int level = -1, experience = -1;
					for (int j = 0; j < items.bundleRequirement.count; j++) {
						var requirement = items.bundleRequirement.data[j];
						if (requirement.bundle != bundle) {
							continue;
						}
						if (requirement.item == levelId) {
							level = requirement.amount + 1;
						} else if (requirement.item == experienceId) {
							experience = requirement.amount;
						}
					}
					if (level <= 0 || experience < 0) {
						continue;
					}
					if (level >= requirements.Length) {
						Array.Resize(ref requirements, level + 1);
					}
					requirements[level] = new LevelUpRequirementInfo {
						experienceRequirement = experience,
						priceId = items.price.First(p => p.bundle == bundle)
					};
				}
				return requirements;
			}
		}

		private ulong ItemIdByName(string name)
		{
			return items.item.First(i => i.name == name);
		}
	}

	public struct LevelUpRequirementInfo
	{
		public int experienceRequirement;
		public ulong priceId;
	}
}
