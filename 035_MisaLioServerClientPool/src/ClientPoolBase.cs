/*
 * Keeps one cached WCF client per endpoint configuration name and hands it out through GetClient,
 * which returns a status code instead of throwing. A dictionary lock guards lookup, creation and
 * eviction, while a per-client lock serializes the state check and any Open or Close on that
 * client. Open clients are reused and newly created ones are opened on first request. Closed or
 * faulted ones are evicted so that a later request builds a fresh client, with at most one
 * eviction attempt per ten seconds.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using MisaLio.Server.Diagnostics;

namespace MisaLio.Server.ClientPool
{
   /// <summary>
   /// Results reported by the pool; GetClient itself only returns Success, ConfigurationFailed and
   /// OpenFailed.
   /// </summary>
   public enum RequestStatusCodes
   {
      Success,
      NotConfigured,
      ConfigurationFailed,
      OpenFailed,
      OperationFailed,
      Pending,
      CompletedSuccessfully,
      CompletedWithFaultyResponse,
      TimedOut,
      RejectedAsServerMarkedDown,
      UnableToCreateProxy,
      Exception,
      /// <summary>
      /// The names from here on are aliases sharing an earlier member's value, so Ok, Undefined and
      /// Success are one value and ToString cannot tell them apart.
      /// </summary>
      Ok = Success,
      Undefined = Success,
      ConnectFailure = OpenFailed,
      ConnectionFailure = OpenFailed,
      EndpointError = ConfigurationFailed,
      PoolFailure = NotConfigured,
      ResponseFailure = OperationFailed,
      ProcessingError = OperationFailed
   }

   public abstract class ClientPoolBase<TChannel> where TChannel: class
   {

      /// <summary>
      /// On Success, client is the cached instance, shared by every caller using the same
      /// configName; on any failure it stays null.
      /// </summary>
      public RequestStatusCodes GetClient(string configName, out ClientBase<TChannel> client)
      {
         TraceUtil.Verbose("GetClient({0}): enter", configName);

         var reopen = false;
         CachedClientBase<TChannel> existingClient;

         client = null;

         lock(_cachedClients)
         {
            if (_cachedClients.ContainsKey(configName))
            {
               existingClient = _cachedClients[configName];
            }
            else
            {
               // Create new entry in cache. 
               try
               {
                  // The base constructor reads the named endpoint from configuration, so a missing
                  // or invalid name throws here and nothing is cached, letting the next call try
                  // again.
                  existingClient = new CachedClientBase<TChannel>(configName);
                  existingClient.LastActive = DateTime.MinValue;
               }
               catch(Exception ex)
               {
                  TraceUtil.Error("GetClient({0}): invalid configuration. {1}", configName, ex.Message);
                  return RequestStatusCodes.ConfigurationFailed;
               }
               _cachedClients.Add(configName, existingClient);
            }
         }

         var now = DateTime.UtcNow;
         // Locking the client rather than the dictionary lets requests for other configuration
         // names proceed while this one opens.
         lock (existingClient)
         {
            // Check the status
            switch (existingClient.State)
            {
               case CommunicationState.Opened:
                  // Client already open
                  existingClient.LastActive = now;
                  client = existingClient;
                  break;

               case CommunicationState.Created:
                  // Client was just created
                  existingClient.LastActive = now;
                  try
                  {
                     // If Open throws, the client stays cached, so a later call sees whatever
                     // state Open left behind.
                     existingClient.Open();
                     client = existingClient;
                  }
                  catch (Exception ex)
                  {
                     TraceUtil.Error("GetClient({0}): could not open. {1}", configName, ex.Message);
                     return RequestStatusCodes.OpenFailed;
                  }
                  break;

               case CommunicationState.Closed:
               case CommunicationState.Faulted:
                  // Fail the request if last try was less than a given time ago
                  if(existingClient.LastActive.Add(new TimeSpan(0, 0, 10)) < DateTime.UtcNow)
                  {
                     existingClient.LastActive = now;
                     try
                     {
                        // Close it if it's in faulted state
                        if (existingClient.State == CommunicationState.Faulted)
                        {
                           existingClient.Close();
                        }
                     }
                     catch(Exception ex)
                     {
                        // Abort tears the channel down without the graceful shutdown Close
                        // attempts, so a failing Close cannot block eviction.
                        existingClient.Abort();
                        TraceUtil.Warning("GetClient({0}): client.Close() failed, called Abort(). Current call will return failure, connection cache will be reset, next call will instantiate new connection. {1}", configName, ex.Message);
                     }
                     reopen = true;
                  }
                  else
                  {
                     return RequestStatusCodes.OpenFailed;
                  }
                  break;

               // Transitional states such as Opening or Closing land here; the client is still
               // handed back and the call reports Success.
               default:
                  TraceUtil.Error("GetClient({0}): internal error - invalid state: {1}", configName, existingClient.State.ToString());
                  client = existingClient;
                  break;
            }
         }

         // If Close() was called, remove the channel from the dictionary.
         if (reopen)
         {
            lock (_cachedClients)
            {
               // Another caller may have removed the entry between the two locks, hence the check
               // before removing.
               if (_cachedClients.ContainsKey(configName))
               {
                  _cachedClients.Remove(configName);
               }
            }
            // The current request fails even after eviction; only the next call creates and opens
            // a fresh client.
            return RequestStatusCodes.OpenFailed;
         }

         TraceUtil.Verbose("GetClient({0}): done", configName);
         return RequestStatusCodes.Success;
      }

      /// <summary>
      /// Keyed by endpoint configuration name; entries are added on first request and removed only
      /// by the eviction above.
      /// </summary>
      private Dictionary<string, CachedClientBase<TChannel>> _cachedClients = new Dictionary<string, CachedClientBase<TChannel>>();
   }
}
