/*
 * Holds one of three play strictness modes, excuse, standard and ultimate, in two flags, NoSloppy
 * and Uproot. Each mode property reads its mode from the flags and, when set to true, overwrites
 * both flags. IntValue gives the same choice as 0, 1 or 2, and equality and hashing compare only
 * that number.
 */
using System;

namespace MSU
{
    /// <summary>
    /// パネルの難しさを扱う
    /// </summary>
    public class Strictness : IEquatable<Strictness>
    {
        // excuse - hint mode
        // standard - single standard
        // ultimate - single ultimate
        private const int INT_VALUE_EXCUSE = 0;
        private const int INT_VALUE_STANDARD = 1;
        private const int INT_VALUE_ULTIMATE = 2;

        /// <summary>
        /// 間違えたら終了
        /// </summary>
        public bool NoSloppy { get; private set; } = false;

        /// <summary>
        /// Presuming Safefor Non-Visualmineincluded
        /// </summary>
        public bool Uproot { get; private set; } = false;

        /// <summary>
        /// Setting any mode property to false is ignored; only true switches modes, so clearing one
        /// mode never selects another.
        /// </summary>
        public bool Excuse
        {
            get => !NoSloppy;
            set
            {
                if (!value)
                {
                    return;
                }

                Uproot = false;
                NoSloppy = false;
            }
        }

        public bool Standard
        {
            get => !Uproot && NoSloppy;
            set
            {
                if (!value)
                {
                    return;
                }

                Uproot = false;
                NoSloppy = true;
            }
        }

        public bool Ultimate
        {
            get => Uproot;
            set
            {
                if (!value)
                {
                    return;
                }

                Uproot = true;
                NoSloppy = true;
            }
        }

        public int IntValue
        {
            // No setter leaves Uproot true while NoSloppy is false, so each reachable flag pair
            // maps to exactly one of the three numbers.
            get => Standard ? INT_VALUE_STANDARD : Ultimate ? INT_VALUE_ULTIMATE : INT_VALUE_EXCUSE;
            set
            {
                // Any number other than 1 or 2, such as -1 or 5, clears both flags and so selects
                // excuse.
                NoSloppy = value == INT_VALUE_STANDARD || value == INT_VALUE_ULTIMATE;
                Uproot = value == INT_VALUE_ULTIMATE;
            }
        }

        public string Text => Standard ? "Standard" : Ultimate ? "Ultimate" : "Excuse";

        public Strictness()
        {
            NoSloppy = false;
            Uproot = false;
        }

        #region IEquatable<Strictness>

        public override bool Equals(object obj)
        {
            return Equals(obj as Strictness);
        }

        /// <summary>
        /// Two distinct instances are equal whenever their IntValue matches.
        /// </summary>
        public bool Equals(Strictness strictness)
        {
            if (strictness == null)
            {
                return false;
            }

            if (ReferenceEquals(this, strictness))
            {
                return true;
            }

            if (GetType() != strictness.GetType())
            {
                return false;
            }

            return strictness.IntValue == IntValue;
        }

        public override int GetHashCode()
        {
            return IntValue.GetHashCode();
        }

        /// <summary>
        /// Two null references compare equal through ReferenceEquals; a single null side gives
        /// false.
        /// </summary>
        public static bool operator ==(Strictness left, Strictness right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if ((left is null) || (right is null))
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(Strictness left, Strictness right) => !(right == left);

        #endregion
    }
}
