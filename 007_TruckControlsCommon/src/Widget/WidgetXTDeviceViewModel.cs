using System.Windows.Threading;
using Truck.Model.Configuration;

namespace Truck.Controls.Common.Widget
{
    /// <summary>
    /// XT server tile: the base class's icon and opacity, with name and address taken from
    /// ModifyData when it is set, as in the PC and tablet tiles.
    /// </summary>
    public class WidgetXTDeviceViewModel : WidgetViewModelBase
    {
        public WidgetXTDeviceViewModel(Dispatcher dispatcher) : base(dispatcher)
        {
        }

        public override void SetData(CommonData xtServer)
        {
            base.SetData(xtServer);

            var data = xtServer.ModifyData ?? xtServer;
            DeviceName = data.HostName;
            if (data.SourceNicDto != null)
            {
                DeviceIP = data.SourceNicDto.IPAddress;
            }
        }
    }
}
