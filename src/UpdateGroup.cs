using System;
using System.Collections.Generic;

using DD.ProtMgr.Architecture;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;

using DD.SysDev.Architecture;
using System.Text.RegularExpressions;

using CommonServiceTools;

namespace ATV31Drivev1ModbusDeviceServices
{
   /* Structure for your reference :
   * |------------------------------|-------------|---------|
      |           Command            | Slave Addr. | Len Max |
      |------------------------------|-------------|---------|
      | WriteMultipleRegistersFc     |      X      |  24     |
      |------------------------------|-------------|---------|
      With X = SYSTEM_DEVICE_ADD constant.
      And for 0x10 command, you have 5 Bytes frame header :
      | Slave Address | Function Code | Ref Number | Word Count | Byte Count |
   */

    public abstract class UpdateGroup
    {
        /// <summary>
        /// Group of parameters stored in arrays
        /// Arrays allow better performance than an enumeration
        /// </summary>
        protected UInt16[] addresses;
        /// <summary>
        /// parameters and addresses are parallel arrays rebuilt from dicoAddresses, so index i of
        /// one matches index i of the other.
        /// </summary>
        protected IParameter[] parameters;
        protected Dictionary<IParameter, UInt16> dicoAddresses;
        private IDeviceBrick changeOwner;
        protected IProtocolsManagerPort protocolsManager;

        private readonly int maxSize;

        /// <summary>
        /// Allow to know the number of parameters in the UpdateGroup dictionnary.
        /// </summary>
        public int Count
        {
            get
            {
                // Count locks on this instance, the same lock Fill holds. The Add and Remove
                // helpers take no lock themselves.
                lock (this)
                {
                    return this.dicoAddresses.Count;
                }
            }
        }

        public IParameter[] Parameters
        {
            get
            {
                return parameters;
            }
        }


        public UpdateGroup(int maxSize, IProtocolsManagerPort protocolsManager, IDeviceBrick owner)
        {
            addresses = new UInt16[maxSize];
            parameters = new IParameter[maxSize];
            dicoAddresses = new Dictionary<IParameter, UInt16>(maxSize);

            this.maxSize = maxSize;
            this.protocolsManager = protocolsManager;
            this.changeOwner = owner;
        }

        protected void Clear()
        {
            dicoAddresses.Clear();
            // Clears to empty arrays rather than null, so callers can still test Length.
            parameters = new IParameter[0];
            addresses = new UInt16[0];
        }

        /// <summary>
        /// Rebuilds both arrays from the dictionary after every change. Their order follows the
        /// dictionary's enumeration order, so indices can shift after a removal.
        /// </summary>
        private void RebuildArrays()
        {
            int count = dicoAddresses.Count;
            parameters = new IParameter[count];
            addresses = new UInt16[count];

            int i = 0;
            foreach (KeyValuePair<IParameter,UInt16> pair in dicoAddresses)
            {
                parameters[i] = pair.Key;
                addresses[i] = pair.Value;
                i++;
            }
        }

        protected bool RemoveOneParamIfPossible(IParameter paramToRemove)
        {
            bool isParamRemoved = dicoAddresses.Remove(paramToRemove);
            if (isParamRemoved)
                RebuildArrays();

            return isParamRemoved;
        }

        protected bool AddOneParameterIfPossible(IParameter paramToAdd, UInt16 address)
        {
            bool isParamAdded = false;
            // A full group refuses the add. A parameter that is already present makes
            // Dictionary.Add throw.
            if (this.Count != maxSize) // max size reached : group full
            {
                isParamAdded = true;
                dicoAddresses.Add(paramToAdd, address);
                RebuildArrays();
            }
            return isParamAdded;
        }

        protected void ChangeParamValue (IParameter paramToChange, UInt16 newValue)
        {
            // Values are not pushed into a parameter the user is currently editing, so a refresh
            // does not overwrite input in progress.
            if (!paramToChange.GetAttribute("editing").AsBoolean())
            {
                paramToChange.GetAttribute("Value").ChangeFrom(this.changeOwner, newValue);
            }
        }

        /// <summary>
        /// Expects an enumerator already positioned on an item (MoveNext called and returned true),
        /// because Current is read before advancing. It takes items until the group holds maxSize
        /// parameters and leaves the enumerator on the last one taken, so the next Fill must call
        /// MoveNext first; a group already full takes none. A parameter already in the group makes
        /// Add throw.
        /// </summary>
        public int Fill(IEnumerator<IParameter> paramsToAdd)
        {
            IParameter currentParam = null;
            int count = 0;

            lock (this)
            {
                do
                {
                    if (dicoAddresses.Count == maxSize)
                        break;
                    currentParam = paramsToAdd.Current;
                    // The cast requires every parameter to carry a UInt16Attribute named
                    // "mbAddress".
                    UInt16 address = ((UInt16Attribute)currentParam.GetAttribute("mbAddress")).Value;

                    dicoAddresses.Add(currentParam, address);
                    count++;

                } while (dicoAddresses.Count < maxSize && paramsToAdd.MoveNext());

                RebuildArrays();
            }

            return count;
        }

        public abstract bool AddOneParam(IParameter paramToAdd, ushort address);
        public abstract void ClearAllParams();
        public abstract bool RemoveOneParam(IParameter paramToRemove);
        public abstract RefreshResult PerformOnUpdateStep();
        public abstract bool Connect();
        public abstract bool Disconnect();
    }
}
