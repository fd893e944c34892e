/*
 * Single-method lifecycle contracts for initialize, late initialize, post initialize, destroy and
 * update, each implemented separately.
 */
using UnityEngine;

namespace GameClient
{
	public interface IInitializator
	{
		void Initialize();
	}

	public interface ILateInitializator
	{
		void LateInitialize();
	}

	public interface IPostInitializator
	{
		void PostInitialize();
	}

	public interface IDestructor
	{
		void Destroy();
	}

	public interface IUpdater
	{
		void Update();
	}
}
