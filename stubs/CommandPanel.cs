// Stand-in for the host frame's command panel component that carries a speed value.
namespace DeviceView.CommandPanel.Commands.Generic.Component
{
    public class UnsignedShortDataComponentDefault
    {
        private readonly ushort value;

        public UnsignedShortDataComponentDefault(ushort value)
        {
            this.value = value;
        }

        public ushort GetValue()
        {
            return value;
        }
    }
}
