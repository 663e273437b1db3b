/*
 * Holds two pinch speed settings as double properties of the "SpeedSettings" module, the key
 * MachineConfigData.SpeedSettings looks up. AddSettings registers both with defaults and extra
 * numeric arguments.
 */
using Seltevik.Config.DataItems;

namespace Seltevik.Config.Config
{
    public class SpeedConfigData : ModuleConfigData
    {
        public double PinchFeedSpeed
        {
            get => GetDouble();
            set=> SetValue(value);
        }

        public double PinchSpeed
        {
            get => GetDouble();
            set => SetValue(value);
        }

        public SpeedConfigData() : base("SpeedSettings")
        {

        }

        protected override void AddSettings()
        {
            AddSettings(new DoubleSettingsValue("PinchFeedSpeed", 75.0, 10.0, 200.0));
            AddSettings(new DoubleSettingsValue("PinchSpeed", 110.0, 10.0, 200.0));
        }

    }
}
