/*
 * Pairs a configuration-named WCF client with the time it was last handed out or retried.
 */
using System;
using System.ServiceModel;

namespace MisaLio.Server.ClientPool
{
   public class CachedClientBase<TChannel> : ClientBase<TChannel> where TChannel: class
   {
      public CachedClientBase(string configName) : base(configName)
      {
         LastActive = DateTime.MinValue;
      }

      public DateTime LastActive;
   }
}
