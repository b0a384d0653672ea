/*
 * Keeps a group of at most 24 parameters and refreshes their raw 16-bit values by reading each one
 * in turn through ServiceTools. AddOneParam and RemoveOneParam keep the base class arrays and
 * RawParametersValuesDic in step. Each update step reads the parameters under lockObject when the
 * group is not empty and stores each successful value in that dictionary. Connect and Disconnect
 * do no work and report true.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;

using DD.ProtMgr.Architecture;
using DD.SysDev.Architecture;
using CommonServiceTools;

using ATV31Drivev1ModbusDeviceServices.Common;


namespace ATV31Drivev1ModbusDeviceServices
{
    class UpdateReadRawGroup : UpdateGroup
    {
        private const byte SYSTEM_DEVICE_ADD = 1;
        private const byte PORT_ID = 0;
        /// <summary>
        /// Capacity handed to the base class; AddOneParam returns false once 24 parameters are
        /// held.
        /// </summary>
        private const int MAX_PARAM_IN_GROUP = 24;
        private const string ACTION_ID = "ParametersSynchro";

        /// <summary>
        /// List of parameters which was successfully updated
        /// </summary>
        public Dictionary<IParameter, UInt16> RawParametersValuesDic
        {
            get { return rawParametersValuesDic; }
        }
        /// <summary>
        /// AddOneParam creates entries with value 0 and RemoveOneParam removes them. A parameter
        /// added through the base Fill gets no entry here, so its read value is not stored.
        /// </summary>
        private readonly Dictionary<IParameter, UInt16> rawParametersValuesDic = new Dictionary<IParameter, UInt16>();
        
        private ServiceTools serviceTools;
        private IDeviceBrick brick;

        protected object lockObject = new object();

        public UpdateReadRawGroup(IProtocolsManagerPort protocolsManager, IDeviceBrick changeOwner, ServiceTools serviceTools) : base(MAX_PARAM_IN_GROUP, protocolsManager, changeOwner)
        {
            this.serviceTools = serviceTools;
            brick = changeOwner;
        }

        public override bool AddOneParam(IParameter paramToAdd, ushort address)
        {
            bool isParamAdded = false;
            // A parameter already in the group returns true without being added again, which keeps
            // the base dictionary's Add from throwing on a duplicate. A full group returns false
            // and leaves both dictionaries unchanged.
            if (!this.dicoAddresses.ContainsKey(paramToAdd))
            {
                isParamAdded = AddOneParameterIfPossible(paramToAdd, address);
                if (isParamAdded)
                    this.rawParametersValuesDic.Add(paramToAdd, 0);
            }
            else
                isParamAdded = true;

            return isParamAdded;
        }

        public override bool RemoveOneParam(IParameter paramToRemove)
        {
            bool isParamRemoved = RemoveOneParamIfPossible(paramToRemove);
            if (isParamRemoved)
                this.rawParametersValuesDic.Remove(paramToRemove);

            return isParamRemoved;
        }

        public override void ClearAllParams()
        {
            this.Clear();
            this.rawParametersValuesDic.Clear();
        }

        public override RefreshResult PerformOnUpdateStep()
        {
            RefreshResult status = RefreshResult.Success;
            
            // An empty group reports Success without touching the port.
            if (addresses.Length != 0)
            {
                lock (this.lockObject)
                {
                    status = ReadParameters();    
                }
            }
            return status;
        }

        public override bool Connect()
        {
            return true;
        }

        public override bool Disconnect()
        {
            return true;
        }

        /// <summary>
        /// Returns TimeOut when the port is already in timeout or when a parameter read fails,
        /// and Success after all reads succeed. Values read before a failure stay stored.
        /// </summary>
        private RefreshResult ReadParameters()
        {
            var status = RefreshResult.TimeOut;

            Stopwatch chrono = new Stopwatch();
            chrono.Start();

            if (protocolsManager.IsInTimeout())
                return status;

            // Without ServiceTools no read is attempted and the initial TimeOut is returned.
            if(serviceTools != null)
            {
                for (int i = 0; i < addresses.Length; i++)
                {
                    ushort value = 0;
                    Result readResult = Result.ConnectionError;

                    IParameter parameter = parameters[i];
                    // Null slots are skipped and do not count as failures.
                    if (parameter != null)
                    {
                        Stopwatch chronoFunction = new Stopwatch();
                        chronoFunction.Start();
                        readResult = serviceTools.ReadFunction(parameter, ref value);
                        chronoFunction.Stop();
                        chronoFunction.Reset();

                        if (readResult == Result.Success)
                        {
                            // Example: a read returning 1200 for a parameter held in the
                            // dictionary overwrites its stored value; reads follow the order of
                            // the arrays rebuilt from the base dictionary.
                            if (rawParametersValuesDic.ContainsKey(parameter))
                                rawParametersValuesDic[parameter] = value;
                        }
                        else
                        {
                            status = RefreshResult.TimeOut;
                            return status;
                        }
                    }
                }

                status = RefreshResult.Success;
                chrono.Stop();
                chrono.Reset();
            }
            return status;
        }
    }
}
