// Stand-in for a total-station driver's data objects: targets, observations, search window, turn parameters.
using System;
using Brimeto.Ssi.Interfaces.Joystick;
using Brimeto.Ssi.Interfaces.SensorProperties;
using Brimeto.Ssi.Interfaces.Servo;
using Brimeto.Ssi.Interfaces.TotalStation.Observations;
using Brimeto.Ssi.Interfaces.TotalStation.Search;
using Brimeto.Ssi.Interfaces.TotalStation.Targets;

namespace Brimeto.Ssi.Driver.Simulator
{
    internal abstract class SimTarget : ITarget
    {
        public TargetType TargetType { get; protected set; }
    }

    internal class ReflectorlessTarget : SimTarget, IDirectReflexTarget
    {
        public ReflectorlessTarget()
        {
            TargetType = TargetType.DirectReflex;
        }

        public bool UseLaserPointer { get; set; }

        public override string ToString()
        {
            return "DirectReflex, laser pointer " + (UseLaserPointer ? "on" : "off");
        }
    }

    internal class PrismTarget : SimTarget, IPrismAdvancedTarget
    {
        public PrismTarget(TargetType targetType)
        {
            TargetType = targetType;
        }

        public WorkingMode WorkingMode { get; set; }
        public TargetState State { get; set; }

        public override string ToString()
        {
            return TargetType + ", " + WorkingMode + ", " + State;
        }
    }

    internal class PrismIdTarget : PrismTarget, IPrismIdTarget
    {
        public PrismIdTarget() : base(TargetType.PrismId) { }
    }

    /// <summary>Angles and, when the beam came back, the slope distance.</summary>
    internal class Observation : IObservationContainer, IAngleObservation, IDistanceObservation
    {
        private readonly double? _distance;

        public Observation(SphericalAngles angles, double? distance)
        {
            Angles = angles;
            _distance = distance;
        }

        public SphericalAngles Angles { get; }
        public double SlopeDistance { get { return _distance.Value; } }

        public T GetObservation<T>() where T : class
        {
            if (typeof(T) == typeof(IDistanceObservation) && _distance == null)
                return null;
            return this as T;
        }
    }

    internal class SearchWindow : ISearchParameterRelativeAngles
    {
        public double HorizontalAngle { get; set; }
        public double VerticalAngle { get; set; }
    }

    internal class TurnToAngles : ITurnToParameterAngle
    {
        public SphericalAngles Angles { get; set; }
    }

    internal class JoystickTurn : IJoystickTurnPresetDirection
    {
        public DirectionPreset Preset { get; set; }
        public double Speed { get; set; }
    }

    internal class TextProperty : ISensorNameProperty, ISensorFirmwareProperty, ISensorModelProperty, ISensorSerialNumberProperty
    {
        public TextProperty(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
