using System;
using System.Collections.Generic; 
using GameClient.Network;
using Common;
using Common;

namespace GameClient.UI.MainMenu.Models.ExtractableItemsWindow {

	/// <summary>
	/// Extractable items panel model.
	/// </summary>
	public class ExtractableItemsPanelModel {

		#region Cache fields
		/// <summary>
		/// All extractors open condition info.
		/// </summary>
		private ExtractorOpenConditionInfo[] extractorsOpenConditionInfo;
		#endregion
		#region Interface
		/// <summary>
		/// Initializes a new instance of the <see cref="ExtractableItemsPanelModel"/> class.
		/// </summary>
		public ExtractableItemsPanelModel() {
			FillExtractorsOpenConditionInfo();
		}
		/// <summary>
		/// Fill extractor open condition info.
		/// </summary>
		private void FillExtractorsOpenConditionInfo() {
			// The array is indexed by extInfo.slot, so slots must fall within 0..Count-1; an
			// extractor with no bundle leaves its entry null.
			extractorsOpenConditionInfo = new ExtractorOpenConditionInfo[ItemsManager.Instance.ExtractorsInfo.Count];
			foreach(ExtractorInfo extInfo in ItemsManager.Instance.ExtractorsInfo) {
				List<BundleContent> bundlesContents = ItemsManager.Instance.GetBundleContentByItemId(extInfo.id);
				foreach(BundleContent bundleContent in bundlesContents) {
					List<BundleRequirement> bundlesRequirements = ItemsManager.Instance.GetBundleRequirementsByBundle(bundleContent.bundle);
					bool hasExpRequirement = false;
					int levelRequirement = 0;
					foreach(BundleRequirement bundleRequirement in bundlesRequirements) {
						if(bundleRequirement.item == ItemsManager.Instance.LevelId) {
							// The stored amount is one below the level that opens the slot; e.g.
							// amount 4 means level 5 opens it.
							levelRequirement = bundleRequirement.amount + 1;
						} else if(bundleRequirement.item == ItemsManager.Instance.ExperienceId) {
							hasExpRequirement = true;
						}
					}
					// Both a level and an experience requirement are needed for a level unlock; a
					// level-only bundle falls through to the price branch.
					if(hasExpRequirement && levelRequirement != 0) {	// Extractor we need open by level requirment
						extractorsOpenConditionInfo[extInfo.slot] = new ExtractorOpenConditionInfo{ level = levelRequirement };
						// The first level-unlock bundle wins; without a match, later bundles
						// overwrite the price entry, so the last bundle's price is kept.
						break;
					} else {	// Extractor we need buy (hard or soft currency)
						int hardCurrency = 0;
						int softCurrency = 0;
						ulong priceId = 0;
						List<PriceContent> priceContent = ItemsManager.Instance.GetPriceContentByBundleId(bundleContent.bundle);
						foreach(PriceContent prContent in priceContent) {
							if(prContent.currency == ItemsManager.Instance.HardCurrencyId) {
								hardCurrency = prContent.amount;
							}
							if(prContent.currency == ItemsManager.Instance.SoftCurrencyId) {
								softCurrency = prContent.amount;
							}
							// priceId takes the last price row seen, whatever its currency.
							priceId = prContent.price;
						}
						extractorsOpenConditionInfo[extInfo.slot] = new ExtractorOpenConditionInfo{ hardCurrency = hardCurrency, softCurrency = softCurrency, priceId = priceId };
					}
				}
			}
		}
		/// <summary>
		/// Gets the extractor open condition info.
		/// </summary>
		/// <returns>The extractor open condition info.</returns>
		public ExtractorOpenConditionInfo GetExtractorOpenConditionInfo(int index) {
			return this.extractorsOpenConditionInfo[index];
		}
		/// <summary>
		/// Gets the extractor possession.
		/// </summary>
		/// <value>The extractor possession.</value>
		public List<int> ExtractorPossession {
			get { return LobbyNet.instance.CurrentProfile.ExtractorPossessionsSlots; }
		}
		/// <summary>
		/// Determines whether the extractor is possessed the specified slotIndex.
		/// </summary>
		/// <returns><c>true</c> if the  extractor is possessed the specified slotIndex; otherwise, <c>false</c>.</returns>
		/// <param name="slotIndex">Extractor slot index.</param>
		public bool IsExtractorPossessed(int slotIndex) {
			if(ExtractorPossession == null) {
				return false;
			}
			return ExtractorPossession.Contains(slotIndex);
		}
		/// <summary>
		/// Gets the query extractors info.
		/// </summary>
		/// <value>The query extractors info.</value>
		public ActiveExtractor[] ExtractorsInfo {
			get { return LobbyNet.instance.CurrentProfile.QueryExtractorsInfo; }
		}
		/// <summary>
		/// Check for free extractor.
		/// </summary>
		/// <returns>The for free extractor.</returns>
		public bool CheckForFreeExtractor() {
			bool freeExtractorAvailable = false;
			foreach(int slot in LobbyNet.instance.CurrentProfile.ExtractorPossessionsSlots) {
				// A possessed slot with no active extractor counts as free.
				if(LobbyNet.instance.CurrentProfile.QueryExtractor(slot) == null) {
					freeExtractorAvailable = true;
					break;
				}
			}
			return freeExtractorAvailable;
		}
		#endregion
	}
}
