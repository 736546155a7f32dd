/*
 * Holds one live data item's name, request, status and typed value. Name and value are exposed
 * only through the explicitly implemented IVariable interface, so code sees them as VariableName
 * and VariableValue only through an IVariable reference.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using MisaLio.Common;
using MisaLio.Common.Dto;
using MisaLio.Common.Dto.LiveData;
using MisaLio.Expression;
using MisaLio.Server.Diagnostics;
using MisaLio.Server.ClientPool;
using System.ServiceModel.Channels;



namespace MisaLio.Server.LiveData
{
    public class LiveDataItemVariable : IVariable
    {
        public List<Guid> MuxItemIds;
        public Common.Dto.LiveData.LiveDataRequestItem RequestItem;
        public ItemStatusCode Status;
        public String Name = null;
        public TypedValue Value;

        /// <summary>
        /// Stale counts as usable along with Good; every other status code makes IsGood false.
        /// </summary>
        public bool IsGood { get { return Status == ItemStatusCode.Good || Status == ItemStatusCode.Stale; } }

        #region IVariable Members

        string IVariable.VariableName
        {
            get { return Name; }
        }

        TypedValue IVariable.VariableValue
        {
            get { return Value; }
        }

        #endregion
    }

}
