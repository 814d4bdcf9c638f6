/*
 * Gives value objects equality by content rather than by reference. A subclass lists its
 * significant values in GetEqualityAttributes. Equals compares those lists in order, and
 * GetHashCode folds the same values into a single number.
 */
using System.Collections.Generic;
using System.Linq;

namespace ReplicationUtilite.DomainLayer
{
    public abstract class ValueObject<T> where T : ValueObject<T>
    {
        protected abstract IEnumerable<object> GetEqualityAttributes();

        public override bool Equals(object obj)
        {
            return Equals(obj as T);
        }

        protected bool Equals(T other)
        {
            if (other == null) return false;
            return GetEqualityAttributes().SequenceEqual(other.GetEqualityAttributes());
        }

        public override int GetHashCode()
        {
            const int hashcodeConstant = 17;
            unchecked
            {
                // Starts at 17 and, for each value, multiplies by 31 and adds its hash, with null
                // counting as 0. For values (a, b) the result is (17*31 + h(a))*31 + h(b). With no
                // values the result is 17, and overflow wraps instead of throwing.
                return GetEqualityAttributes().Aggregate(hashcodeConstant, (current, obj) =>
                    (current*31) + (obj != null ? obj.GetHashCode() : 0));
            }
        }

        public static bool operator ==(ValueObject<T> a, ValueObject<T> b)
        {
            // Calls the static object.Equals: two nulls are equal, a single null is not, and
            // otherwise the virtual Equals compares the attribute lists.
            return Equals(a, b);
        }

        public static bool operator !=(ValueObject<T> a, ValueObject<T> b)
        {
            return !(a == b);
        }
    }
}
