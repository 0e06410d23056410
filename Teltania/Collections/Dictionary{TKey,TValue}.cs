using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Teltania.Collections
{
	/// <summary>
	/// The visualizer type names are strings, so renaming those types silently breaks the debugger
	/// view.
	/// </summary>
	[
        DebuggerVisualizer("Teltania.Application.Visualizers.DictionaryDebuggerVisualizer", "Teltania.Application.Visualizers.BomObjectSource") 
    ]
    /// <summary>
    /// A concrete class implementing the IDictionary (hash map) interface.
    /// This class is marked for the Visual Studio data viewer.
    /// </summary>
    public class Dictionary<TKey, TValue> : HashDictionaryBase<TKey, TValue>
	{
		public Dictionary() : base()
		{ }
		/// <summary>
		/// The load factor stays at 0.75; the capacity sets the first bucket count.
		/// </summary>
		public Dictionary(int initialCapacity) : base(initialCapacity)
        { }

        /// <summary>
        /// Capacity is not passed on, which is fine for Clone because CopyTo replaces the whole
        /// table.
        /// </summary>
        protected override HashDictionaryBase<TKey, TValue> OnCreateNewInstance(int capacity) 
			=> new Dictionary<TKey, TValue>();

		/// <summary>
		/// The cast holds because OnCreateNewInstance above always builds this type.
		/// </summary>
		public new Dictionary<TKey, TValue> Clone()
			=> (Dictionary<TKey, TValue>)((ILookup<TKey, TValue>)this).Clone();
    }
}
