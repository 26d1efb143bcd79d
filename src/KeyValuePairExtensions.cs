/*
 * Lets a KeyValuePair deconstruct, as in foreach (var (key, value) in dictionary).
 */
using System.Collections.Generic;

namespace Zenroro.Streaming.Runtime.Utility
{
    public static class KeyValuePairExtensions
    {
        public static void Deconstruct<TKey, TValue>(this KeyValuePair<TKey, TValue> pair, out TKey key, out TValue value)
            => (key, value) = (pair.Key, pair.Value);
    }
}
