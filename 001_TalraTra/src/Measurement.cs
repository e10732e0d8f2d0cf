/*
 * Holds one total station reading that may carry angles, a slope distance, or both, with flags
 * marking which parts are set. FromObservationContainer builds it from an observation container's
 * angle and distance observations, and ToString renders the parts that are present.
 */
namespace TalraTra
{
    public class Measurement
    {
        public Measurement(double slopeDistance) {
            HasSlopeDistance = true;
            SlopeDistance = slopeDistance;
        }

        public Measurement(double horizontalAngle, double verticalAngle) {
            HasAngles = true;
            HorizontalAngle = horizontalAngle;
            VerticalAngle = verticalAngle;
        }

        public Measurement(double slopeDistance, double horizontalAngle, double verticalAngle) {
            HasSlopeDistance = true;
            SlopeDistance = slopeDistance;

            HasAngles = true;
            HorizontalAngle = horizontalAngle;
            VerticalAngle = verticalAngle;
        }

        /// <summary>
        /// Each constructor sets a flag together with the values it guards, so check the flag
        /// before reading those values.
        /// </summary>
        public bool HasAngles { get; set; }
        public double HorizontalAngle { get; set; }
        public double VerticalAngle { get; set; }

        public bool HasSlopeDistance { get; set; }
        public double SlopeDistance { get; set; }

        public static Measurement FromObservationContainer(Brimeto.Ssi.Interfaces.TotalStation.Observations.IObservationContainer measurement) {
            Brimeto.Ssi.Interfaces.TotalStation.Observations.IAngleObservation angles = measurement.GetObservation<Brimeto.Ssi.Interfaces.TotalStation.Observations.IAngleObservation>();
            Brimeto.Ssi.Interfaces.TotalStation.Observations.IDistanceObservation distance = measurement.GetObservation<Brimeto.Ssi.Interfaces.TotalStation.Observations.IDistanceObservation>();

            // The checks run from most to least complete, so a container holding both observations
            // never lands in a single-part branch.
            if (angles != null && distance != null)
                return new Measurement(distance.SlopeDistance, angles.Angles.HorizontalAngle, angles.Angles.VerticalAngle);

            if (angles != null) {
                return new Measurement(angles.Angles.HorizontalAngle, angles.Angles.VerticalAngle);
            }

            if (distance != null)
                return new Measurement(distance.SlopeDistance);

            // Null when the container has neither an angle nor a distance observation, so callers
            // must handle a missing result.
            return null;
        }

        public override string ToString() {
            string msg = string.Empty;

            if (HasAngles)
                msg += string.Format("HA: {0}, VA: {1}", Brimeto.Ssi.Components.Core.Formats.Units.Angles.Format(HorizontalAngle), Brimeto.Ssi.Components.Core.Formats.Units.Angles.Format(VerticalAngle));

            // The separator appears only between two parts, as in "HA: x, VA: y, SD: z"; with
            // neither flag set the result is an empty string.
            if (HasAngles && HasSlopeDistance)
                msg += ", ";

            if (HasSlopeDistance)
                msg += string.Format("SD: {0}", Brimeto.Ssi.Components.Core.Formats.Units.Distances.Format(SlopeDistance));

            return msg;
        }
    }
}
