/*
 * Adds a dictionary lookup that returns default(V) instead of throwing when the key is absent.
 */
using System;
using System.Collections.Generic;

namespace MelviRix.Test.Script
{
    public static class DictionaryExtension
    {
        public static V GetValue<K, V>(this IDictionary<K, V> @this, K key)
        {
            V val;
            if (@this.ContainsKey(key))
            {
                val = @this[key];
            }
            else
            {
                // Missing key gives 0 for int, null for reference types.
                val = default(V);
                Console.WriteLine("字典中不存在Key={0}的值！", key);
            }
            return val;
        }
    }
}
