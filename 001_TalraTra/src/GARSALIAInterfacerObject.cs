using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Brimeto.Ssi;
using Brimeto.Ssi.Connection;
using Brimeto.Ssi.DriverManagement;
using Brimeto.Ssi.Interfaces.Joystick;
using Brimeto.Ssi.Interfaces.Servo;
using Brimeto.Ssi.Interfaces.SensorProperties;
using Brimeto.Ssi.Interfaces.Tilt;
using Brimeto.Ssi.Interfaces.TotalStation;
using Brimeto.Ssi.Interfaces.TotalStation.Observations;
using Brimeto.Ssi.Interfaces.TotalStation.Search;
using Brimeto.Ssi.Interfaces.TotalStation.Targets;
using Brimeto.Ssi.Interfaces.Vision;
using Brimeto.Ssi.Interfaces.Power;
using Brimeto.Ssi.Components.Controls;
using Brimeto.Ssi.Components.Controls.Connection;

namespace TalraTra
{
    public delegate void BrimetoMeasurementCompletedHandler(double distanceInMeters, double horzAngleInDegrees, double vertAngleInDegrees, DateTime measurementTimeStamp, string mdsg);
    public delegate void BrimetoConnectCompletedHandler(int ConnectionStateIn, string mdsg);
    public delegate void BrimetoConnectionChangedHandler(int ConnectionStateIn);
    public delegate void BrimetoSearchCompletedHandler(int TargetState, string mdsg);
    public delegate void BrimetoTargetChangedHandler(int TargetType, string strTargetType);
    public delegate void BrimetoTrackingStateChangeHandler(int TrackingState, string strTrackingState);
    public delegate void BrimetoTrackingNewObservationsHandler(List<Measurement> TrackingObsData);


    public class GARSALIABrimetoInterfacer
    {

        #region EventHandlers

        [field: NonSerialized]
        public event BrimetoMeasurementCompletedHandler OnBrimetoMeasurementCompleted;
        [field: NonSerialized]
        public event BrimetoConnectCompletedHandler OnBrimetoConnectCompleted;
        [field: NonSerialized]
        public event BrimetoConnectionChangedHandler OnBrimetoConnectionChangedCallBack;
        [field: NonSerialized]
        public event BrimetoSearchCompletedHandler OnBrimetoSearchCompleted;
        [field: NonSerialized]
        public event BrimetoTargetChangedHandler OnBrimetoTargetChangedCallback;
        [field: NonSerialized]
        public event BrimetoTrackingStateChangeHandler OnBrimetoTrackingStateChangeCallBack;
        [field: NonSerialized]
        public event BrimetoTrackingNewObservationsHandler OnBrimetoTrackingNewObservationsCallBack;

        #endregion

        List<Measurement> trackingMeasurements = new List<Measurement>();

        #region public Properties

        public string SensorName { get; set; }
        public string Firmware { get; set; }
        public string ModelName { get; set; }
        public string SerialNo { get; set; }

        #endregion

        #region private local vars

        private Brimeto.Ssi.ISensor _sensor;

        private Brimeto.Ssi.Interfaces.TotalStation.Targets.ISsiTargets _targetsInterface;
        private Brimeto.Ssi.Interfaces.TotalStation.Observations.ISsiMeasurement _measurement;
        private Brimeto.Ssi.Interfaces.TotalStation.Search.ISsiSearch _search;
        private Brimeto.Ssi.Interfaces.TotalStation.Observations.ISsiTracking _tracking;
        private Brimeto.Ssi.Interfaces.Servo.ISsiServo _servo;
        private Brimeto.Ssi.Interfaces.Joystick.ISsiJoystick _joystick;
        private Brimeto.Ssi.Interfaces.TotalStation.ISsiTrackLight _trackLight;
        private Brimeto.Ssi.Interfaces.Power.ISsiPower _power;
        private Brimeto.Ssi.Interfaces.ISsiTemperature _temperature;
        private Brimeto.Ssi.Interfaces.ISsiPressure _pressure;
        private Brimeto.Ssi.Interfaces.ISsiPpmCorrectionParameter _ppmCorrectionParameter;
        private Brimeto.Ssi.Interfaces.TotalStation.ISsiIdleAngles _idleAngles;
        private Brimeto.Ssi.Interfaces.TotalStation.ISsiFace _changeFace;
        private Brimeto.Ssi.Interfaces.SensorProperties.ISsiSensorProperties _ssiSensorProperties;
        private Brimeto.Ssi.Interfaces.Tilt.ISsiTiltCompensator _ssiTiltCompensator;

        //I recommend you to use the ISsiVisionBeta interface if you will use the Vision output by now.
        //The V1 interface has the same Vision functions than the Beta interface, but it has some functions that can make your code don't work.
        private Brimeto.Ssi.Interfaces.Vision.ISsiVisionBeta _ssiVision;

        ConnectionState _lastConnectionState;
        List<TargetType> availableTargetTypes = new List<TargetType>();

        Boolean bAnglesOnly;

        #endregion

        #region Public Methods
        
        //set that we only want angles, not distance measurements  (much faster)
        public void SetAnglesOnly(Boolean bState) {
            bAnglesOnly = bState;
        }

        //constructor
        public Boolean Init() {
            Boolean ret = true;

            bAnglesOnly = false;

            return ret;
        }

