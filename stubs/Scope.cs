// Stand-in for the host frame's scope configuration: the plain data holders that the host hands
// to the scope services, each value in an attribute.
using System.Collections.Generic;
using System.Linq;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Parameters;

namespace DD.SysDev.Scope.ScopeInterface
{
    public enum TriggerType
    {
        Start,
        Stop,
    }

    public class ScopeInterfaceAttributes
    {
        public ScopeInterfaceAttributes(string selectedScope)
        {
            ScopeConfig = new ScopeConfigAttributes(selectedScope);
        }

        public ScopeConfigAttributes ScopeConfig { get; }
    }

    public class ScopeConfigAttributes
    {
        public ScopeConfigAttributes(string selectedScope)
        {
            SelectedScopeAttr = new StringAttribute("SelectedScope", selectedScope);
        }

        public StringAttribute SelectedScopeAttr { get; }

        public Dictionary<string, ScopeSubConfigAttributes> ScopeSubConfigDic { get; } = new Dictionary<string, ScopeSubConfigAttributes>();
    }

    /// <summary>
    /// One scope: its rate and duration, held by a parameter named after the scope, its channels
    /// and its triggers.
    /// </summary>
    public class ScopeSubConfigAttributes
    {
        public ScopeSubConfigAttributes(string scopeId, double rate, double duration, int channelsCount)
        {
            Parameter scope = new Parameter(scopeId);
            SelectedRateAttr = new DoubleAttribute("SelectedRate", rate);
            SelectedDurationAttr = new DoubleAttribute("SelectedDuration", duration);
            scope.Add(SelectedRateAttr);
            scope.Add(SelectedDurationAttr);
            ChannelsConfig = new ChannelsConfigAttributes(channelsCount);
        }

        public DoubleAttribute SelectedRateAttr { get; }

        public DoubleAttribute SelectedDurationAttr { get; }

        public ChannelsConfigAttributes ChannelsConfig { get; }

        public TriggersConfigAttributes TriggersConfig { get; } = new TriggersConfigAttributes();
    }

    public class ChannelsConfigAttributes
    {
        public ChannelsConfigAttributes(int channelsCount)
        {
            ChannelsArray = Enumerable.Range(0, channelsCount).Select(i => new ChannelAttributes()).ToArray();
        }

        public ChannelAttributes[] ChannelsArray { get; }
    }

    public class ChannelAttributes
    {
        public StringAttribute ParameterPath { get; } = new StringAttribute("ParameterPath", string.Empty);
    }

    public class TriggersConfigAttributes
    {
        public StringAttribute SelectedDisplayAttr { get; } = new StringAttribute("SelectedDisplay", string.Empty);

        public Dictionary<string, ScopeTriggersSubConfigAttributes> TriggersSubConfigDic { get; } = new Dictionary<string, ScopeTriggersSubConfigAttributes>();
    }

    /// <summary>
    /// The start and stop triggers, by TriggerType.
    /// </summary>
    public class ScopeTriggersSubConfigAttributes
    {
        public ScopeTriggersSubConfigAttributes(int conditionsCount)
        {
            ScopeTriggersArray = new[] { new ScopeTriggerAttributes(conditionsCount), new ScopeTriggerAttributes(conditionsCount) };
        }

        public ScopeTriggerAttributes[] ScopeTriggersArray { get; }
    }

    public class ScopeTriggerAttributes
    {
        public ScopeTriggerAttributes(int conditionsCount)
        {
            TriggerConditionsArray = Enumerable.Range(0, conditionsCount).Select(i => new TriggerConditionAttributes()).ToArray();
        }

        public TriggerConditionAttributes[] TriggerConditionsArray { get; }

        public DoubleAttribute SelectedDelayAttr { get; } = new DoubleAttribute("SelectedDelay", 0.0);
    }

    public class TriggerConditionAttributes
    {
        public StringAttribute ParameterPath { get; } = new StringAttribute("ParameterPath", string.Empty);

        public BooleanAttribute SelectedAttr { get; } = new BooleanAttribute("Selected", false);
    }
}
