/*
 * Abstract base for ids that hold a decimal. Instances compare by value, print with the invariant
 * culture, and give derived types protected helpers for building their == and != operators.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace IXVEVO.Fms.Common.Plugins
{
    [DebuggerDisplay("{Value}")]
    public abstract class FmsDecimalId
    {
        private decimal id;

        protected FmsDecimalId()
        {
        }

        protected FmsDecimalId(decimal id)
        {
            this.id = id;
        }

        public decimal Value
        {
            get { return this.id; }
            set { this.id = value; }
        }

        /// <summary>
        /// The invariant culture fixes the separator as a dot whatever the thread culture, so 12.5
        /// always prints as "12.5".
        /// </summary>
        public override String ToString()
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A non-FmsDecimalId object becomes null and compares false. Only the id field is checked,
        /// so two different derived types with the same value compare equal.
        /// </summary>
        public override Boolean Equals(Object obj)
        {
            FmsDecimalId fmsId = obj as FmsDecimalId;

            return this.Equals(fmsId);
        }

        public Boolean Equals(FmsDecimalId fmsId)
        {
            if (ReferenceEquals(null, fmsId))
            {
                return false;
            }

            if (ReferenceEquals(this, fmsId))
            {
                return true;
            }

            // Decimal comparison is numeric, so 1.0m and 1.00m are equal here even though ToString
            // prints them differently.
            if (this.id != fmsId.id)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return id.GetHashCode();
        }

        /// <summary>
        /// Checking references first makes two nulls equal without calling Equals. After that, one
        /// null gives false before Equals could be called on it.
        /// </summary>
        protected static bool OperatorEqual(FmsDecimalId id1, FmsDecimalId id2)
        {
            if (ReferenceEquals(id1, id2))
            {
                return true;
            }

            if (ReferenceEquals(id1, null) || ReferenceEquals(id2, null))
            {
                return false;
            }

            return id1.Equals(id2);
        }

        protected static bool OperatorNotEqual(FmsDecimalId id1, FmsDecimalId id2)
        {
            if (ReferenceEquals(id1, null) && ReferenceEquals(id2, null))
            {
                return false;
            }

            if (ReferenceEquals(id1, null) ^ ReferenceEquals(id2, null))
            {
                return true;
            }

            return !(id1.Equals(id2));
        }
    }
}
