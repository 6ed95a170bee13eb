/*
 * Serialized asset holding one achievement's configuration; its public fields back the
 * IAchievementParams properties, with the stat type defaulting to Integer and title and
 * description always null.
 */
using UnityEngine;

namespace pellavel.social.unity
{
	public class Achievement : ScriptableObject, IAchievementParams
	{
		public string _AchievementID;
		public double _AchievementValue;
		public AchievementStatType _StatType = AchievementStatType.Integer;
		public string _StatID;

		public string id 
		{
			get { return _AchievementID;  }
		}
		public double value 
		{
			get { return _AchievementValue;  }
		}
		public AchievementStatType statType 
		{
			get { return _StatType; } 
		}
		public string statID 
		{
			get { return _StatID; }
		}

		public string title
		{
			get { return null; }
		}

		public string description
		{
			get { return null; }
		}

	}
}