        //Call Connect() this will open up the connectionSettings form
        public bool Connect(string driverAssemblyPath)
        {
            bool bRet = false;
            if (string.IsNullOrEmpty(driverAssemblyPath))
            {
                MessageBox.Show("No driver assembly specified in app.config. Make sure the app.config file exists and the value of 'driverAssembly' (appSettings section) points to the desired driver.", "Missing driver assembly path", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return bRet;
            }
            if (!File.Exists(driverAssemblyPath))
            {
                MessageBox.Show(string.Format("The desired driver assembly '{0}' was not found. Check the value of 'driverAssembly' (appSettings section) in the app.config file.", driverAssemblyPath), "Invalid driver assembly path", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return bRet;
            }
            string errorMsg = "";
            try
            {
                // Prepare ISV information for licensing
                Brimeto.Ssi.DriverManagement.IIsvDetails isvDetails = new IsvDetails();
                // Create driver manager instance
                Brimeto.Ssi.DriverManagement.IDriverManager driverManager = new DriverManager(isvDetails);

                // Register driver in the located assembly
                System.Reflection.Assembly driverAssembly = System.Reflection.Assembly.LoadFrom(driverAssemblyPath);
                driverManager.RegisterDriverAssembly(driverAssembly);

                // Retrieve list of available drivers
                System.Collections.Generic.IList<Brimeto.Ssi.IDriverInformation> driverInfoList = driverManager.ListAvailableDrivers();

                // Only the first driver registered from the assembly is used. If the assembly
                // registers no drivers, false is returned, and OnBrimetoConnectCompleted gets
                // state 4 with an empty message.
                if (driverInfoList.Count > 0)
                {
                    Brimeto.Ssi.IDriverInformation driverInfo = driverInfoList[0];
                    Brimeto.Ssi.IDriver driver = driverManager.CreateDriver(driverInfo);
                    _sensor = driver.CreateSensor();

                    bRet = _Connect();
                }
            }
            catch (System.ArgumentNullException ane)
            {
                errorMsg = ane.Message;
            }
            catch (Brimeto.Ssi.LicenseException le)
            {
                errorMsg = le.Message;
            }
            catch (Brimeto.Ssi.DriverManagement.InvalidDriverException ide)
            {
                errorMsg = ide.Message;
            }
            catch (System.Exception e)
            {
                errorMsg = e.Message;
            }
            // The connect failure is reported here only when bRet is false. _Connect always
            // returns true, so once a sensor exists its result, or the dialog cancel, is reported
            // through OnConnectCompleted or _Connect instead.
            if (!bRet && (OnBrimetoConnectCompleted != null))
            {
                // 4 is the state reported when no sensor was ever created, for example when the
                // driver fails to load. Otherwise the sensor's own ConnectionState is sent as an
                // int.
                Int32 t = 4;
                if (_sensor != null)
                {
                    t = (Int32)_sensor.ConnectionState;
                }
                OnBrimetoConnectCompleted(t, errorMsg);
            }
            return bRet;
        }

        private bool _Connect()
        {
            bool bRet = false;

            // A Form that allows the user the set the connection type and parameters.
            Brimeto.Ssi.Components.Controls.Connection.ConnectionSettingsDialog dialog = new ConnectionSettingsDialog(_sensor);
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                Brimeto.Ssi.Connection.ConnectionSettings settings = new Brimeto.Ssi.Connection.ConnectionSettings(dialog.ConnectionType, dialog.ConnectionParameters);
                _sensor.BeginConnect(settings, new AsyncCallback(OnConnectCompleted), this._sensor); 
            }
            else
            {
                if (OnBrimetoConnectCompleted != null)
                {
                    OnBrimetoConnectCompleted((Int32)_sensor.ConnectionState, "Connection Settings Dialog Aborted");
                }
            }
            // True both when the connect was started and when the dialog was cancelled. The cancel
            // is reported only through the event.
            bRet = true;
            return bRet;
        }

        private void OnConnectCompleted(IAsyncResult ar)
        {
            try
            {
                // The sensor comes back from AsyncState. This is the same object passed to
                // BeginConnect in _Connect, so _sensor is unchanged unless it was replaced
                // meanwhile.
                _sensor = (ISensor)ar.AsyncState;
                // End the connect operation and retrieve results
                _sensor.EndConnect(ar);
                SetSensor(this._sensor);

                string strMesg = "";
                // _ssiSensorProperties is set by SetSensor just above, so the properties can only
                // be read after SetSensor has run. Each property is optional: a missing one is
                // left out of the message and its public property keeps its old value.
                Brimeto.Ssi.Interfaces.SensorProperties.ISensorNameProperty NameProperty = this._ssiSensorProperties.GetProperty<Brimeto.Ssi.Interfaces.SensorProperties.ISensorNameProperty>();
                if (NameProperty != null)
                {
                    this.SensorName = NameProperty.Value;
                    strMesg += "Sensor: [";
                    strMesg += NameProperty.Value;
                    strMesg += "]";
                }
                Brimeto.Ssi.Interfaces.SensorProperties.ISensorFirmwareProperty FwProp = this._ssiSensorProperties.GetProperty<Brimeto.Ssi.Interfaces.SensorProperties.ISensorFirmwareProperty>();
                if (FwProp != null)
                {
                    this.Firmware = FwProp.Value;
                    strMesg += " Firmware: [";
                    strMesg += FwProp.Value;
                    strMesg += "]";
                }
                Brimeto.Ssi.Interfaces.SensorProperties.ISensorModelProperty ModelProp = this._ssiSensorProperties.GetProperty<Brimeto.Ssi.Interfaces.SensorProperties.ISensorModelProperty>();
                if (ModelProp != null)
                {
                    this.ModelName = ModelProp.Value;
                    strMesg += " Model: [";
                    strMesg += ModelProp.Value;
                    strMesg += "]";
                }
                Brimeto.Ssi.Interfaces.SensorProperties.ISensorSerialNumberProperty SerialProp = this._ssiSensorProperties.GetProperty<Brimeto.Ssi.Interfaces.SensorProperties.ISensorSerialNumberProperty>();
                if (SerialProp != null)
                {
                    this.SerialNo = SerialProp.Value;
                    strMesg += " SerialNo: [";
                    strMesg += SerialProp.Value;
                    strMesg += "]";
                }


                if (OnBrimetoConnectCompleted != null)
                {
                    OnBrimetoConnectCompleted((Int32)_sensor.ConnectionState, strMesg);
                }
                // The handler is attached only after a connect succeeds. A repeat connect on the
                // same sensor object attaches it a second time.
                _sensor.ConnectionStateChanged += new EventHandler<ConnectionStateChangedEventArgs>(SensorOnConnectionStateChanged);
                // Called once by hand so _lastConnectionState is set from the current state before
                // any change event arrives. The null sender is passed because the handler does not
                // read it.
                SensorOnConnectionStateChanged(null, new ConnectionStateChangedEventArgs(_sensor, _sensor.ConnectionState));

            }
            catch (Exception ex)
            {
                // Handle any errors
                if (this._sensor.ConnectionState == ConnectionState.Disconnected)
                {
                    this._sensor.Disconnect();
                }
                if (OnBrimetoConnectCompleted != null)
                {
                    OnBrimetoConnectCompleted((Int32)_sensor.ConnectionState, ex.Message);
                }
            }
        }



        //initialize the sensor options
        public void SetSensor(ISensor sensor)
        {
            // Acquire interfaces
            _measurement = sensor.GetInterface<Brimeto.Ssi.Interfaces.TotalStation.Observations.ISsiMeasurement>();
            
            _search = sensor.GetInterface<Brimeto.Ssi.Interfaces.TotalStation.Search.ISsiSearch>();

            _tracking = sensor.GetInterface<Brimeto.Ssi.Interfaces.TotalStation.Observations.ISsiTracking>();
            _servo = sensor.GetInterface<Brimeto.Ssi.Interfaces.Servo.ISsiServo>();
            _joystick = sensor.GetInterface<Brimeto.Ssi.Interfaces.Joystick.ISsiJoystick>();
            _trackLight = sensor.GetInterface<Brimeto.Ssi.Interfaces.TotalStation.ISsiTrackLight>();
            _pressure = sensor.GetInterface<Brimeto.Ssi.Interfaces.ISsiPressure>();
            _temperature = sensor.GetInterface<Brimeto.Ssi.Interfaces.ISsiTemperature>();
            _ppmCorrectionParameter = sensor.GetInterface<Brimeto.Ssi.Interfaces.ISsiPpmCorrectionParameter>();
            _idleAngles = sensor.GetInterface<Brimeto.Ssi.Interfaces.TotalStation.ISsiIdleAngles>();
            _changeFace = sensor.GetInterface<Brimeto.Ssi.Interfaces.TotalStation.ISsiFace>();
            _ssiSensorProperties = sensor.GetInterface<Brimeto.Ssi.Interfaces.SensorProperties.ISsiSensorProperties>();
            _ssiTiltCompensator = sensor.GetInterface<Brimeto.Ssi.Interfaces.Tilt.ISsiTiltCompensator>();
            _ssiVision = sensor.GetInterface<Brimeto.Ssi.Interfaces.Vision.ISsiVisionBeta>();
            // These handlers are added every time SetSensor runs, and Disconnect does not remove
            // them. Calling SetSensor twice on the same sensor gives duplicate events. _tracking,
            // _targetsInterface and _power are used without null checks, so the sensor must expose
            // these interfaces.
            _tracking.NewTrackingObservations += new EventHandler<Brimeto.Ssi.Interfaces.TotalStation.Observations.TrackingObservationsEventArgs>(TrackingOnNewTrackingObservations);
            _tracking.TrackingStateChanged += new EventHandler<Brimeto.Ssi.Interfaces.TotalStation.Observations.TrackingStateChangedEventArgs>(OnTrackingStateChanged);

            _targetsInterface = sensor.GetInterface<Brimeto.Ssi.Interfaces.TotalStation.Targets.ISsiTargets>();
            _targetsInterface.TargetChanged += new EventHandler<Brimeto.Ssi.Interfaces.TotalStation.Targets.TargetChangedEventArgs>(TargetsOnTargetChanged);

            _power = sensor.GetInterface<Brimeto.Ssi.Interfaces.Power.ISsiPower>();
            _power.CurrentPowerSourceChanged += new EventHandler<PowerSourceEventArgs>(CurrentPowerOnCurrentPowerSourceChanged);
        }

        //eventHandler : Brimeto Target Changed EVENT
        private void TargetsOnTargetChanged(object sender, Brimeto.Ssi.Interfaces.TotalStation.Targets.TargetChangedEventArgs e)
        {
            
            Brimeto.Ssi.Interfaces.TotalStation.Targets.ITarget target = e.Target; // Set the target values for UI update later on.
             
            if (OnBrimetoTargetChangedCallback != null)
            {
                OnBrimetoTargetChangedCallback((int)target.TargetType, target.ToString());
            }
            
        }

        private void CurrentPowerOnCurrentPowerSourceChanged(object sender, PowerSourceEventArgs e)
        {
            PowerSource p = this._power.CurrentPowerSource;
        }

        private void OnTrackingStateChanged(object sender, Brimeto.Ssi.Interfaces.TotalStation.Observations.TrackingStateChangedEventArgs e)
        {
            if (OnBrimetoTrackingStateChangeCallBack != null)
            {
                OnBrimetoTrackingStateChangeCallBack((int)e.TrackingState, e.TrackingState.ToString());
            }
        }

        private void TrackingOnNewTrackingObservations(object sender, Brimeto.Ssi.Interfaces.TotalStation.Observations.TrackingObservationsEventArgs e)
        {
			Brimeto.Ssi.Interfaces.TotalStation.Observations.IObservationContainer measurement;
            try
            {
                // Retrieve a point in tracking mode
                measurement = e.GetMeasurement();
            }
            catch (Brimeto.Ssi.Interfaces.TotalStation.Observations.InvalidTrackingObservationsException ex)
            {
                // In this event handler, we are actually interested in invalid tracking observations as well
                measurement = ex.Measurement;
            }
            catch (Exception ex)
            {
                // We ignores all other exceptions in this app for simplicity
                return;
            }


            // Observations are buffered and handed over in batches. The callback gets this same
            // list object and the list is cleared right after the callback returns, so a
            // subscriber that keeps the reference will see it empty. It must copy the items during
            // the call.
            this.trackingMeasurements.Add(Measurement.FromObservationContainer(measurement));
            // With no subscriber the batch is never flushed, and the list keeps growing for as
            // long as tracking runs. Example: with a subscriber, observations 1 to 5 are passed
            // together on the fifth event.
            if (trackingMeasurements.Count >= 5 && OnBrimetoTrackingNewObservationsCallBack != null)
            {
                OnBrimetoTrackingNewObservationsCallBack(trackingMeasurements);
                trackingMeasurements.Clear();
            }


        }


        /// <summary>
        /// Disconnects the sensor from the device.
        /// </summary>
        public void Disconnect() {
            try
            {
                this._sensor.Disconnect();
            }
            catch (Exception ex)
            { 
                // ignore the error
            }
            // Interface references are dropped, but the event handlers added in SetSensor stay
            // attached to the old objects. _ssiTiltCompensator and _ssiVision are not cleared, so
            // the tilt calls can still reach the old sensor.
            this._sensor = null;
            this._measurement = null;
            this._search = null;
            this._tracking = null;
            this._servo = null;
            this._joystick = null;
            this._trackLight = null;
            this._pressure = null;
            this._temperature = null;
            this._ppmCorrectionParameter = null;
            this._idleAngles = null;
            this._changeFace = null;
            this._ssiSensorProperties = null;
            this._targetsInterface = null;
            this._power = null;
        }

        //how many target types can this TS support?    
        public int GetNumberofTargetTypes() {
            GetAllTargetTypes();
            return availableTargetTypes.Count;
        }


        public List<Tuple<int, string>> GetAllTargetTypes()
        {

                availableTargetTypes.Clear();

                if (_targetsInterface != null)
                {
                    IEnumerable<TargetType> targetTypes = _targetsInterface.ListSupportedTargetTypes();
                    foreach (TargetType tt in targetTypes)
                    {
                        availableTargetTypes.Add(tt);
                    }
                }

                List<Tuple<int, string>> RetTargetTypeInfo = new List<Tuple<int, string>>();

                foreach (TargetType tt in availableTargetTypes)
                {
                    int targetType = (int)tt;
                    String targetName = tt.ToString();
                    RetTargetTypeInfo.Add( new Tuple<int, string>(targetType,  targetName ) );
                }
                return RetTargetTypeInfo;

            

        }

        

        /// <summary>
        /// Asynchronous: true means only that the measurement started. The result comes through
        /// OnBrimetoMeasurementCompleted. Angles-only mode follows SetAnglesOnly.
        /// </summary>
        public Boolean RequestMeasurement()
        {
            Boolean bRet = false;
            if (this._measurement != null)
            {
                Brimeto.Ssi.Interfaces.TotalStation.Observations.MeasurementType measType = Brimeto.Ssi.Interfaces.TotalStation.Observations.MeasurementType.DistanceAndAngles;
                if (bAnglesOnly) {
                    measType = Brimeto.Ssi.Interfaces.TotalStation.Observations.MeasurementType.Angles;
                }
                try
                {
                    Brimeto.Ssi.Interfaces.TotalStation.Observations.MeasurementSettings measureSettings;
                    measureSettings = new Brimeto.Ssi.Interfaces.TotalStation.Observations.MeasurementSettings(measType);
                    _measurement.BeginMeasure(measureSettings, new AsyncCallback(OnMeasurementCompleted));
                    bRet = true;
                }
                catch (Exception ex)
                    {

                }
            }
            return bRet;
        }

        public Boolean RequestQuery() {
            Boolean bRet = false;
            if (this._measurement != null)
            {
                Brimeto.Ssi.Interfaces.TotalStation.Observations.MeasurementType measType = Brimeto.Ssi.Interfaces.TotalStation.Observations.MeasurementType.DistanceAndAngles;
                if (bAnglesOnly)
                {
                    measType = Brimeto.Ssi.Interfaces.TotalStation.Observations.MeasurementType.Angles;
                }
                try
                {
                    Brimeto.Ssi.Interfaces.TotalStation.Observations.MeasurementSettings measureSettings;
                    measureSettings = new Brimeto.Ssi.Interfaces.TotalStation.Observations.MeasurementSettings(measType);  
                    // Same as RequestMeasurement, with _measurement also passed as the async
                    // state. OnMeasurementCompleted does not read that state.
                    _measurement.BeginMeasure(measureSettings, new AsyncCallback(OnMeasurementCompleted), this._measurement);
                    bRet = true;
                }
                catch (Exception ex)
                {

                }
            }
            return bRet;
        }


        /// <summary>
        /// Blocking. It always measures distance and angles and ignores SetAnglesOnly. On any
        /// failure it returns false with distance -1 and angles 0. Angles come back in degrees.
        /// </summary>
        public Boolean RequestMeasurementSync(out double distanceInMeters, out double horzAngle, out double vertAngle)
        {
            Boolean bRet = false;
            distanceInMeters = -1.0;
            horzAngle = vertAngle = 0.0;
            if (this._measurement != null)
            {
                Brimeto.Ssi.Interfaces.TotalStation.Observations.MeasurementType measType = Brimeto.Ssi.Interfaces.TotalStation.Observations.MeasurementType.DistanceAndAngles;
                try
                {

                    Brimeto.Ssi.Interfaces.TotalStation.Observations.MeasurementSettings measureSettings;
                    measureSettings = new Brimeto.Ssi.Interfaces.TotalStation.Observations.MeasurementSettings(measType);  //measure both distance and angle
                    Brimeto.Ssi.Interfaces.TotalStation.Observations.IObservationContainer mesurements = _measurement.Measure(measureSettings);


                    //convert and measurement into our measurement format
                    Measurement SsiMeasurements = Measurement.FromObservationContainer(mesurements);

                    double dist = -1.0;
                    if (SsiMeasurements.HasSlopeDistance)
                    {
                        dist = SsiMeasurements.SlopeDistance;
                    }

                    //Angles (rads to degs)
                    double HzAngle = SsiMeasurements.HorizontalAngle * 180.0 / Math.PI;
                    double VtAngle = SsiMeasurements.VerticalAngle * 180.0 / Math.PI;

                    distanceInMeters = dist;
                    horzAngle = HzAngle;
                    vertAngle = VtAngle;
                    bRet = true;
                }
                catch (Exception ex)
                {

                }
             }
            return bRet;
        }




        /// <summary>
        /// Cancel any running task - measurement, search, ...
        /// </summary>
        public Boolean PerformFullAbort() {
            Boolean bRet = false;

            // Attempts all three aborts, even when one fails. The result is true if any of them
            // succeeded.
            bRet = AbortMeasurement();
            if (AbortSearch())
                bRet = true;

            if (AbortTracking())
                bRet = true;

            return bRet;
        }

        public Boolean AbortMeasurement()
        {
            Boolean bRetVal = false;
            //abort a running measurement
            if (_measurement != null)
            {
                try
                {
                    _measurement.CancelMeasure();
                    bRetVal = true;
                }
                catch (Exception err)
                {
                    //ignore the error
                }
            }
            return bRetVal;
        }
        
        /// <summary>
        /// This method will cancel any running search.
        /// </summary>
        /// <returns></returns>
        public Boolean AbortSearch()
        {
            Boolean bRetVal = false;
            if (_search != null)
            {
                try
                {
                    _search.CancelSearch();
                    bRetVal = true;
                }
                catch(Exception err)
                {
                    // ignore the error
                }
            }
            return bRetVal;
        }
        /// <summary>
        /// Cancel any running tracking
        /// </summary>
        /// <returns></returns>
        public Boolean AbortTracking()
        {
            Boolean bRetVal = false;
            if (_tracking != null)
            {
                try
                {
                    _tracking.StopTracking();
                    bRetVal = true;
                }
                catch (Exception err)
                {
                    // ignore the error
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Ensure the instrument is in Face one.
        /// </summary>
        public void EnsureFirstFace() {
            if (!IsFirstFace())
            {
                ChangeFace();
            }
        }
        /// <summary>
        /// Is the sensor pointed in face one?
        /// </summary>
        /// <returns></returns>
        public Boolean IsFirstFace()
        {
            // Dereferences _changeFace without a check, so this throws if the sensor is not
            // connected or the face interface is missing. EnsureFirstFace throws in the same case.
            if (_changeFace.GetFace() == Brimeto.Ssi.Interfaces.TotalStation.InstrumentFace.FaceOne)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Do a flip of the instrument face.
        /// </summary>
        /// <returns></returns>
        public Boolean ChangeFace()
        {
            Boolean bRetVal = false;
            try
            {
                if (_changeFace != null)
                {
                    _changeFace.ChangeFace();
                    bRetVal = true;
                }
            }
            catch (Exception err)
            {
                //ignore the error
            }
            return bRetVal;
        }
        /// <summary>
        /// Get weather information.
        /// 
        /// The information returned are used to calculate a ppm correction, that have to be used for any input data.
        /// </summary>
        /// <param name="pressureInhPa">Atmosphere pressure.</param>
        /// <param name="carrierWaveLength">The carrier wave length of the signal emitted by the instrument.</param>
        /// <param name="refractiveIndex">The refractive index calculated by the sonsor frirmware.</param>
        /// <returns></returns>
        public Boolean  GetWeatherInfo( ref double pressureInhPa, ref double carrierWaveLength, ref double refractiveIndex)
        {
            Boolean bRetVal = false;
            try
            {
                // The outputs are zeroed first, so anything that is not available reads as 0. The
                // result is true if either the pressure or the ppm parameters were read.
                pressureInhPa = 0.0;
                carrierWaveLength = 0.0;
                refractiveIndex = 0.0;
                if (_pressure != null)
                {
                    pressureInhPa = _pressure.GetPressure();
                    bRetVal = true;
                }

                if (_ppmCorrectionParameter != null)
                {
                    carrierWaveLength = _ppmCorrectionParameter.CarrierWaveLength;
                    refractiveIndex = _ppmCorrectionParameter.RefractiveIndex;
                    bRetVal = true;
                }
            }
            catch (Exception err)
            {
                // ignore any errors
            }
            return bRetVal;
        }
        /// <summary>
        /// Set Tilt (Two Axis) compensator State
        /// </summary>
        /// <param name="state">0 = Disabled, 1=Enabled</param>
        /// <returns></returns>
        public Boolean SetTiltCompensator( int state)
        {
            Boolean bRetVal = false;
            try
            {
                if (_ssiTiltCompensator != null)
                {
                    // Only 0 disables the compensator. Any other value enables it.
                    if (state == 0)
                    {
                        _ssiTiltCompensator.DisableCompensator();
                    }
                    else
                    {
                        _ssiTiltCompensator.EnableCompensator();
                    }
                    bRetVal = true;
                }
            }
            catch (Exception err)
            {
                // ignore any error
            }
            return bRetVal;
        }
        /// <summary>
        /// Retrieve the Tilt compensator state
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public Boolean GetTiltCompensator(out int state)
        {
            Boolean bRetVal = false;
            state = 0;
            try
            {
                if (_ssiTiltCompensator != null)
                {
                    state = _ssiTiltCompensator.IsCompensatorEnabled?1:0;
                    bRetVal = true;
                }
            }
            catch (Exception err)
            {
                // ignore any error
            }
            return bRetVal;
        }

        /// <summary>
        /// Determines if the current target supports the laser pointer.
        /// </summary>
        /// <returns>True if available; Otherwise False.</returns>
        public Boolean CanCurrentTargetUseLaserPointer()
        {
            Boolean bRetVal = false;
            try
            {
                if (_targetsInterface != null)
                {
                    // Get the current target
                    Brimeto.Ssi.Interfaces.TotalStation.Targets.ITarget target = _targetsInterface.GetTarget();

                    // Retrieve whether the active target supports the laser pointer or not
                    bRetVal = CanUseLaserPointer(target);
                }
            }
            catch (Exception ex)
            {
                // ignore any error
            }
            return bRetVal;
        }

        public Boolean CanUseLaserPointer(Brimeto.Ssi.Interfaces.TotalStation.Targets.ITarget target)
        {
            Boolean bRetVal = false;
            Brimeto.Ssi.Interfaces.TotalStation.Targets.IDirectReflexTarget directReflexTarget = null;

            // Check if the target supports the laser pointer reference  
            if (target != null)
            {
                directReflexTarget = target as Brimeto.Ssi.Interfaces.TotalStation.Targets.IDirectReflexTarget;
            }

            // Check if the instrument supports laser pointer
            if (directReflexTarget != null)
            {
                bRetVal = true;
            }
            else
            {
                bRetVal = false;
            }
            return bRetVal;
        }

        /// <summary>
        /// Switch the laser pointer on and off.
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public Boolean SetLaserPointer(int state) {
            Boolean bRetVal = false;
            try
            {
                if (_targetsInterface != null)
                {
                    // Get target currently in use
                    Brimeto.Ssi.Interfaces.TotalStation.Targets.ITarget currentTarget = _targetsInterface.GetTarget();

                    Brimeto.Ssi.Interfaces.TotalStation.Targets.IDirectReflexTarget DirectReflexTargetInterface;
                    if (currentTarget != null)
                    {
                        DirectReflexTargetInterface = currentTarget as Brimeto.Ssi.Interfaces.TotalStation.Targets.IDirectReflexTarget;
                    }
                    else
                    {
                        // With no current target, a DirectReflex target is created and set in its
                        // place. The direct cast throws if the created target is not direct
                        // reflex, and that is caught as a plain false.
                        DirectReflexTargetInterface = (Brimeto.Ssi.Interfaces.TotalStation.Targets.IDirectReflexTarget)this._targetsInterface.CreateTarget (Brimeto.Ssi.Interfaces.TotalStation.Targets.TargetType.DirectReflex);
                    }

                    if (DirectReflexTargetInterface != null)
                    {
                        if (state == 0)
                        {
                            DirectReflexTargetInterface.UseLaserPointer = false;
                        }
                        else
                        {
                            DirectReflexTargetInterface.UseLaserPointer = true;
                        }
                        // Update the target with the laser pointer state
                        _targetsInterface.SetTarget(DirectReflexTargetInterface);
                        bRetVal = true;
                    }
                }
            }
            catch (Exception E)
            {
                // ignore any error
            }
            return bRetVal;
        }

        /// <summary>
        /// Set the instrument target.
        /// </summary>
        /// <param name="targetType"></param>
        /// <returns></returns>
        public Boolean SetTarget(int targetType) {
            Boolean bRetVal = false;
            try
            {
                if (_targetsInterface != null)
                {
                    // targetType must be an integer taken from GetAllTargetTypes. Any other value
                    // is cast blindly, and CreateTarget decides whether it is valid.
                    Brimeto.Ssi.Interfaces.TotalStation.Targets.TargetType TT = (Brimeto.Ssi.Interfaces.TotalStation.Targets.TargetType)targetType;
                    // Create the target instance using the selected target type attribute and the driver specific attributes
                    Brimeto.Ssi.Interfaces.TotalStation.Targets.ITarget target = _targetsInterface.CreateTarget(TT);
                    if (target != null)
                    {
                        

                        // Set the target workingmode to search if it supports advanced target and it's not a station
                        Brimeto.Ssi.Interfaces.TotalStation.Targets.ITarget target1 = target as Brimeto.Ssi.Interfaces.TotalStation.Targets.IPrismAdvancedTarget;
                        Brimeto.Ssi.Interfaces.TotalStation.Targets.ITarget target2 = target as Brimeto.Ssi.Interfaces.TotalStation.Targets.IPrismIdTarget;
                        if ((target1 != null) && (target2 == null))
                        {
                            ((Brimeto.Ssi.Interfaces.TotalStation.Targets.IPrismAdvancedTarget)target1).WorkingMode = Brimeto.Ssi.Interfaces.TotalStation.Targets.WorkingMode.Search;
                        }
                        // Set the target for the instrument
                        _targetsInterface.SetTarget(target);
                        bRetVal = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // ignore any error
            }
            return bRetVal;
        }

        /// <summary>
        /// Get the instrument current target.
        /// </summary>
        /// <param name="targetType"></param>
        /// <param name="targetName"></param>
        /// <returns></returns>
        public Boolean GetTarget(out int targetType, out string targetName)
        {
            Boolean bRetVal = false;
            targetType = -1;
            targetName = "";

            try
            {
                if (_targetsInterface != null)
                {
                    // Retrieve the current target
                    Brimeto.Ssi.Interfaces.TotalStation.Targets.ITarget target = _targetsInterface.GetTarget();

                    // Retrieving the name of the target type.
                    targetType = (int)(target.TargetType);
                    targetName = target.ToString();
                    bRetVal = true;
                }
            }
            catch (Exception ex)
            {
                // ignore any error
            }
            return bRetVal;
        }

        /// <summary>
        /// Determines if the target currently in use supports automatic locking
        /// </summary>
        /// <returns>True if supported</returns>
        public Boolean CanCurrentTargetAutoLock()
        {
            Boolean bRetVal = false;
            try
            {
                // Check if we have an instrument connected
                if (_targetsInterface != null)
                {

                    // Retrieve the target currently in use
                    Brimeto.Ssi.Interfaces.TotalStation.Targets.ITarget currentTarget = _targetsInterface.GetTarget();

                    bRetVal = CanAutoLock(currentTarget);
                }
            }
            catch (Exception ex)
            {
                // ignore any error
            }
            return bRetVal;
        }
        /// <summary>
        /// Determines if the specified target supports automatic locking
        /// </summary>
        /// <param name="target">Target instance</param>
        /// <returns>True if supported</returns>
        public Boolean CanAutoLock(Brimeto.Ssi.Interfaces.TotalStation.Targets.ITarget target)
        {
            Boolean bRetVal = false;
            // Determining if the specified target supports auto lock by checking the current target interface.

            // Check if the target supports the advanced prism interface
            Brimeto.Ssi.Interfaces.TotalStation.Targets.IPrismAdvancedTarget advancedTarget = null;
            if (target != null)
            {
                advancedTarget = target as Brimeto.Ssi.Interfaces.TotalStation.Targets.IPrismAdvancedTarget;
            }

            // Checking if the instrument supports advanced target operations
            if (advancedTarget != null)
            {
                bRetVal = true;
            }
            else
            {
                bRetVal = false;
            }
            return bRetVal;
        }

        /// <summary>
        /// Activate/Deactivate tracking mode.
        /// </summary>
        /// <param name="state">0 = Inactivate Tracking, > 0 = Activate Tracking</param>
        /// <returns></returns>
        public Boolean SetAutoTrackingMode(int state) {
            Boolean bRetVal = false;
            try
            {
                // Ensure that the application properly updates the target so tracking is enabled/disabled correctly in the instrument
                if (state >= 1)
                {
                    // Ensure that the current target is active for tracking if supported
                    if (_targetsInterface != null)
                    {
                        // Retrieve the current target from the Targets interface
                        Brimeto.Ssi.Interfaces.TotalStation.Targets.ITarget currentTarget = _targetsInterface.GetTarget();
                        // Tracking needs the advanced prism in Tracking working mode. SetTarget is
                        // called only when the mode actually changes, which avoids resending the
                        // target. Targets that are not IPrismAdvancedTarget go to tracking
                        // unchanged.
                        if (currentTarget is Brimeto.Ssi.Interfaces.TotalStation.Targets.IPrismAdvancedTarget)
                        {
                            // Check if the target supports working mode
                            Brimeto.Ssi.Interfaces.TotalStation.Targets.IPrismAdvancedTarget prismTarget = ((Brimeto.Ssi.Interfaces.TotalStation.Targets.IPrismAdvancedTarget)currentTarget);
                            if (prismTarget.WorkingMode != Brimeto.Ssi.Interfaces.TotalStation.Targets.WorkingMode.Tracking)
                            {
                                // Set the target in tracking mode
                                prismTarget.WorkingMode = Brimeto.Ssi.Interfaces.TotalStation.Targets.WorkingMode.Tracking;
                                _targetsInterface.SetTarget(currentTarget);
                            }
                        }
                    }

                    // Make sure tracking is enabled in the instrument
                    _tracking.BeginStartTracking(new AsyncCallback(StartTrackingCompleted), _tracking);



                }
                else
                {
                    if (_targetsInterface != null)
                    {
                        // Retrieve the current target from the Targets interface.
                        Brimeto.Ssi.Interfaces.TotalStation.Targets.ITarget currentTarget = _targetsInterface.GetTarget();

                        // Check if the target supports working mode
                        if (currentTarget is Brimeto.Ssi.Interfaces.TotalStation.Targets.IPrismAdvancedTarget)
                        {
                            Brimeto.Ssi.Interfaces.TotalStation.Targets.IPrismAdvancedTarget prismTarget = ((Brimeto.Ssi.Interfaces.TotalStation.Targets.IPrismAdvancedTarget)currentTarget);
                            // Puts the target back into Point mode, so a later single measurement
                            // is not taken in tracking mode.
                            if (prismTarget.WorkingMode != Brimeto.Ssi.Interfaces.TotalStation.Targets.WorkingMode.Point)
                            {
                                // Set the target in point mode                       
                                prismTarget.WorkingMode = Brimeto.Ssi.Interfaces.TotalStation.Targets.WorkingMode.Point;
                                _targetsInterface.SetTarget(currentTarget);
                            }
                        }
                    }

                    //  Stop tracking in the instrument
                    _tracking.BeginStopTracking(new AsyncCallback(this.StopTrackingCompleted), _tracking);
                }
                bRetVal = true;
            }
            catch (Exception ex)
            {
                // ignore any error
            }
            return bRetVal;
        }
        public void StartTrackingCompleted(IAsyncResult ar)
        {
            Brimeto.Ssi.Interfaces.TotalStation.Observations.ISsiTracking tracking = (Brimeto.Ssi.Interfaces.TotalStation.Observations.ISsiTracking)ar.AsyncState;
            try
            {
                tracking.EndStartTracking(ar);
            }
            catch (Exception ex)
            {
                // ignore the error
            }
        }
        /// <summary>
        /// Callback for use when the stop tracking task completes.
        /// </summary>
        /// <param name="ar"></param>
        public void StopTrackingCompleted(IAsyncResult ar)
        {
            Brimeto.Ssi.Interfaces.TotalStation.Observations.ISsiTracking tracking = (Brimeto.Ssi.Interfaces.TotalStation.Observations.ISsiTracking)ar.AsyncState;
            try
            {
                tracking.EndStopTracking(ar);
            }
            catch (Exception ex)
            {
                // ignore the error
            }
        }


        /// <summary>
        /// Get the plumb and yaw of the instrument angle.
        /// </summary>
        /// <param name="horizontalAngleInRadians">The horizontal angle in radians</param>
        /// <param name="verticalAngleInRadians">The vertical angle in radians</param>
        /// <returns></returns>
        public Boolean GetIdleAngles( ref double horizontalAngleInRadians, ref double verticalAngleInRadians)
        {
            Boolean bRetVal = false;
            try
            {
                if (this._idleAngles != null)
                {
                    Brimeto.Ssi.SphericalAngles sa = this._idleAngles.GetIdleAngles();
                    // An empty result leaves the ref arguments unchanged and returns false.
                    if (!sa.IsEmpty)
                    {
                        horizontalAngleInRadians = sa.HorizontalAngle;
                        verticalAngleInRadians = sa.VerticalAngle;
                        bRetVal = true;
                    }
                }
            }
            catch (Exception err)
            {
                // ignore any error
            }
            return bRetVal;
        }

        /// <summary>
        /// Turn the plumb and yaw to the specified angle.
        /// </summary>
        /// <param name="horizontalAngle"></param>
        /// <param name="verticalAngle"></param>
        /// <returns></returns>
        public Boolean SetOutAngles( double horizontalAngle, double verticalAngle)
        {
            Boolean bRetVal = false;
            try
            {
                // Angles are passed to SphericalAngles as given, with no unit conversion. _servo
                // is not null-checked, so after Disconnect this returns false. TurnTo blocks until
                // the turn ends.
                ITurnToParameterAngle turnTo = (ITurnToParameterAngle)this._servo.CreateTurnToParameter(TurnToParameterType.Angles);
                turnTo.Angles = new SphericalAngles(horizontalAngle, verticalAngle);
                _servo.TurnTo(turnTo);
                bRetVal = true;
            }
            catch (Exception err)
            {
                // ignore any error
            }
            return bRetVal;
        }
        /// <summary>
        /// Determines if the target currently in use supports search
        /// </summary>
        /// <returns>True if supported</returns>
        public Boolean CanCurrentTargetPerformSearch()
        {
            Boolean bRetVal = false;
            // Check if we have an instrument connected
            if (_search != null)
            {
                // Retrieve the target currently in use
                Brimeto.Ssi.Interfaces.TotalStation.Targets.ITarget currentTarget = _targetsInterface.GetTarget();

                bRetVal = CanPerformSearch(currentTarget);
            }
            return bRetVal;

        }
        /// <summary>
        /// Determines if the specified target supports search
        /// </summary>
        /// <param name="target">Target instance</param>
        /// <returns>True if supported</returns>
        public Boolean CanPerformSearch(Brimeto.Ssi.Interfaces.TotalStation.Targets.ITarget target)
        {
            Boolean bRetVal = false;
            if (this._search != null)
            {
                // Check if the instrument supports the specified target
                bRetVal = _search.IsTargetSupported(target);

                // Some prism target (e.g. station) support the basic search interface, but we do not want to support
                // that case in this illustration application.
                // Diable search if the target is not agnostic
                if (bRetVal && (target is Brimeto.Ssi.Interfaces.TotalStation.Targets.IPrismIdTarget))
                {
                    bRetVal = false;
                }
            }
            return bRetVal;
        }
        /// <summary>
        /// Perform a search, looking a specified angle offset 
        /// </summary>
        /// <param name="bAsync">Paerform the search asynchronously?</param>
        /// <param name="horzAngleInRadians">Horizontal angle offset value.</param>
        /// <param name="vertAngleInRadians">Vertical angle offset value.</param>
        /// <returns>True on Success (syncronous, immediately), False on Failure.  Will return true when the search was started in async mode.  To get final status
        ///          of an async search, subscribe to OnBrimetoSearchCompleted.
        /// </returns>
        public Boolean PerformBasicSearch(Boolean bAsync, double horzAngleInRadians, double vertAngleInRadians) {
            Boolean bRetVal = false;

            try
            {
                if (_search != null)
                {
                    // Retrieve the target currently in use
                    Brimeto.Ssi.Interfaces.TotalStation.Targets.ITarget target = _targetsInterface.GetTarget();
                    if (_search.IsTargetSupported(target))
                    {
                        // Set the target to the proper working mode if it supports it

                        Brimeto.Ssi.Interfaces.TotalStation.Targets.ITarget target1 = target as Brimeto.Ssi.Interfaces.TotalStation.Targets.IPrismAdvancedTarget;
                        Brimeto.Ssi.Interfaces.TotalStation.Targets.ITarget target2 = target as Brimeto.Ssi.Interfaces.TotalStation.Targets.IPrismIdTarget;
                        // Same rule as in SetTarget: only advanced prisms that are not Prism ID
                        // targets are switched to Search. SetTarget is skipped when the mode is
                        // already Search.
                        if ((target1 != null) && (target2 == null))
                        {
                            if (((Brimeto.Ssi.Interfaces.TotalStation.Targets.IPrismAdvancedTarget)target1).WorkingMode != Brimeto.Ssi.Interfaces.TotalStation.Targets.WorkingMode.Search)
                            {
                                ((Brimeto.Ssi.Interfaces.TotalStation.Targets.IPrismAdvancedTarget)target1).WorkingMode = Brimeto.Ssi.Interfaces.TotalStation.Targets.WorkingMode.Search;
                                _targetsInterface.SetTarget(target);
                            }
                        }
                        // Create search parameters
                        ISearchParameterRelativeAngles parameter = (ISearchParameterRelativeAngles)this._search.CreateParameter(Brimeto.Ssi.Interfaces.TotalStation.Search.SearchParameterType.RelativeAngles);

                        parameter.HorizontalAngle = horzAngleInRadians;
                        parameter.VerticalAngle = vertAngleInRadians;

                        // The async path returns true as soon as the search starts. The result
                        // comes later through OnBrimetoSearchCompleted: 1 found, 0 not found or
                        // not a prism, -1 with a message on error.
                        if (bAsync)
                        {
                            _search.BeginSearch(parameter, new AsyncCallback(OnSearchCompleted));
                            bRetVal = true;
                        }
                        else
                        {
                            //blocking call - will wait until instrument searches for target
                            _search.Search(parameter);

                            // In blocking mode, success requires an advanced prism in Found state.
                            // Other supported targets always return false, even if the search
                            // worked.
                            Brimeto.Ssi.Interfaces.TotalStation.Targets.IPrismAdvancedTarget advPrism = target as Brimeto.Ssi.Interfaces.TotalStation.Targets.IPrismAdvancedTarget;
                            if (advPrism != null)
                            {
                                //for blocking calls, target state is updated once search is done
                                bRetVal = (advPrism.State == Brimeto.Ssi.Interfaces.TotalStation.Targets.TargetState.Found);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Ignore any error
            }
            return bRetVal;

        }
        private void OnSearchCompleted(IAsyncResult asyncResult)
        {
            try
            {
                this._search.EndSearch(asyncResult);
                if (OnBrimetoSearchCompleted != null)
                {
                    // found stays 0 for targets without prism state, so a search on them is always
                    // reported as not found.
                    int found = 0;
                    // For prism targets, retrieve the target state to know if the sensor
                    // found the target.
                    Brimeto.Ssi.Interfaces.TotalStation.Targets.ITarget target = this._targetsInterface.GetTarget();
                    // Check if the target supports prism
                    Brimeto.Ssi.Interfaces.TotalStation.Targets.IPrismAdvancedTarget prismTarget = target as Brimeto.Ssi.Interfaces.TotalStation.Targets.IPrismAdvancedTarget;
                    if (prismTarget != null)
                    {
                        found = prismTarget.State == Brimeto.Ssi.Interfaces.TotalStation.Targets.TargetState.Found ? 1 : 0;
                    }

                    OnBrimetoSearchCompleted(found, "");
                }
            }
            catch (Exception ex)
            {
                // If errors occurs, handle it here
                if (OnBrimetoSearchCompleted != null)
                    OnBrimetoSearchCompleted(-1, ex.Message);
            }
        }



        private void OnMeasurementCompleted(IAsyncResult asyncResult)
        {
            Brimeto.Ssi.Interfaces.TotalStation.Observations.IObservationContainer result = null;

            string errorMsg = "";
            try
            {
                result = _measurement.EndMeasure(asyncResult);
            }
            catch(Exception ex)
            {
                errorMsg = ex.Message;
            }
            // A failed EndMeasure gives distance -1 and angles 0, with the exception text. On
            // success, the message is empty.
            if (result != null)
            {
                //convert and measurement into our measurement format
                Measurement SsiMeasurements = Measurement.FromObservationContainer(result);
                if (OnBrimetoMeasurementCompleted != null)
                {
                    // -1 means there is no slope distance. This is the case for angles-only
                    // measurements. Example: a horizontal angle of π/2 rad is reported as 90
                    // degrees.
                    double dist = -1.0;
                    if (SsiMeasurements.HasSlopeDistance) {
                        dist = SsiMeasurements.SlopeDistance;
                    }

                    //Angles (rads to degs)
                    double HzAngle = SsiMeasurements.HorizontalAngle * 180.0 / Math.PI;
                    double VtAngle = SsiMeasurements.VerticalAngle * 180.0 / Math.PI;

                    // The timestamp is the local time when the callback ran, not the instrument's
                    // observation time.
                    OnBrimetoMeasurementCompleted(dist, HzAngle, VtAngle, System.DateTime.Now,  errorMsg);
                }
            }
            else {
                if (OnBrimetoMeasurementCompleted != null)
                {
                    OnBrimetoMeasurementCompleted(-1.0, 0.0, 0.0, System.DateTime.Now, errorMsg);
                }
            }
        }

        #endregion

        #region Connection State, Drivers and Joystick
        private void SensorOnConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            // Reset the target working mode on disconnection from the sensor
            // This requires the sensor supports the Targets interface (a mandatory interface for Total Station)
            if (e.ConnectionState == ConnectionState.Disconnected && _tracking != null && _targetsInterface.ListSupportedTargetTypes().Contains(TargetType.PrismSurvey))
            {
                ITarget target = this._targetsInterface.CreateTarget (TargetType.PrismSurvey);


                ITarget target1 = target as IPrismAdvancedTarget;
                if (target1 != null)
                {
                    ((IPrismAdvancedTarget)target1).WorkingMode = WorkingMode.Search;
                }

                this._targetsInterface.SetTarget(target);
            }
            _lastConnectionState = e.ConnectionState;
            if (OnBrimetoConnectionChangedCallBack != null)
            {
                OnBrimetoConnectionChangedCallBack((Int32)e.ConnectionState);
            }
        }

        /// <summary>
        /// Returns a list of drive names.  Does not actually create the drivers.
        /// </summary>
        /// <returns></returns>
        public List<string> PopulateDriverList() {
            Brimeto.Ssi.DriverManagement.IIsvDetails isvDetails = new IsvDetails();
            // Create driver manager instance
            Brimeto.Ssi.DriverManagement.IDriverManager driverManager = new DriverManager(isvDetails);
            // Scans a fixed SDK install folder. Directory.GetFiles throws if that folder does not
            // exist, and nothing here catches it. Errors from Argument and InvalidDriver
            // exceptions are swallowed. A license error shows a message box and the scan carries
            // on.
            List<string> driverDisplayNames = new List<string>();

            if (driverManager != null)
            {
                string driverLocation = @"C:\Program Files (x86)\Brimeto\Brimeto Precision SDK\2.5\Sensor Software Interface\Drivers\";
                string[] driverFiles = Directory.GetFiles(driverLocation, "Brimeto.Ssi.Driver.*.dll", SearchOption.TopDirectoryOnly);
                foreach (var driverFile in driverFiles)
                {
                    string errorMsg = null;
                    try
                    {

                        // Register driver in the located assembly
                        Brimeto.Ssi.IDriverInformation[] registeredDrivers = driverManager.RegisterDriverAssembly(System.Reflection.Assembly.LoadFrom(driverFile));
                        // Will only return a driver if one was not loaded before from the same assembly.
                        if (registeredDrivers.Length == 0)
                        {
                            MessageBox.Show("Driver already loaded.","No New Driver Loaded",MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            continue;
                        }

                        foreach (Brimeto.Ssi.IDriverInformation registeredDriver in registeredDrivers)
                        {
                            driverDisplayNames.Add(registeredDriver.DisplayName);
                        }

                    }
                    catch (LicenseException le)
                    {
                        MessageBox.Show(le.Message, "Invalid License", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    catch (ArgumentException ae)
                    {
                        errorMsg = ae.Message;
                    }
                    catch (InvalidDriverException ide)
                    {
                        errorMsg = ide.Message;
                    }
                }
            }
            return  driverDisplayNames;
        }
        /// <summary>
        /// Start joystick (subtended)
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="speed">speed in rads/sec</param>
        /// <returns></returns>
        public Boolean StartJoystick(int direction, double speed ) {
            Boolean bRetVal = false;
            try
            {
                if (_joystick != null)
                {
                    Brimeto.Ssi.Interfaces.Joystick.IJoystickTurn presetJoystickTurn = _joystick.CreateTurn(JoystickTurnType.PresetDirection);
                    Brimeto.Ssi.Interfaces.Joystick.IJoystickTurnPresetDirection direct = presetJoystickTurn as Brimeto.Ssi.Interfaces.Joystick.IJoystickTurnPresetDirection;
                    if ( direct != null )
                    {
                        direct.Preset = (Brimeto.Ssi.Interfaces.Joystick.DirectionPreset)direction;
                        direct.Speed = speed;
                        _joystick.StartJoystick(direct);
                        bRetVal = true;
                    }
                }
            }
            catch (Exception err)
            {
                // Joystick errors are shown to the user in a message box and are not thrown.
                MessageBox.Show(err.Message, err.GetType().ToString());
            }

            return bRetVal;
        }
        /// <summary>
        /// Stop Joystick
        /// </summary>
        /// <returns></returns>
        public Boolean StopJoystick()
        {
            Boolean bRetVal = false;
            try
            {
                if (_joystick != null)
                {
                    _joystick.StopJoystick();
                    bRetVal = true;
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.Message, err.GetType().ToString());
            }

            return bRetVal;
        }
    }
    #endregion
}
