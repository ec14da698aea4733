/*
 * One shared Random for all instances, locked because Random is not thread-safe; results lie in
 * [minValue, maxValue).
 */
using System;

namespace GarvaRel.Shared.Utils
{
    public class RandomGenerator
    {
        private static readonly Random random = new Random();

        public int Next(int minValue, int maxValue)
        {
            lock (random)
            {
                return random.Next(minValue, maxValue);
            }
        }
    }
}
