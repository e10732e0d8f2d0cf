/*
 * Declares the callback signatures that code using a surveying instrument wrapper subscribes to,
 * covering tracking observations, connection and search results, tracking and target changes, and
 * completed measurements.
 */
using System;
using System.Collections.Generic;

using Brimeto.Ssi.DriverManagement;
using Brimeto.Ssi.Interfaces.TotalStation;
using Brimeto.Ssi.Core;
using Brimeto.Ssi.Interfaces.Vision;

namespace TalraTra
{
    public delegate void BrimetoTrackingNewObservationsHandler(IList<Measurement> measList);

    public delegate void BrimetoConnectionChangedHandler(string status);

    public delegate void BrimetoSearchCompletedHandler(int completionStatus, string message);

    public delegate void BrimetoTrackingStateChangeHandler(int state, string message);

    public delegate void BrimetoTargetChangedHandler(int targetType, string message);

    /// <summary>
    /// Carries one measurement as slope distance plus horizontal and vertical angles, with its
    /// timestamp and a message; the units are not fixed by this signature.
    /// </summary>
    public delegate void BrimetoMeasurementCompletedHandler(double slopeDistance, double horizontalAngle, double verticalAngle, DateTime t, string message);

    public delegate void BrimetoConnectCompletedHandler(int completionStatus, string message);
}
