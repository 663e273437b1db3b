/*
 * Describes one bend of a profile and exposes its bend settings. Plain values such as position,
 * angle, orders and the Default fields are serialized with the bow. The settings skipped by JSON
 * are read and written through the owning Profile's BendSetup, keyed by this bow's ID. Most of
 * those getters return a stored per-bow value when one exists and otherwise fall back to a Default
 * field, the profile or the machine configuration. Profile must therefore be assigned before any
 * of them is used, ToString included. Offsets and the clamp opening are stored in millimetres, and
 * several accessors convert to and from inches when the machine configuration is set to inch.
 */
using Seltevik.App.Core.Properties;
using Seltevik.App.Drafting;
using Seltevik.Config;
using Newtonsoft.Json;
using System;
using System.Text;

namespace Seltevik.App.Core
{
    [Serializable]
    public class Bow
    {
        /// <summary>
        /// ID is the key under which BendSetup stores this bow's settings, so bows sharing an ID
        /// would share all of them.
        /// </summary>
        public string ID { get; set; }
        public bool IsCurve { get; set; }
        /// <summary>
        /// OrigPos, OrigAngle and OrigConicity receive the same initial values as Pos, Angle and
        /// Conicity in the constructors, and keep them while the current values are edited.
        /// </summary>
        public double OrigPos { get; set; }
        public double Pos { get; set; } //in mm
        public double OrigAngle { get; set; } // Originaler Winkel in Degree BLIECH TYP SPEZIFISCHER WINKEL
        public double Angle { get; set; }//Angle to bend this bow, in degree

        /// <summary>
        /// CopyProperties transfers an order only when the source value is above zero, so a zero or
        /// negative source leaves the target's order as it was.
        /// </summary>
        public int Order1 { get; set; }
        public int Order2 { get; set; }

        public double Radius { get; set; }

        public bool Flip { get; set; }
        public bool Rotate { get; set; }

        public double Height { get; set; }

        /// <summary>
        /// The Default values are serialized with the bow and serve as fallbacks when the setup
        /// holds no value for this bow.
        /// </summary>
        public double DefaultClampOpen { get; set; }
        public double InsideWidth { get; set; }//InsideWidth → defines the bending height of the workpiece
        public double OutsideHeight { get; set; }
        public double DefaultFingerPos { get; set; }
        public double DefaultParkPosition { get; set; }
        public double DefaultPressOffset { get; set; }
        public double DirFac { get; set; }

        [JsonIgnoreAttribute]
        public bool EnablePressRelease
        {
            get
            {
                // Falls back to false, not to a Default field, when the setup has no entry for
                // this bow.
                if (HasProperty(BowProperty.EnablePressRelease))
                    return GetBooleanProperty(BowProperty.EnablePressRelease);
                else
                    return false;
            }
            set => SetProperty(BowProperty.EnablePressRelease, value);
        }

        [JsonIgnoreAttribute]
        public double FingerPos
        {
            get
            {
                // The check is on presence, not value, so an explicit setup value of 0 still wins
                // over DefaultFingerPos.
                if (HasProperty(BowProperty.FingerPos))
                    return GetDoubleProperty(BowProperty.FingerPos);
                else
                    return DefaultFingerPos;
            }
            set => SetProperty(BowProperty.FingerPos, value);
        }
        
        [JsonIgnoreAttribute]
        public double ParkPosition
        {
            get
            {
                if (HasProperty(BowProperty.ParkPosition))
                    return GetDoubleProperty(BowProperty.ParkPosition);
                else
                    return DefaultParkPosition;
            }
            set => SetProperty(BowProperty.ParkPosition, value);
        }

        [JsonIgnoreAttribute]
        public double GripperOffset
        {
            get {
                // There is no fallback, so without a stored value the result is whatever BendSetup
                // returns for a missing entry, converted to inch when needed.
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                    return App.ToInch(GetDoubleProperty(BowProperty.GripperOffset)); 
                else
                    return GetDoubleProperty(BowProperty.GripperOffset);
            } 
            set
            {
                // Stores millimetres in every case, so a value entered in inch is converted before
                // storing and reads back unchanged through the getter.
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch) 
                    SetProperty(BowProperty.GripperOffset, App.ToMM(value));
                else
                    SetProperty(BowProperty.GripperOffset, value);
            }
        }

        [JsonIgnoreAttribute]
        public double ClampOpen
        {
            get
            {
                // Unlike the presence checks elsewhere, a stored 0 counts as unset. With
                // DefaultClampOpen 12, a stored 0 gives 12 and a stored 5 gives 5. No unit
                // conversion happens here; DisplayClampOpen does it.
                double v = GetDoubleProperty(BowProperty.ClampOpen);
                double result = v != 0 ? v : DefaultClampOpen;                

                return result;
            }
            set => SetProperty(BowProperty.ClampOpen, value);
        }

