/*
 * Picks the document column name to print for a report variable, based on the path of the element
 * being printed. Elements under the parameters-list group map code, name, value, min, max and
 * modified. Elements under the fault group map code and name, and map value or modified depending
 * on whether the path is under the board fault group. Any variable without a mapping returns null.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DD.SysDev.Architecture;
using ArchitectureLayer.Architecture;
using ParametersManager.Valorizations.Parameters;
using ParametersManager.Valorizations.Groups;
using CommonServiceTools;
using ParametersManager.Analyzer.ParametersSetWriter;
using ATV31Drivev1ModbusDeviceServices.Common;

namespace ATV31Drivev1ModbusDeviceServices.DataToPrint
{
    /// <summary>
    /// Service for printing/inserting parameters set information in a report document
    /// </summary>
    class PrintParametersDriveV1 : GetParameterTableToPrint
    {
        private const string _BITMAPPATH_MODIFIED = @"ATV31\modify.png";
        private readonly DeviceBrick deviceBrick;

        public PrintParametersDriveV1(DeviceBrick serviceOwner): base(serviceOwner)
        {
        }

        /// <summary>
        /// Function to variable mapping between the document and the FDTStandard.
        /// </summary>
        /// <param name="fdtDocVariable">the variable to convert.</param>
        /// <returns>The mapping value for this variable.</returns>
        protected override string GetFdtDocumentVariableMapping(eFdtDocVariable fdtDocVariable)
        {
            // Stays null when the path matches neither group prefix. The two prefixes differ after
            // "GRP#", so at most one block assigns a value.
            string mapped = null;

            // Parameters list report
            if (m_elementToPrint.Path.StartsWith(@"MDL#DeviceParameters|GRP#ParametersListDataSources"))
            {
                // Each mapped string is the name of a column of the element's data, and the match
                // is one-to-one. For example, min maps to MinValue and modified maps to Modified.
                switch (fdtDocVariable)
                {
                    case eFdtDocVariable.code:
                        mapped = @"Code";
                        break;

                    case eFdtDocVariable.name:
                        mapped = @"LongLabel";
                        break;

                    case eFdtDocVariable.value:
                        mapped = @"CurrentValue";
                        break;

                    case eFdtDocVariable.min:
                        mapped = @"MinValue";
                        break;

                    case eFdtDocVariable.max:
                        mapped = @"MaxValue";
                        break;

                    case eFdtDocVariable.modified:
                        mapped = @"Modified";
                        break;

                    default:
                        mapped = null;
                        break;
                }
            }

            // Faults report
            if (m_elementToPrint.Path.StartsWith(@"MDL#DeviceParameters|GRP#FaultDataSources"))
            {
                // Fault elements have no min or max mapping, so those variables fall to default
                // and return null.
                switch (fdtDocVariable)
                {
                    case eFdtDocVariable.code:
                        mapped = @"Code";
                        break;

                    case eFdtDocVariable.name:
                        mapped = @"LongLabel";
                        break;

                    case eFdtDocVariable.value:
                        // Board fault elements are the exception here. For them, value stays null
                        // and only modified maps, to Status. For other fault elements, value maps
                        // to Value and modified stays null.
                        if (!m_elementToPrint.Path.StartsWith("MDL#DeviceParameters|GRP#FaultDataSources|GRP#FaultDataSources.TVFault.Board"))
                        {
                            mapped = @"Value";
                        }
                        break;

                    case eFdtDocVariable.modified:
                        // Uses the same board prefix test as the value case. This keeps the two
                        // cases exclusive, so an element gets either Value or Status but never
                        // both.
                        if (m_elementToPrint.Path.StartsWith("MDL#DeviceParameters|GRP#FaultDataSources|GRP#FaultDataSources.TVFault.Board"))
                        {
                            mapped = @"Status";
                        }
                        break;

                    default:
                        mapped = null;
                        break;
                }
            }

            return mapped;
        }
    }
}
