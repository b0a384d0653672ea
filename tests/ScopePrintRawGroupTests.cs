using System.Collections.Generic;
using System.Data;
using System.Linq;
using ATV31Drivev1ModbusDeviceServices.Common;
using ATV31Drivev1ModbusDeviceServices.Properties;
using DD.SysDev.Scope.ScopeInterface;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;
using Xunit;

namespace ATV31Drivev1ModbusDeviceServices.Tests
{
    /// <summary>
    /// Scope start and stop, the print mapping, and the raw group read.
    /// </summary>
    public class ScopePrintRawGroupTests : DriveTestBase
    {
        /// <summary>
        /// Each row gives the rate, the duration, the channels given a path, the stop-trigger
        /// delay, the selected start conditions, and the expected resource key. A null key means
        /// the start succeeds with an empty message.
        /// </summary>
        [Theory]
        [InlineData(10, 5, 1, 0, 1, "SCOPE_RATEDURATION_NOT_GOOD")]
        [InlineData(5, 10, 1, 10, 1, "TRIGGER_START_STOP_NO_POSITIVE_DELAY")]
        [InlineData(500000, 500000, 5, 0, 0, "SELECTED_RATE_IS_NOT_RECOMMENDED")]
        [InlineData(5, 10, 0, 0, 0, "SCOPE_CHANNELS_NOT_CONFIGURED")]
        [InlineData(5, 10, 2, -10, 1, null)]
        public void ScopeStartChecksTheSlowScopeConfiguration(double rate, double duration, int channels, double stopDelay, int triggers, string message)
        {
            ScopeSubConfigAttributes slowScope = new ScopeSubConfigAttributes("SlowScope", rate, duration, 6);
            foreach (ChannelAttributes channel in slowScope.ChannelsConfig.ChannelsArray.Take(channels))
                channel.ParameterPath.ChangeFrom(this, RAM + "RFR");
            // The trigger set is stored under Edge, and the same name is put into SelectedDisplay.
            ScopeTriggersSubConfigAttributes edge = new ScopeTriggersSubConfigAttributes(3);
            slowScope.TriggersConfig.TriggersSubConfigDic["Edge"] = edge;
            slowScope.TriggersConfig.SelectedDisplayAttr.ChangeFrom(this, "Edge");
            // The triggers array is indexed by TriggerType, with Start at 0 and Stop at 1.
            edge.ScopeTriggersArray[(int)TriggerType.Stop].SelectedDelayAttr.ChangeFrom(this, stopDelay);
            foreach (TriggerConditionAttributes condition in edge.ScopeTriggersArray[(int)TriggerType.Start].TriggerConditionsArray.Take(triggers))
            {
                condition.ParameterPath.ChangeFrom(this, RAM + "LCR");
                condition.SelectedAttr.ChangeFrom(this, true);
            }
            ScopeInterfaceAttributes scope = new ScopeInterfaceAttributes("SlowScope");
            scope.ScopeConfig.ScopeSubConfigDic["SlowScope"] = slowScope;

            object[] result = host.Execute("DeviceStartAcquisition", scope);

            Assert.Equal(message == null, result[0]);
            // The message is compared after TrimEnd, so trailing whitespace in the returned text
            // does not affect the result.
            Assert.Equal(message == null ? string.Empty : Resources.ResourceManager.GetString(message), ((string)result[1]).TrimEnd());
        }

        [Fact]
        public void ScopeStopSucceedsWithAnEmptyMessage()
        {
            Assert.Equal(new object[] { true, string.Empty }, host.Execute("DeviceStopAcquisition"));
        }

        [Theory]
        [InlineData("ParametersListDataSources", "Code, LongLabel, CurrentValue, MinValue, MaxValue, Modified", "ACC, Acceleration, 3.0 s, 0.0 s, 999.9 s, False")]
        [InlineData("FaultDataSources|GRP#FaultDataSources.TVFault.History", "Code, LongLabel, Value", "OCF, Overcurrent, 9")]
        [InlineData("FaultDataSources|GRP#FaultDataSources.TVFault.Board", "Code, LongLabel, Status", "EEF, EEPROM fault, Inactive")]
        public void PrintBuildsTheColumnsThatEachReportMaps(string group, string columns, string firstRow)
        {
            // The group path is appended after GRP#. The parameters list maps six columns, while
            // the fault history and board reports map three each.
            DataTable table = (DataTable)host.Execute("GetParameterTableToPrint", "MDL#DeviceParameters|GRP#" + group)[0];

            Assert.Equal(columns, string.Join(", ", table.Columns.Cast<DataColumn>().Select(column => column.ColumnName)));
            Assert.Equal(firstRow, string.Join(", ", table.Rows[0].ItemArray));
        }

