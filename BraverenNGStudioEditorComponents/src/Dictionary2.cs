using System.Collections.Generic; 

namespace Braveren.NGStudio.EditorComponents.Import 
{ 
	/// <summary> 
	/// Add double key support for dictionary. 
	/// </summary> 
	public class Dictionary2<TKey1, TKey2, TValue> : Dictionary<TKey1, Dictionary<TKey2, TValue>> 
	{ 
		#region Inner properties 

		#endregion 

		#region Function members 

		/// <summary> 
		/// Add an item into the dictionary. 
		/// </summary> 
		/// <param name="key1">First key.</param> 
		/// <param name="key2">Second key.</param> 
		/// <param name="value">Item value.</param> 
		public void Add(TKey1 key1, TKey2 key2, TValue value) 
		{ 
			// Adding an existing key pair is silently ignored rather than throwing, so the first
			// value stored wins.
			if (!Contains(key1, key2)) 
			{ 
				if (!this.ContainsKey(key1)) 
				{ 
					// The inner dictionary is created lazily on the first add for this first key.
					this.Add(key1, new Dictionary<TKey2, TValue>()); 
				} 
				this[key1].Add(key2, value); 
			} 
		} 

		/// <summary> 
		/// Check whether the dictionary contains a item. 
		/// </summary> 
		/// <param name="key1">First key.</param> 
		/// <param name="key2">Second key.</param> 
		/// <returns>True if the item is contained.</returns> 
		public bool Contains(TKey1 key1, TKey2 key2) 
		{ 
			// Checking the first key before indexing avoids a KeyNotFoundException from the outer
			// dictionary.
			return this.ContainsKey(key1) && this[key1].ContainsKey(key2); 
		} 

		/// <summary> 
		/// Remove a item from the dictionary. 
		/// </summary> 
		/// <param name="key1">First key.</param> 
		/// <param name="key2">Second key.</param> 
		public void Remove(TKey1 key1, TKey2 key2) 
		{ 
			if (this.Contains(key1, key2)) 
			{ 
				// Removing the last second key leaves an empty inner dictionary under the first
				// key, so ContainsKey(key1) can stay true.
				this[key1].Remove(key2); 
			} 
		} 

		/// <summary> 
		/// Getting and setting item in the dictionary. 
		/// </summary> 
		/// <param name="key1">First key.</param> 
		/// <param name="key2">Second key.</param> 
		/// <returns>Item value.</returns> 
		public TValue this[TKey1 key1, TKey2 key2] 
		{ 
			get 
			{ 
				if (this.Contains(key1, key2)) 
				{ 
					return this[key1][key2]; 
				} 
				throw new KeyNotFoundException(); 
			} 

			set 
			{ 
				// The setter overwrites an existing pair or adds a new one, so it never throws for
				// a missing key.
				if (this.Contains(key1, key2)) 
				{ 
					this[key1][key2] = value; 
					return; 
				} 

				this.Add(key1, key2, value); 
			} 
		} 

		#endregion 
	} 
}
