/*
 * Holds a snapshot array and hands its items out in round-robin order through Next, wrapping to
 * the first item after the last. Populate replaces the snapshot and restarts at index 0. Clear
 * empties it, so Next and FirstOrDefault return default.
 */
using System.Collections.Generic;

namespace MisaLio.Server.DataSource.Modbus
{
 public class RevolvingList<T>
 {
  protected T[] _items;
  protected int _idx;
  public void Populate(ICollection<T> src)
  {
   Clear();
   if (src!=null && src.Count>0)
   {
    _items=new T[src.Count];
    _idx=0;
    // Items are copied into a new array, so later changes to src do not affect the rotation.
    src.CopyTo(_items,0);
   }
  }

  public void Clear()
  {
   _idx=-1;
   _items=null;
  }

  public int Length { get { if (_items==null) return 0; else return _items.Length; } }

  public T Next
  {
   get
   {
    if (_items!=null)
    {
     int originalLength=_items.Length;
     for (int i=0;i<originalLength;i++)
     {
      T nextItem=_items[_idx];
      // With three items, _idx advances 0, 1, 2, 0.
      _idx=_idx< _items.Length-1?_idx+1:0;
      return nextItem;
     }
    }
    return default(T);
   }
  }

  public T FirstOrDefault(System.Func<T,bool> predicate)
  {
   if (_items!=null)
   {
    for (int i=0;i<_items.Length;i++)
    {
     T item=_items[i];
     if (predicate(item))
      return item;
    }
   }
   return default(T);
  }
 }
}