        [JsonIgnoreAttribute]
        public double PressOffset
        {
            get
            {
                double result = 0;

                // The source is chosen first and converted afterwards, so both the override and
                // DefaultPressOffset are treated as millimetres and reported in the display unit.
                if (HasProperty(BowProperty.PressOffset))
                    result = GetDoubleProperty(BowProperty.PressOffset);
                else
                    result = DefaultPressOffset;

                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                    result = App.ToInch(result);

                return result;
            }
            set
            {
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                    SetProperty(BowProperty.PressOffset, App.ToMM(value));
                else
                    SetProperty(BowProperty.PressOffset, value);
            }
        }

        [JsonIgnoreAttribute]
        public double ToolRadius
        {
            get
            {
                double result = 0;

                // Falls back to the profile's tool radius. There is no setter, so an override must
                // be written through SetProperty.
                if (HasProperty(BowProperty.ToolRadius))
                    result = GetDoubleProperty(BowProperty.ToolRadius);
                else
                    result = this.Profile.ToolRadius;

                return result;
            }
        }

        [JsonIgnoreAttribute]
        public double DisplayClampOpen
        {
            get { 
                // Wraps ClampOpen, so the zero-means-default rule applies before the inch
                // conversion, and the setter stores millimetres through ClampOpen.
                if(MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                    return App.ToInch(ClampOpen);
                else
                    return ClampOpen;
            }
            set {
                if (MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                    ClampOpen = App.ToMM(value);
                else
                    ClampOpen = value;
            }
        }

        [JsonIgnoreAttribute]
        public string Unit
        {
            get {
                // This label follows the same IsInch switch that the display accessors use for
                // their conversion.
                if(MachineConfigService.Instance.ConfigData.AppConfig.IsInch)
                    return "inch";
                else
                    return "mm";
            }
        }

        [JsonIgnoreAttribute]
        public double BendCorrection
        {
            // Has no fallback and no unit conversion, unlike the offsets above.
            get => GetDoubleProperty(BowProperty.BendCorrection);
            set => SetProperty(BowProperty.BendCorrection, value);
        }
        [JsonIgnoreAttribute]
        public double DisplayAngle
        {
            // Drops the sign of Angle, so -90 and 90 both display as 90.
            get => Math.Abs(Angle);
        }
        public double OrigConicity { get; set; }
        public double Conicity { get; set; } //in degree
        public double ConicityRev { get; set; } //in degree

        /// <summary>
        /// Speeds start at 100 and are carried over by CopyProperties together with
        /// EnableSecondStep.
        /// </summary>
        public double Speed1 { get; set; } = 100;
        public double Speed2 { get; set; } = 100;
        public bool EnableSecondStep { get; set; } = false;

        public bool DefaultIsSmartBend { get; set; }

        [JsonIgnoreAttribute]
        public double PinchDepth
        {
            get
            {
                // Falls back to the machine-wide pinch clamping offset, so changing that
                // configuration affects every bow without its own value.
                if (HasProperty(BowProperty.PinchDepth))
                    return GetDoubleProperty(BowProperty.PinchDepth);
                else
                    return MachineConfigService.Instance.ConfigData.UpperBending.PinchClampingOffset;
            }
            set => SetProperty(BowProperty.PinchDepth, value);
        }

        [JsonIgnoreAttribute]
        public bool IsSmartBend
        {
            get
            {
                if (HasProperty(BowProperty.IsSmartBend))
                    return GetBooleanProperty(BowProperty.IsSmartBend);
                else
                    return DefaultIsSmartBend;
            }
            set => SetProperty(BowProperty.IsSmartBend, value);
        }

        /// <summary>
        /// IsSmartHem and IsPinch are plain in-memory flags. They are neither kept in the setup nor
        /// written to JSON.
        /// </summary>
        [JsonIgnoreAttribute]
        public bool IsSmartHem { get; set; } = false;

        [JsonIgnoreAttribute]
        public bool IsHem
        {
            // The threshold is strict and ignores the sign: an Angle of -160 or 160 counts as a
            // hem, while 150 does not.
            get => Math.Abs(Angle) > 150;
        }
        [JsonIgnoreAttribute]
        public bool IsPinch { get; set; }

        [JsonIgnoreAttribute]
        public BendArc Arc { get; set; }
        [JsonIgnoreAttribute]
        public Profile Profile { get; set; }

        public Bow() { }

        /// <summary>
        /// The full constructor sets original and current values alike, zeroes the heights, marks
        /// the bow as not a curve and sets DirFac to 1.
        /// </summary>
        public Bow(string id, double pos, double angle, int order1, int order2, double radius, double conicity, double conicityRev)
        {
            ID = id;
            OrigPos = pos;
            Pos = pos;
            OrigAngle = angle;
            Angle = angle;
            Order1 = order1;
            Order2 = order2;
            Radius = radius;
            Height = 0;
            InsideWidth = 0;
            OutsideHeight = 0;
            OrigConicity = conicity;
            Conicity = conicity;
            ConicityRev = conicityRev;
            IsCurve = false;
            DirFac = 1;
        }

        /// <summary>
        /// The position-only constructor defaults to a curve. Angle, orders, radius and conicity
        /// stay at zero.
        /// </summary>
        public Bow(string id, double pos, bool isCurve = true)
        {
            ID = id;
            OrigPos = pos;
            Pos = pos;
            IsCurve = isCurve;
            DirFac = 1;
        }

        /// <summary>
        /// Copies editable settings from one array to another, index by index, and does nothing
        /// when the lengths differ. Positions, angles, radius, conicity and setup-stored values are
        /// not copied. Both arrays and all their elements must be non-null. For example, a source
        /// Order1 of 0 with a target Order1 of 3 leaves 3 in place.
        /// </summary>
        public static void CopyProperties(Bow[] from, Bow[] to)
        {
            if (from.Length == to.Length)
            {
                for (int i = 0; i < from.Length && i < to.Length; i++)
                {
                    if (from[i].Order1 > 0)
                        to[i].Order1 = from[i].Order1;
                    if (from[i].Order2 > 0)
                        to[i].Order2 = from[i].Order2;
                    to[i].Flip = from[i].Flip;
                    to[i].Rotate = from[i].Rotate;

                    to[i].DefaultFingerPos = from[i].DefaultFingerPos;
                    to[i].DefaultParkPosition = from[i].DefaultParkPosition;
                    to[i].DefaultIsSmartBend = from[i].DefaultIsSmartBend;
                    to[i].IsCurve = from[i].IsCurve;
                    to[i].Speed1 = from[i].Speed1;
                    to[i].Speed2 = from[i].Speed2;
                    to[i].EnableSecondStep = from[i].EnableSecondStep;                    
                }
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // The invariant culture keeps a dot as the decimal separator on every locale. Reading
            // PinchDepth goes through BendSetup, so this needs Profile to be set.
            sb.Append(String.Format(System.Globalization.CultureInfo.InvariantCulture, "Bow {0}: {1:0.00} ({2},{3}),{4},{5},{6},{7},{8:0.0},{9:0.0},{10},{11}", ID, Angle, Order1, Order2, DefaultFingerPos, DefaultParkPosition, DefaultPressOffset, IsCurve, Speed1, Speed2, EnableSecondStep, PinchDepth));

            return sb.ToString();
        }

        /// <summary>
        /// Sets a double value for this bow in the current setup.
        /// </summary>
        /// <param name="p">The property.</param>
        /// <param name="value">The value.</param>
        public void SetProperty(BowProperty p, double value)
        {
            // Every accessor below delegates to Profile.BendSetup with this bow's ID, so a null
            // Profile or BendSetup throws a NullReferenceException.
            Profile.BendSetup.SetProperty(ID, p, value);
        }

        /// <summary>
        /// Sets a boolean value for this bow in the current setup.
        /// </summary>
        /// <param name="p">The property.</param>
        /// <param name="value">The value.</param>
        public void SetProperty(BowProperty p, bool value)
        {
            Profile.BendSetup.SetProperty(ID, p, value);
        }

        /// <summary>
        /// Removes a property from this bow in the current setup.
        /// </summary>
        /// <param name="p">The property.</param>
        public void RemovePropterty(BowProperty p)
        {
            Profile.BendSetup.RemoveProperty(ID, p);
        }

        /// <summary>
        /// Checks if this bow has a specified property set in the current setup.
        /// </summary>
        /// <param name="p">The property.</param>
        /// <returns>true if the property exists</returns>
        public bool HasProperty(BowProperty p)
        {
            return Profile.BendSetup.HasProperty(ID, p);
        }

        /// <summary>
        /// Initializes a property with a double value, using a fallback value if it has no value set
        /// </summary>
        /// <param name="p">The property to initialize</param>
        /// <param name="value">The fallback default value</param>
        public void InitProperty(BowProperty p, double value)
        {
            Profile.BendSetup.InitProperty(ID, p, value);
        }

        /// <summary>
        /// Gets the Double value of a specified property
        /// </summary>
        /// <param name="p">The property</param>
        /// <returns>The found value otherwise 0</returns>
        public double GetDoubleProperty(BowProperty p)
        {
            return Profile.BendSetup.GetDoubleProperty(ID, p);
        }

        /// <summary>
        /// Gets the boolean value of a specified property
        /// </summary>
        public bool GetBooleanProperty(BowProperty p)
        {
            return Profile.BendSetup.GetBooleanProperty(ID, p);
        }
    }
}
