/*
 * Property-change event data that also records the collection index of the changed item. The
 * second constructor copies only PropertyName from existing args.
 */
using System.ComponentModel;

namespace QuadaFen.Models
{
    public class ItemPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public int CollectionIndex { get; }

        public ItemPropertyChangedEventArgs(int index, string name) : base(name)
        {
            CollectionIndex = index;
        }

        public ItemPropertyChangedEventArgs(int index, PropertyChangedEventArgs args) : this(index, args.PropertyName)
        {
        }
    }
}
