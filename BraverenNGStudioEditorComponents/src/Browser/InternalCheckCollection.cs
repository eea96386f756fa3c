using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace Braveren.NGStudio.EditorComponents.Import.Browser
{
    // This is a bit clunky. Normally I would say "Why not use a dictionary here?", but the Dictionary class only
    // returns copies of the keys or even worse the values, and these things in our backing collection, ultimately, reference the filenames that
    // we're referencing in our events. The events would have gone out-of-scope by the time anyone tried to call them.
    internal class InternalCheckCollection : KeyedCollection<string, ImportRecord>
    {
        /// <summary>
        /// A threshold of 0 builds the lookup dictionary at the first add, and the null comparer
        /// selects the default string comparer.
        /// </summary>
        public InternalCheckCollection() : base(null, 0)
        {
            // Nothing needed here.
        }

        /// <summary>
        /// Only this key lookup is synchronized, on the collection instance; adds and removes are
        /// not.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected override string GetKeyForItem(ImportRecord item)
        {
            // Ids serve as keys, so each record needs a unique non-null Id, and a duplicate Id
            // throws on add.
            return item.Id;
        }
    }
}
