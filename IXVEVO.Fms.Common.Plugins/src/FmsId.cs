/*
 * Abstract base for integer ids whose equality, hash code and text all come from Value. Equals
 * goes through OperatorEqual, so any two FmsId instances match when their Values match, even if
 * their derived types differ. Protected static helpers let derived classes compare with the same
 * null handling.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace IXVEVO.Fms.Common.Plugins
{
    /// <summary>
    /// An integer id; the int counterpart of <see cref="FmsDecimalId"/>. Ids compare by value.
    /// </summary>
    [DebuggerDisplay("{Value}")]
    public abstract class FmsId
    {
        protected FmsId()
        {
        }

        protected FmsId(int id)
        {
            this.Value = id;
        }

        public int Value { get; set; }

        public override String ToString()
        {
            // Invariant culture keeps the text the same on every machine, e.g. -5 stays "-5".
            return this.Value.ToString(CultureInfo.InvariantCulture);
        }

        public override Boolean Equals(Object obj)
        {
            return OperatorEqual(this, obj as FmsId);
        }

        public override int GetHashCode()
        {
            return this.Value.GetHashCode();
        }

        protected static bool OperatorEqual(FmsId id1, FmsId id2)
        {
            // Also covers both being null.
            if (ReferenceEquals(id1, id2))
            {
                return true;
            }

            // Here exactly one side is null, so they differ.
            if (ReferenceEquals(id1, null) || ReferenceEquals(id2, null))
            {
                return false;
            }

            return id1.Value == id2.Value;
        }

        protected static bool OperatorNotEqual(FmsId id1, FmsId id2)
        {
            return !OperatorEqual(id1, id2);
        }
    }
}