        private UpdateReadRawGroup NewRawGroup()
        {
            return new UpdateReadRawGroup(host.ProtocolsManager, host.DriveDevice, new ServiceTools(host.DriveDevice));
        }

        private IParameter Parameter(string id)
        {
            return (IParameter)host.DriveDevice.ParametersManager.GetElement(RAM + id);
        }

        [Fact]
        public void RawGroupReadsTheRawValuesOfItsParameters()
        {
            UpdateReadRawGroup group = NewRawGroup();
            Assert.True(group.AddOneParam(Parameter("RFR"), 3202));
            Assert.True(group.AddOneParam(Parameter("LCR"), 3204));
            // Adding RFR a second time still returns true but does not grow the group, which ends
            // up with two entries.
            Assert.True(group.AddOneParam(Parameter("RFR"), 3202));
            drive[3202] = 500;
            drive[3204] = 12;

            Assert.Equal(RefreshResult.Success, group.PerformOnUpdateStep());
            Assert.Equal(2, group.Count);
            Assert.Equal(500, group.RawParametersValuesDic[Parameter("RFR")]);
            Assert.Equal(12, group.RawParametersValuesDic[Parameter("LCR")]);

            drive.Powered = false;
            // With the drive off, the same step reports TimeOut instead of Success.
            Assert.Equal(RefreshResult.TimeOut, group.PerformOnUpdateStep());
        }

        [Fact]
        public void RawGroupHoldsAtMost24ParametersAndFollowsRemovalsAndClearing()
        {
            // Twenty-five parameters carry mbAddress values 100 to 124, while the address given to
            // AddOneParam is 0.
            List<Parameter> parameters = Enumerable.Range(0, 25).Select(i => new Parameter("P" + i)).ToList();
            parameters.ForEach(parameter => parameter.Add(new UInt16Attribute("mbAddress", 100 + parameters.IndexOf(parameter))));
            UpdateReadRawGroup group = NewRawGroup();

            Assert.All(parameters.Take(24), parameter => Assert.True(group.AddOneParam(parameter, 0)));
            // The 25th parameter is refused, so the group holds at most 24.
            Assert.False(group.AddOneParam(parameters[24], 0));

            // Removing returns true once, then false for a parameter no longer held.
            Assert.True(group.RemoveOneParam(parameters[0]));
            Assert.False(group.RemoveOneParam(parameters[0]));
            Assert.Equal(23, group.Count);
            Assert.DoesNotContain(parameters[0], group.RawParametersValuesDic.Keys);

            group.ClearAllParams();
            Assert.Equal(0, group.Count);
            Assert.Empty(group.RawParametersValuesDic);
            // An empty group's update step still succeeds.
            Assert.Equal(RefreshResult.Success, group.PerformOnUpdateStep());

            IEnumerator<IParameter> toFill = parameters.Cast<IParameter>().GetEnumerator();
            // Fill starts from the enumerator's current item, so MoveNext must come first. It
            // returns how many parameters it added and leaves Current on the last one taken, here
            // parameters[23]. The group keeps insertion order.
            toFill.MoveNext();
            Assert.Equal(24, group.Fill(toFill));
            Assert.Same(parameters[23], toFill.Current);
            Assert.Equal(parameters.Take(24), group.Parameters);

            group.RemoveOneParam(parameters[0]);
            group.RemoveOneParam(parameters[1]);
            // After two removals the source yields P0, P1, then P24. Fill takes the first two and
            // stops at the full group, and after moving on to P24 a second Fill adds none.
            IEnumerator<IParameter> refill = parameters.Take(2).Concat(parameters.Skip(24)).Cast<IParameter>().GetEnumerator();
            refill.MoveNext();
            Assert.Equal(2, group.Fill(refill));
            refill.MoveNext();
            Assert.Equal(0, group.Fill(refill));
            Assert.Equal(24, group.Count);
            Assert.False(group.AddOneParam(parameters[24], 0));
        }
    }
}
