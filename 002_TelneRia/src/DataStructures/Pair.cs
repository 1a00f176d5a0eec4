/*
 * Holds two values of possibly different types, fixed at construction as read-only First and
 * Second.
 */
namespace Telneria.DataStructures
{
    /// <summary>Two values that go together.</summary>
    public class Pair<T, U>
    {
        public Pair(T first, U second)
        {
            First = first;
            Second = second;
        }

        public T First { get; }

        public U Second { get; }
    }
}
