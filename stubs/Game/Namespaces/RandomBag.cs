// Stand-in for the game's shuffle bag (namespace Course.RandomBag): draws every value once in random order, then refills; not the game's code.
using System.Collections.Generic;

namespace Course.RandomBag
{
    public class RandomBag<T>
    {
        readonly List<T> values, bag = new List<T>();
        readonly System.Random random;
        public RandomBag(IEnumerable<T> values, int seed) { this.values = new List<T>(values); random = new System.Random(seed); }
        public T Next()
        {
            if (bag.Count == 0) bag.AddRange(values);
            int i = random.Next(bag.Count);
            var value = bag[i]; bag.RemoveAt(i);
            return value;
        }
    }
}
