/*
 * Tests whether every bit of a flag value is set in an enum value, treating both as int.
 */
using System;

namespace PrilaDex.JPK.ApplicationLayer.Helpers
{
    public static class EnumerationExtensions
    {
        public static bool Has<T>(this Enum type, T value)
        {
            try
            {
                // Unboxing works only for int-backed enums or ints; any other underlying type
                // throws, and the catch turns that into false. A flag of 0 always yields true.
                int flags = (int)(object)type;
                int flag = (int)(object)value;
                return (flags & flag) == flag;
            }
            catch
            {
                return false;
            }
        }
    }
}
