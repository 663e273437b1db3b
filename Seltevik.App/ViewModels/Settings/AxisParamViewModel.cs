/*
 * Exposes the motion parameters of the AxisParamData object given to the constructor as bindable
 * properties. Each getter reads the field on every call, and each setter writes to it, then raises
 * a change notification that carries the old and new values. The view model keeps no other state,
 * so whatever the field holds is what the view shows.
 */
using Seltevik.App.Core;
using GalaSoft.MvvmLight.Command;

using Seltevik.Config;
using Seltevik.Core.Util;
using Seltevik.PLC.Beckhoff;

namespace Seltevik.App.ViewModels.Settings
{
    public class AxisParamViewModel : BaseViewModel
    {
        /// <summary>
        /// Source for every property below. It is assigned only in the constructor.
        /// </summary>
        private Config.Config.AxisParamData axisParamData;

        public double DefaultSpeedForward
        {
            get => axisParamData.DefaultSpeedForward;
            // The same setter steps are used by every property in this class: return early on an
            // equal value so no event fires, write the field, then read the value back through the
            // getter so the event reports what is actually stored.
            set
            {
                // This is an exact double comparison. Setting 1.0 when 1.0 is stored does nothing,
                // but NaN never equals itself, so assigning NaN raises the event every time.
                if (DefaultSpeedForward == value) return;
                var oldValue = DefaultSpeedForward;
                axisParamData.DefaultSpeedForward = value;
                var newValue = DefaultSpeedForward;
                RaisePropertyChanged(nameof(DefaultSpeedForward), oldValue, newValue);
            }
        }

        public double DefaultSpeedBackward 
        {
            get => axisParamData.DefaultSpeedBackward;
            set
            {
                if (DefaultSpeedBackward == value) return;
                var oldValue = DefaultSpeedBackward;
                axisParamData.DefaultSpeedBackward = value;
                var newValue = DefaultSpeedBackward;
                RaisePropertyChanged(nameof(DefaultSpeedBackward), oldValue, newValue);
            }
        }
        public double DefaultAcceleration 
        {
            get => axisParamData.DefaultAcceleration;
            set
            {
                if (DefaultAcceleration == value) return;
                var oldValue = DefaultAcceleration;
                axisParamData.DefaultAcceleration = value;
                var newValue = DefaultAcceleration;
                RaisePropertyChanged(nameof(DefaultAcceleration), oldValue, newValue);
            }
        }
        public double DefaultDeceleration 
        {
            get => axisParamData.DefaultDeceleration;
            set
            {
                if (DefaultDeceleration == value) return;
                var oldValue = DefaultDeceleration;
                axisParamData.DefaultDeceleration = value;
                var newValue = DefaultDeceleration;
                RaisePropertyChanged(nameof(DefaultDeceleration), oldValue, newValue);
            }
        }
        public double DefaultJerk 
        {
            get => axisParamData.DefaultJerk;
            set
            {
                if (DefaultJerk == value) return;
                var oldValue = DefaultJerk;
                axisParamData.DefaultJerk = value;
                var newValue = DefaultJerk;
                RaisePropertyChanged(nameof(DefaultJerk), oldValue, newValue);
            }
        }

        /// <summary>
        /// No range check is done here. Any double is written as given, including one below
        /// SWLimitNeg.
        /// </summary>
        public double SWLimitPos 
        {
            get => axisParamData.SWLimitPos;
            set
            {
                if (SWLimitPos == value) return;
                var oldValue = SWLimitPos;
                axisParamData.SWLimitPos = value;
                var newValue = SWLimitPos;
                RaisePropertyChanged(nameof(SWLimitPos), oldValue, newValue);
            }
        }

        public double SWLimitNeg 
        {
            get => axisParamData.SWLimitNeg;
            set
            {
                if (SWLimitNeg == value) return;
                var oldValue = SWLimitNeg;
                axisParamData.SWLimitNeg = value;
                var newValue = SWLimitNeg;
                RaisePropertyChanged(nameof(SWLimitNeg), oldValue, newValue);
            }
        }
        public double MaxPositionLag 
        {
            get => axisParamData.MaxPositionLag;
            set
            {
                if (MaxPositionLag == value) return;
                var oldValue = MaxPositionLag;
                axisParamData.MaxPositionLag = value;
                var newValue = MaxPositionLag;
                RaisePropertyChanged(nameof(MaxPositionLag), oldValue, newValue);
            }
        }


        /// <summary>
        /// Stores data as the source for all properties. Nothing is validated or read at
        /// construction.
        /// </summary>
        public AxisParamViewModel(Config.Config.AxisParamData data)
        {
            this.axisParamData = data;
        }
    }
}
