/*
 * Declares the privileges that can be checked and the contract for a pluggable authorization
 * provider. A provider is opened with a connection string and user, returns that user's ids for a
 * privilege as strings or Guids, and is then closed.
 */
using System;
using System.Collections.Generic;

namespace MisaLio.Server.WebSecurity
{
    /// <summary>
    /// System privileges
    /// </summary>
    public enum Privilege
    {
        LiveDataRead,
        LiveDataWrite,
        AlarmRead,
        AlarmAck,
        HistoryRead,
        /// <summary>
        /// Later members are aliases of the five distinct values, so Read and DataRead mean the
        /// same privilege as LiveDataRead.
        /// </summary>
        DataRead = LiveDataRead,
        DataWrite = LiveDataWrite,
        Read = LiveDataRead,
        Write = LiveDataWrite,
        View = AlarmRead,
        AlarmAcknowledge = AlarmAck,
        Acknowledge = AlarmAck,
        HistoricalRead = HistoryRead,
        PERMISSIONS_HISTORY = HistoryRead
    }

    /// <summary>
    /// Authorization creates implementations by reflection from configuration, so an implementation
    /// needs a public parameterless constructor.
    /// </summary>
    public interface IAuthorizationProvider
    {
		void Open(string connectionString, string userName);

        void Close();

        IEnumerable<Guid> GetPrivilegeGuids(string userName, Privilege privilege);

        IEnumerable<string> GetPrivilegeStrings(string userName, Privilege privilege);
    }
}
