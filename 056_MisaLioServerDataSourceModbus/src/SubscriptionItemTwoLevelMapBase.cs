/*
 * Keeps live data items in a two-level dictionary keyed by T1 and then T2, so each key pair has
 * one shared item carrying (batchId, itemId) subscriptions. AddItemSubscription creates and
 * initializes the item on first use, or reuses the existing one, and then records the
 * subscription. The RemoveItemSubscription overloads drop a subscription and collect key pairs
 * left with no subscriptions. RemoveMarkedItems deletes those pairs afterwards and also drops an
 * outer entry once its inner dictionary is empty. All of these methods lock on the map instance
 * itself.
 */
using MisaLio.Server.Diagnostics;
using System.Collections.Generic;
using System;

namespace MisaLio.Server.DataSource.Modbus
{
 /// <summary>
 /// T needs a parameterless constructor because AddItemSubscription creates items with new T().
 /// </summary>
 public abstract class SubscriptionItemTwoLevelMapBase<T1, T2, T> : Dictionary<T1, Dictionary<T2, T>> where T : TwoLevelLiveDataItemBase<T1,T2>, new()
 {
  #region Constructors

  public SubscriptionItemTwoLevelMapBase()
  {
  }
  /// <summary>
  /// The base Dictionary copy is shallow, so the new map refers to the same inner dictionaries as
  /// copyFrom.
  /// </summary>
  public SubscriptionItemTwoLevelMapBase(SubscriptionItemTwoLevelMapBase<T1, T2, T> copyFrom) : base(copyFrom) { }

 #endregion

  #region Calls with no need to see locks, etc. involved

  public T GetItem(T1 key1, T2 key2)
  {
   lock (this)
   {
    if (ContainsKey(key1))
    {
     Dictionary<T2, T> innerCollection;
     innerCollection=this[key1];
     if (innerCollection.ContainsKey(key2))
      return innerCollection[key2];
    }
   }
   // Returns null when either key is absent.
   return null;
  }

  #endregion



  #region Non-Protected Calls

  public bool AddItemSubscription(Guid batchId, Guid itemId, T1 key1, T2 key2, string itemReadPath, TypeCode itemTypeCode, out T resultItem)
  {
   TraceUtil.Verbose("Entered");
   TraceUtil.Verbose("itemId: {0}, key1: {1}, key2: {2}, itemReadPath: {3}, itemTypeCode: {4}, batchId: {5}", itemId, key1, key2, itemReadPath, itemTypeCode, batchId);

   T itemInDictionary=null;

   bool newItem=false;

   lock (this)
   {
    // The outer entry is created on demand, before the item is known to initialize successfully.
    if (!ContainsKey(key1))
     Add(key1,new Dictionary<T2, T>());

    Dictionary<T2, T> innerCollection=this[key1];

    if (!innerCollection.ContainsKey(key2))
    {
     newItem=true;
     itemInDictionary=new T();
     try
     {
      itemInDictionary.Initialize(key1,key2,itemReadPath,itemTypeCode);
     }
     catch (Exception ex)
     {
      // On failure the item is not stored, but the outer entry created above stays, possibly with
      // an empty inner dictionary.
      TraceUtil.Error("Unable to initialize item id{0} ({1}) with BatchId {2}  [{3}]", itemId, itemReadPath, batchId, ex.Message);
      resultItem=null;
      return false;
     }

     TraceUtil.Verbose("itemId: {0} - Adding new SubscriptionItem to Global Items", itemId);
     innerCollection.Add(key2,itemInDictionary);
    }
    else
    {
     itemInDictionary=innerCollection[key2];
     TraceUtil.Verbose("itemId: {0} - Using pre-existing SubscriptionItem in Global Items", itemId);
    }
    // The subscription is recorded whether the item is new or reused.
    itemInDictionary.AddSubscription(batchId, itemId);
    resultItem=itemInDictionary;
   }
   TraceUtil.Verbose("itemId: {0}, itemReadPath: {1}, batchId: {2} - Exiting AddItemSubscription", itemId, itemReadPath, batchId);
   // True only when this call created the item; false means either reused or failed, and
   // resultItem is null on failure.
   return newItem;
  }
  #endregion

