// Stand-in for the small WeightedRandom helper library (namespace WeightedRandom): picks one item with a
// probability proportional to its integer weight, using the engine's UnityEngine.Random.
namespace WeightedRandom
{
    public class WeightedRandomItem<T>
    {
        public T Item;
        public int Weight;

        public WeightedRandomItem(T item, int weight)
        {
            Item = item;
            Weight = weight;
        }
    }

    public class WeightedRandom<T>
    {
        private readonly WeightedRandomItem<T>[] items;
        private readonly int totalWeight;

        public WeightedRandom(WeightedRandomItem<T>[] items)
        {
            this.items = items;
            foreach (WeightedRandomItem<T> item in items)
            {
                if (item != null && item.Weight > 0)
                {
                    totalWeight += item.Weight;
                }
            }
        }

        // Items with weight 0 or less are never picked; with no positive weight at all, default(T).
        public T Next()
        {
            if (totalWeight <= 0)
            {
                return default(T);
            }
            int roll = UnityEngine.Random.Range(0, totalWeight);
            foreach (WeightedRandomItem<T> item in items)
            {
                if (item == null || item.Weight <= 0)
                {
                    continue;
                }
                if (roll < item.Weight)
                {
                    return item.Item;
                }
                roll -= item.Weight;
            }
            return default(T);
        }
    }
}
