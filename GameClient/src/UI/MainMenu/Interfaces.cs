/*
 * Mediator contracts generic over the exchanged info type, where Send also passes the sending
 * colleague, plus contracts for owned item ids and amounts, chest contents, reference setup and
 * prefab buttons.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameClient.UI.MainMenu
{
	public interface IMediator<ExchangedInfoTypeT>
	{
		void Send(ExchangedInfoTypeT info, IColleague<ExchangedInfoTypeT> sender);
	}

	public interface IColleague<ExchangedInfoTypeT>
	{
		void Notify(ExchangedInfoTypeT info);
	}

	public interface IItemPossession
	{
		ulong PossessionId { get; }
		int Amount { get; }
	}

	public interface IChestItemInfo
	{
		List<RandomItemPossession> InsideContent { get; }
	}

	public interface IReferencingObject
	{
		void InitReferences();
	}

	public interface IPrefabButton
	{
		Transform Transform { get; }
		void OnPrefabHide();
	}
}
