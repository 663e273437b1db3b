using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Seltevik.App.Core.Properties;
using Seltevik.Core;
using Newtonsoft.Json;

namespace Seltevik.App.Core
{
    // one edge of a profile: its length, the angle to the edge before it and its hem type
    [Serializable]
    public class SequenceStep : BaseInpcProvider, ICloneable
    {
        public SequenceStep() { }

        public SequenceStep(Profile profile)
        {
            Profile = profile;
        }

        public string ID
        {
            get => field;
            set { field = value; OnPropertyChanged(); }
        }

        // angle to the previous edge in degree (of the first edge: its direction)
        public double Angle
        {
            get => field;
            set { field = value; OnPropertyChanged(); }
        }

        public double Length
        {
            get => field;
            set { field = value; OnPropertyChanged(); }
        }

        public double Conicity
        {
            get => field;
            set { field = value; OnPropertyChanged(); }
        }

        public bool IsFirst
        {
            get => field;
            set { field = value; OnPropertyChanged(); }
        }

        // false: the edge is joined to the previous one by a bar instead of a bend
        public bool Enabled { get; set; } = true;

        public Dictionary<SequenceStepProperty, SequenceStepPropertyValue> Properties { get; set; } = new();

        [JsonIgnore]
        public Profile Profile { get; set; }

        [JsonIgnore]
        public virtual bool IsCurve => false;

        [JsonIgnore]
        public string AngleID => Profile?.GetAngleId(this) ?? string.Empty;

        [JsonIgnore]
        public double Opening
        {
            get => GetHemDistance();
            set => SetHemType(GetArcType(), value);
        }

        [JsonIgnore]
        public bool IsOpen
        {
            get => GetArcType() == ArcType.HemOpen;
            set { if (value) SetHemType(ArcType.HemOpen, Opening); }
        }

        [JsonIgnore]
        public bool IsClose
        {
            get => GetArcType() == ArcType.HemClosed;
            set { if (value) SetHemType(ArcType.HemClosed, Opening); }
        }

        [JsonIgnore]
        public bool IsTearDrop
        {
            get => GetArcType() == ArcType.HemTearDrop;
            set { if (value) SetHemType(ArcType.HemTearDrop, Opening); }
        }

        public ArcType GetArcType()
        {
            return HemType?.ArcType ?? ArcType.Normal;
        }

        public double GetHemDistance()
        {
            return HemType?.Distance ?? 0;
        }

        public void SetHemType(ArcType type, double distance)
        {
            if (type == ArcType.Normal)
                Properties.Remove(SequenceStepProperty.eHemType);
            else
                Properties[SequenceStepProperty.eHemType] = new HemTypeProperty(type, distance);
            OnPropertyChanged(nameof(Opening));
            OnPropertyChanged(nameof(IsOpen));
            OnPropertyChanged(nameof(IsClose));
            OnPropertyChanged(nameof(IsTearDrop));
        }

        private HemTypeProperty HemType =>
            Properties.TryGetValue(SequenceStepProperty.eHemType, out var p) ? p as HemTypeProperty : null;

        public virtual object Clone()
        {
            var step = (SequenceStep)MemberwiseClone();
            step.Properties = new Dictionary<SequenceStepProperty, SequenceStepPropertyValue>(Properties);
            return step;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}: {1:0.000},{2:0.000},{3:0.000},{4},{5}",
                ID, Angle, Length, Conicity, Enabled, string.Join(";", Properties.Select(p => $"{p.Key}={p.Value}")));
        }
    }
}
