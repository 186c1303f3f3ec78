/*
 * Generic null-aware equality helpers. The same reference or two nulls count as equal, a single
 * null counts as unequal, and otherwise the first object's Equals decides.
 */
namespace IXVEVO.Fms.Common.Plugins
{
    public static class EqualityOperator
    {
        /// <summary>
        /// For a value type T, ReferenceEquals compares boxed copies, so the reference and null
        /// checks are false and Equals alone decides.
        /// </summary>
        public static bool Equal<T>(T obj1, T obj2)
        {
            if (ReferenceEquals(obj1, obj2))
            {
                return true;
            }

            if (ReferenceEquals(obj1, null) || ReferenceEquals(obj2, null))
            {
                return false;
            }

            return obj1.Equals(obj2);
        }

        public static bool NotEqual<T>(T obj1, T obj2)
        {
            if (ReferenceEquals(obj1, null) && ReferenceEquals(obj2, null))
            {
                return false;
            }

            // XOR is true when exactly one side is null. Both-null was already handled above.
            if (ReferenceEquals(obj1, null) ^ ReferenceEquals(obj2, null))
            {
                return true;
            }

            return !obj1.Equals(obj2);
        }
    }
}
