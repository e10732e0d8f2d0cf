// Stand-in for the total-station SDK's sensor interfaces (Brimeto.Ssi.Interfaces.*): environment, joystick, servo, properties, tilt, power, vision.
using System;

namespace Brimeto.Ssi.Interfaces
{
    public interface ISsiPressure
    {
        /// <summary>Atmospheric pressure in hPa.</summary>
        double GetPressure();
    }

    public interface ISsiTemperature
    {
    }

    public interface ISsiPpmCorrectionParameter
    {
        /// <summary>Carrier wave length of the distance meter's signal, in metres.</summary>
        double CarrierWaveLength { get; }
        double RefractiveIndex { get; }
    }
}

namespace Brimeto.Ssi.Interfaces.Joystick
{
    public enum JoystickTurnType
    {
        PresetDirection
    }

    public enum DirectionPreset
    {
        Up,
        Down,
        Left,
        Right
    }

    public interface IJoystickTurn
    {
    }

    public interface IJoystickTurnPresetDirection : IJoystickTurn
    {
        DirectionPreset Preset { get; set; }
        /// <summary>Turn speed in radians per second.</summary>
        double Speed { get; set; }
    }

    public interface ISsiJoystick
    {
        IJoystickTurn CreateTurn(JoystickTurnType type);
        void StartJoystick(IJoystickTurn turn);
        void StopJoystick();
    }
}

namespace Brimeto.Ssi.Interfaces.Servo
{
    public enum TurnToParameterType
    {
        Angles
    }

    public interface ITurnToParameter
    {
    }

    public interface ITurnToParameterAngle : ITurnToParameter
    {
        SphericalAngles Angles { get; set; }
    }

    public interface ISsiServo
    {
        ITurnToParameter CreateTurnToParameter(TurnToParameterType type);
        /// <summary>Blocks until the turn has ended.</summary>
        void TurnTo(ITurnToParameter parameter);
    }
}

namespace Brimeto.Ssi.Interfaces.SensorProperties
{
    public interface ISensorTextProperty
    {
        string Value { get; }
    }

    public interface ISensorNameProperty : ISensorTextProperty { }
    public interface ISensorFirmwareProperty : ISensorTextProperty { }
    public interface ISensorModelProperty : ISensorTextProperty { }
    public interface ISensorSerialNumberProperty : ISensorTextProperty { }

    public interface ISsiSensorProperties
    {
        /// <summary>Returns null when the sensor does not know the property.</summary>
        T GetProperty<T>() where T : class, ISensorTextProperty;
    }
}

namespace Brimeto.Ssi.Interfaces.Tilt
{
    public interface ISsiTiltCompensator
    {
        bool IsCompensatorEnabled { get; }
        void EnableCompensator();
        void DisableCompensator();
    }
}

namespace Brimeto.Ssi.Interfaces.Power
{
    public enum PowerSource
    {
        InternalBattery,
        External
    }

    public class PowerSourceEventArgs : EventArgs
    {
    }

    public interface ISsiPower
    {
        PowerSource CurrentPowerSource { get; }
        event EventHandler<PowerSourceEventArgs> CurrentPowerSourceChanged;
    }
}

namespace Brimeto.Ssi.Interfaces.Vision
{
    public interface ISsiVisionBeta
    {
    }
}
