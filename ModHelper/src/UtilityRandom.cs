using System;
using System.Collections.Generic;

namespace ModHelper
{
    public static class UtilityRandom
    {
        private static readonly Random random = new Random();

        /// <summary>
        /// One item picked uniformly; callers check the list is not empty (an empty one throws).
        /// </summary>
        public static T GetRandomItemFromList<T>(IList<T> list)
        {
            lock (random)
                return list[random.Next(list.Count)];
        }
    }
}
