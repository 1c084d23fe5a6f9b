/*
 * Random helpers sharing one System.Random: weighted picks without replacement, Fisher–Yates
 * shuffles that keep the first m items, and single random elements. The weighted picks build a
 * running cumulative sum of the weights, draw a value below the total and binary-search for the
 * first cumulative entry at or above it, then remove the picked item so it cannot be drawn again.
 */
using System.Collections.Generic;

namespace Z_XiakePre_Pllugin.Util
{
    public static class Utility
    {
        public static System.Random random;

        static Utility()
        {
            // Seeded with the millisecond part of the clock when the class is first used; every
            // method draws from this one instance.
            random = new System.Random(System.DateTime.Now.Millisecond);
        }

        private static int[] WeightedRandomPick(int[] array, double[] weights, int count)
        {
            // Picks count distinct entries; after each pick, later entries shift left and all
            // three arrays shrink by one, so count must not exceed array.Length.
            double[] cumulative = new double[array.Length];
            cumulative[0] = weights[0];
            for (int i = 1; i < weights.Length; i++)
            {
                cumulative[i] = cumulative[i - 1] + weights[i];
            }
            double total = cumulative[cumulative.Length - 1];
            int[] result = new int[count];
            for (int i = 0; i < count; i++)
            {
                double value = random.NextDouble() * total;
                int index = BinarySearch(cumulative, value);
                result[i] = array[index];
                total -= weights[index];
                for (int j = index; j < array.Length - 1; j++)
                {
                    array[j] = array[j + 1];
                    weights[j] = weights[j + 1];
                    cumulative[j] = cumulative[j + 1];
                }
                System.Array.Resize(ref array, array.Length - 1);
                System.Array.Resize(ref weights, weights.Length - 1);
                System.Array.Resize(ref cumulative, cumulative.Length - 1);
            }
            return result;
        }

        private static int BinarySearch(double[] cumulative, double value)
        {
            // Returns the lowest index whose cumulative value is at least value, or the last index
            // if none is. Example: cumulative [2, 5, 9] and value 4.3: mid 1 (5 ≥ 4.3) sets high
            // to 1, mid 0 (2 < 4.3) sets low to 1, result 1.
            int low = 0;
            int high = cumulative.Length - 1;
            while (low < high)
            {
                int mid = (low + high) / 2;
                if (cumulative[mid] < value)
                {
                    low = mid + 1;
                }
                else
                {
                    high = mid;
                }
            }
            return low;
        }

        /// <summary>
        /// Removes each picked item from the caller's array and weights lists, so they come back
        /// shorter by count. Example: array [10, 20, 30] and weights [1, 3, 6] give cumulative [1,
        /// 4, 10] and total 10; a draw of 5.2 picks 30, total drops to 4 and cumulative becomes [1,
        /// 4]. Empty lists throw at weights[0], and a count above the list size throws once the
        /// lists run out.
        /// </summary>
        public static int[] WeightedRandomPick(List<int> array, List<int> weights, int count)
        {
            List<double> cumulative = new List<double>(array.Count);
            cumulative.Add(weights[0]);
            for (int i = 1; i < weights.Count; i++)
            {
                cumulative.Add(cumulative[i - 1] + weights[i]);
            }
            double total = cumulative[cumulative.Count - 1];
            int[] result = new int[count];
            for (int i = 0; i < count; i++)
            {
                double value = random.NextDouble() * total;
                int index = BinarySearch(cumulative, value);
                result[i] = array[index];
                total -= weights[index];
                array.RemoveAt(index);
                weights.RemoveAt(index);
                cumulative.RemoveAt(index);
                // Cumulative is rebuilt from the remaining weights after each removal, so every
                // entry again holds the prefix sum up to its index.
                if (cumulative.Count > 0)
                {
                    cumulative[0] = weights[0];
                    for (int j = 1; j < cumulative.Count; j++)
                    {
                        cumulative[j] = cumulative[j - 1] + weights[j];
                    }
                }
            }
            return result;
        }

        private static int BinarySearch(List<double> cumulative, double target)
        {
            // Same lower-bound search in low <= high form; it returns the insertion point, which
            // is Count when target exceeds every entry.
            int low = 0;
            int high = cumulative.Count - 1;
            while (low <= high)
            {
                int mid = low + (high - low) / 2;
                if (cumulative[mid] < target)
                {
                    low = mid + 1;
                }
                else
                {
                    high = mid - 1;
                }
            }
            return low;
        }

        private static List<int> GetRandomIndexes<T>(this List<T> list, int m)
        {
            // Fisher–Yates shuffle of the indexes 0 to count - 1 in a pooled list, returning a new
            // list of the first m; m above count throws ArgumentException.
            int count = list.Count;
            if (m > count)
            {
                throw new System.ArgumentException("m 不能大于列表长度");
            }
            List<int> indexes = UnityEngine.Pool.CollectionPool<List<int>, int>.Get();
            for (int i = 0; i < count; i++)
            {
                indexes.Add(i);
            }
            for (int i = count - 1; i > 0; i--)
            {
                int j = random.Next(0, i + 1);
                int temp = indexes[i];
                indexes[i] = indexes[j];
                indexes[j] = temp;
            }
            return indexes.GetRange(0, m);
        }

        public static void GetRandomElements<T>(this List<T> list, ref List<T> shuffled, int m)
        {
            int count = list.Count;
            if (m > count)
            {
                throw new System.ArgumentException("m 不能大于列表长度");
            }
            // The list held in shuffled receives a full shuffled copy of list, then the ref is
            // pointed at a new list holding only the first m, which is why shuffled is passed by
            // ref.
            shuffled.Clear();
            shuffled.AddRange(list);
            // Each step swaps position i with a random j in 0..i, so every order is equally
            // likely.
            for (int i = count - 1; i > 0; i--)
            {
                int j = random.Next(0, i + 1);
                T temp = shuffled[i];
                shuffled[i] = shuffled[j];
                shuffled[j] = temp;
            }
            shuffled = shuffled.GetRange(0, m);
        }

        /// <summary>
        /// Returns default(T) for a null or empty list; beginIndex must be below list.Count, or Next
        /// throws.
        /// </summary>
        public static T GetRandomElement<T>(this List<T> list, int beginIndex = 0)
        {
            if (list.IsNullOrEmpty())
            {
                return default(T);
            }
            // Next excludes its upper bound, so the index runs from beginIndex to the last
            // element.
            return list[random.Next(beginIndex, list.Count)];
        }

        /// <summary>
        /// Shows or hides the object.
        /// </summary>
        public static void SetActive(UnityEngine.GameObject go, bool state)
        {
            go.SetActive(state);
        }
    }
}
