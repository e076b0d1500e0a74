// Stand-in for the Rhino host's SDK (RhinoCommon): the list classes Polyline builds on. Real (a wrapped List<T>).
using System.Collections;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Rhino.Collections
{
    public partial class RhinoList<T> : IEnumerable<T>
    {
        internal readonly List<T> _items;
        public RhinoList() { _items = new List<T>(); }
        public RhinoList(IEnumerable<T> collection) { _items = new List<T>(collection); }
        public int Count => _items.Count;
        public T this[int index] { get => _items[index]; set => _items[index] = value; }
        public T First => _items.Count > 0 ? _items[0] : default;
        public T Last => _items.Count > 0 ? _items[_items.Count - 1] : default;
        public void Add(T item) => _items.Add(item);
        public void Insert(int index, T item) => _items.Insert(index, item);
        public void RemoveAt(int index) => _items.RemoveAt(index);
        public void RemoveRange(int index, int count) => _items.RemoveRange(index, count);
        public void Reverse() => _items.Reverse();
        public RhinoList<T> GetRange(int index, int count) => new RhinoList<T>(_items.GetRange(index, count));
        public T[] ToArray() => _items.ToArray();
        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class Point3dList : RhinoList<Point3d>
    {
        public Point3dList() { }
        public Point3dList(IEnumerable<Point3d> collection) : base(collection) { }
        public void Transform(Transform xform)
        {
            for (int i = 0; i < Count; i++) { var p = this[i]; p.Transform(xform); this[i] = p; }
        }
    }
}
