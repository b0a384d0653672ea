// Stand-in for the host frame's report printing: the base service that builds the table of a
// group's parameters for a report, with the columns that the device maps.
using System;
using System.Data;
using System.Linq;
using ArchitectureLayer.Services;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Groups;
using ParametersManager.Valorizations.Parameters;

namespace ParametersManager.Analyzer.ParametersSetWriter
{
    /// <summary>
    /// Variables of a report document.
    /// </summary>
    public enum eFdtDocVariable
    {
        code,
        name,
        value,
        min,
        max,
        modified,
    }

    public abstract class GetParameterTableToPrint : SynchronousService
    {
        private const string SERVICE_ID = "GetParameterTableToPrint";
        private readonly DeviceBrick device;
        protected IElement m_elementToPrint;

        protected GetParameterTableToPrint(DeviceBrick serviceOwner)
            : base(SERVICE_ID, serviceOwner)
        {
            device = serviceOwner;
        }

        /// <summary>
        /// The column, an attribute of the parameters, that supplies the variable; null for none.
        /// </summary>
        protected abstract string GetFdtDocumentVariableMapping(eFdtDocVariable fdtDocVariable);

        /// <summary>
        /// arguments[0] is the path of the group to print. Returns { table }: a column for each
        /// mapped variable, a row for each parameter of the group.
        /// </summary>
        protected override object[] DoExecute(params object[] arguments)
        {
            m_elementToPrint = device.ParametersManager.GetElement((string)arguments[0]);
            DataTable table = new DataTable(m_elementToPrint.Id);
            foreach (eFdtDocVariable variable in Enum.GetValues(typeof(eFdtDocVariable)))
            {
                string column = GetFdtDocumentVariableMapping(variable);
                if (column != null)
                    table.Columns.Add(column);
            }
            foreach (IParameter parameter in ((IGroup)m_elementToPrint).GetParameters())
                table.Rows.Add(table.Columns.Cast<DataColumn>().Select(column => (object)parameter.GetAttribute(column.ColumnName)?.AsString()).ToArray());
            return new object[] { table };
        }
    }
}
