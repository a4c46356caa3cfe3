namespace Melsano.Signer.Site.Classes
{
    public static class SafeDictionaryExtensions
    {
        /// <summary>
        /// Like ToDictionary, but a repeated key does not throw: the last item with that key is kept.
        /// </summary>
        public static Dictionary<TKey, T> ToSafeDictionary<T, TKey>(this IEnumerable<T> items, Func<T, TKey> keySelector)
        {
            var dict = new Dictionary<TKey, T>();
            foreach (var item in items)
            {
                dict[keySelector(item)] = item;
            }
            return dict;
        }
    }
}
