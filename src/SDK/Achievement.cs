/*
 * Holds an achievement asset's conditions; each condition checks completion against an SDK, and
 * the stat condition applies its comparator to the named stat's current value.
 */
using FullInspector;
using System;
using UnityEngine;

namespace SDK
{
	public class Achievement : BaseScriptableObject
	{
		[Serializable]
		class StatCondition : IAchievementCondition
		{
			[SerializeField]
			Comparator<int> comparator;
			[SerializeField]
			string stat;

			public bool IsCompleted(SDK sdk)
			{
				return comparator.IsMet(sdk.GetStat(stat));
			}

			public string GetStat()
			{
				return stat;
			}
		}

		public IAchievementCondition[] Conditions { get; private set; }

		public interface IAchievementCondition
		{
			bool IsCompleted(SDK sdk);
			string GetStat();
		}
	}
}
