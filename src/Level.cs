/*
 * Holds a three-way difficulty choice as two flags, at most one of them true. The Easy, Hard and
 * NoAdjustment setters only act when given true; assigning false is ignored, so changing the level
 * means setting another option to true. Equality and hashing compare the two flags.
 */
using System;

namespace MSU
{
	public class Level : IEquatable<Level>
	{
		// IntValue
		private const int INT_VALUE_EASY = 0; // IsEasy
		private const int INT_VALUE_HARD = 1; // IsHard
		private const int INT_VALUE_NO_ADJUSTMENT = 2; // NOT (IsEasy OR IsHard)
		private bool IsEasy, IsHard;
		public bool Easy { get => IsEasy; set { if(!value) return; IsEasy = true; IsHard = false; } }
		public bool Hard { get => IsHard; set { if(!value) return; IsEasy = false; IsHard = true; } }
		public bool NoAdjustment { get => (!IsEasy) && (!IsHard); set { if(!value) return; IsEasy = false; IsHard = false; } }
		public int IntValue
		{
			get => IsEasy ? INT_VALUE_EASY : IsHard ? INT_VALUE_HARD : INT_VALUE_NO_ADJUSTMENT;
			// Any number other than 0 or 1 clears both flags. For example, 5 reads back as 2.
			set { IsEasy = value == INT_VALUE_EASY; IsHard = value == INT_VALUE_HARD; }
		}
		public string Text
		{
			get => IsEasy ? "Easy" : IsHard ? "Hard" : "No Adjustment";
		}

		public Level()
		{
			IsEasy = false;
			IsHard = false;
		}

		#region Equals & HashCode
		public override bool Equals(object obj)
		{ return Equals(obj as Level); }
		public bool Equals(Level level)
		{
			if(level == null) return false;
			if(ReferenceEquals(this, level)) return true;
			if(GetType() != level.GetType()) return false;
			return level.Easy == Easy && Hard == level.Hard;
		}

		public override int GetHashCode()
		{ return (IsEasy, IsHard).GetHashCode(); }
		#endregion

		#region Operators
		public static bool operator ==(Level levelL, Level levelR)
		{
			if(ReferenceEquals(levelL, levelR)) return true;
			if(levelL is null || levelR is null) return false;
			return levelL.Equals(levelR);
		}
		public static bool operator !=(Level levelL, Level levelR)
		{ return !(levelL == levelR); }
		#endregion
	}
}