  #region Protected calls

  /// <summary>
  /// The item's subscription count is re-checked under the lock, because another subscription may
  /// have been added between the caller's lock and this one.
  /// </summary>
  void RemoveMarkedItems(List<KeyValuePair<T1,T2>> itemsToRemove)
  {
   lock (this)
   {
    if (itemsToRemove!=null)
    {
     foreach (KeyValuePair<T1,T2> kvp in itemsToRemove)
     {
      if (ContainsKey(kvp.Key))
      {
       Dictionary<T2,T> innerCollection;
       innerCollection=this[kvp.Key];
       if (innerCollection.ContainsKey(kvp.Value) && innerCollection[kvp.Value].Subscriptions.Count==0)
        innerCollection.Remove(kvp.Value);
       // An outer key is dropped once its last inner item is gone.
       if (innerCollection.Keys.Count==0)
       {
        Remove(kvp.Key);
        TraceUtil.Verbose("Removing items with key {0}, key2 {1}!",kvp.Key,kvp.Value);
       }
      }
     }
    }
   }
  }
  #endregion

  #region Public with Locking Evaluation


  /// <summary>
  /// Removes subscription to item given the batchId and itemId
  /// </summary>
  /// <param name="batchId">The Batch ID to use</param>
  /// <param name="itemId">The Item ID to remove</param>
  public void RemoveItemSubscription(Guid batchId, Guid itemId)
  {
   TraceUtil.Verbose("Entered: itemId {0}, batchId: {1}",itemId,batchId);
   List<KeyValuePair< T1, T2 >> removeList=null;

   lock (this)
   {
    // Pairs are collected instead of removed here, because a dictionary cannot be modified while
    // its Keys are being enumerated.
    foreach (T1 key1 in Keys)
    {
     Dictionary<T2, T> innerCollection=this[key1];
     if (innerCollection!=null)
     {
      foreach (T2 key2 in innerCollection.Keys)
      {
       T item=innerCollection[key2];
        // A pair is marked only when this call actually removed the subscription and the item now
        // has none.
        if (item.RemoveSubscription(batchId, itemId)&&item.Subscriptions.Count==0)
        {
         if (removeList==null)
          removeList=new List<KeyValuePair<T1, T2>>();
         removeList.Add(new KeyValuePair<T1, T2>(key1,key2));
        }
      }
     }
    }
   }
   // Runs after the scanning lock is released; a null list does nothing.
   RemoveMarkedItems(removeList);
   TraceUtil.Verbose("Exited: itemId {0}, batchId: {1}",itemId,batchId);
  }

  /// <summary>
  /// Checks only the given key pair, instead of scanning every item as the other overload does.
  /// </summary>
  public void RemoveItemSubscription(Guid batchId, Guid itemId, T1 key1, T2 key2)
  {
   TraceUtil.Verbose("Entered: itemId {0}, batchId: {1}",itemId,batchId);
   List<KeyValuePair< T1, T2 >> removeList=null;

   lock (this)
   {
    if (ContainsKey(key1))
    {
     Dictionary<T2, T> innerCollection=this[key1];
     if (innerCollection!=null && innerCollection.ContainsKey(key2))
     {
      T item=innerCollection[key2];
      if (item.RemoveSubscription(batchId, itemId)&&item.Subscriptions.Count==0)
      {
       if (removeList==null)
        removeList=new List<KeyValuePair<T1, T2>>();
       removeList.Add(new KeyValuePair<T1, T2>(key1, key2));
      }
     }
    }
   }
   RemoveMarkedItems(removeList);
   TraceUtil.Verbose("Exited: itemId {0}, batchId: {1}",itemId,batchId);
  }
  #endregion
 }
}
