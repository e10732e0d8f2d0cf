/*
 * Builds CBUS modules from module descriptions. InitModule creates the CBUSModule, lets the
 * concrete builder's CreateStations populate it, and then hands the finished module to the
 * manager. Each CreateStations override looks up station descriptions by name and creates
 * CBUSStation objects bound to the shared module field. It then registers functional blocks,
 * hardware DAC parameters, temperature sensors and ADC channels with the manager's block table,
 * its sensor manager and the Cygnal registry. The laser builders form a chain: derived classes
 * call base.CreateStations, read the Laser block back from the block table, and add more DAC
 * parameters that virtual switches turn on or off.
 */
using System;
using System.Collections;
using System.IO;

using melvania.lib.Interfaces;
using melvania.sc.ScanLib;
using melvania.sc.HWCore;

namespace melvania.sc.InitModules
{
    /// <summary>
    /// Base for all builders here; subclasses supply only CreateStations, while station creation,
    /// initialization and sensor registration live in this class.
    /// </summary>
    public abstract class CBUSModuleBuilder : ModuleBuilder
    {
        /// <summary>
        /// Set by either InitModule overload before CreateStations runs; every station created
        /// afterwards is bound to it and added to it, so AddCBUS_Station throws
        /// NullReferenceException if called before InitModule.
        /// </summary>
        protected CBUSModule module;

        /// <summary>
        /// Receives CBUSMD.ProcessorDescr from InitModule() but null from InitModule(string); every
        /// override here calls GetStation on its argument.
        /// </summary>
        protected abstract void CreateStations(IProcessorDescr moddescr);

        public CBUSModuleBuilder(CBUSMapper _map, IModuleDescription moddescr) : base(moddescr)
        {
            this.Mapping = _map;
        }

        /// <summary>
        /// Order matters: the module must exist before CreateStations because AddCBUS_Station adds
        /// stations to it, and manager.Add runs last so the module is registered with its stations
        /// already attached.
        /// </summary>
        public override void InitModule()
        {
            // Enum.GetName returns null when Id is not a defined MODULE_ID value, so the module
            // would then be created with a null name.
            string name = Enum.GetName(typeof(MODULE_ID), this.ModuleDescription.Id);
            module = new CBUSModule(name);
            module.serialNumber = this.ModuleDescription.SerialNumber;

            // CBUSMD casts the description, so a description that is not an ICBUSModuleDescription
            // throws InvalidCastException here, before any station exists.
            this.CreateStations(CBUSMD.ProcessorDescr);
            manager.Add(module);
        }

        /// <summary>
        /// Builds a module from a given name with no serial number and no description;
        /// CreateStations gets null.
        /// </summary>
        public void InitModule(string name)
        {
            module = new CBUSModule(name);

            this.CreateStations(null);
            manager.Add(module);
        }

        protected ICBUSModuleDescription CBUSMD
        {
            get { return (ICBUSModuleDescription)this.ModuleDescription; }
        }

        /// <summary>
        /// Registration is delegated to the parameter object itself; the builder keeps no reference
        /// to it.
        /// </summary>
        protected void AddCBUSHParameter(CBUSHParameter chp)
        {
            chp.Register();
        }

        /// <summary>
        /// Any exception from the int casts or the station setters is reported as a parameter-file
        /// error and swallowed, so the caller still adds a possibly half-initialized station to the
        /// module.
        /// </summary>
        protected virtual void InitializeStation(CBUSStation cb, IStationDescription prm)
        {
            try
            {
                cb.StationName = prm.Name;
                cb.CBUS_ID = (int)prm.ID;
                cb.StationAddress = (int)prm.ADDR;


                cb.FIRMWARE_VER = prm.Version;
                cb.FIRMWARE_CSM = prm.FIRMWARE_CSM;
                cb.Diag = prm.Diag;
            }
            catch (Exception ecp)
            {
                ModuleManager.ErrHandler.NotifyError("Invalid CBUS Station description: " + prm.Name, ecp, ErrorLevel.Error, ErrorLocation.ParameterFile);
            }
        }

        /// <summary>
        /// Sets only name, ID and address; firmware version, checksum and Diag keep whatever values
        /// the CBUSStation constructor gave them.
        /// </summary>
        protected virtual void InitializeStation(CBUSStation cb, String _name, int _id, int _adr)
        {
            try
            {
                cb.StationName = _name;
                cb.CBUS_ID = _id;
                cb.StationAddress = _adr;
            }
            catch (Exception ecp)
            {
                ModuleManager.ErrHandler.NotifyError("Invalid CBUS Station description: " + _name, ecp, ErrorLevel.Error, ErrorLocation.ParameterFile);

            }
        }

        /// <summary>
        /// Creates the station, initializes it from the description, and adds it to the module; it
        /// is added even when initialization reported an error, and it is returned so callers can
        /// attach blocks to it.
        /// </summary>
        public CBUSStation AddCBUS_Station(IStationDescription ProcessorDescr)
        {
            CBUSStation stde;

            stde = new CBUSStation(this.module);
            this.InitializeStation(stde, ProcessorDescr);
            this.module.AddCBUS_Station(stde);

            return stde;
        }

        /// <summary>
        /// Same sequence as the description overload but with explicit name, ID and address.
        /// </summary>
        public CBUSStation AddCBUS_Station(String _name, int _id, int _adr)
        {
            CBUSStation stde;

            stde = new CBUSStation(this.module);
            this.InitializeStation(stde, _name, _id, _adr);
            this.module.AddCBUS_Station(stde);

            return stde;
        }

        public void CreateTSPtP(CBUSStation stdc, IStationDescription isd, int idx)
        {
            // The key is built from the index, e.g. idx 0 gives "TSENSOR#0"; when that entry is
            // missing or is not a temperature sensor description, the as-cast yields null and no
            // sensor is created.
            IFBDescription fbd = isd.GetFBDescription("TSENSOR#" + idx.ToString());
            ITSensorDescription tsd = fbd as ITSensorDescription;

            if (tsd != null)
            {                                    // Board temperature with PtP delay line
                FBTSensor ts = new FBTDallasPtP(stdc, idx);
                RegisterTSensor(ts, tsd);
            }
        }

        /// <summary>
        /// Same lookup as the three-argument overload, but the delay value is passed to the
        /// FBTDallasPtP constructor.
        /// </summary>
        public void CreateTSPtP(CBUSStation stdc, IStationDescription isd, int idx, int _delay)
        {
            IFBDescription fbd = isd.GetFBDescription("TSENSOR#" + idx.ToString());
            ITSensorDescription tsd = fbd as ITSensorDescription;

            if (tsd != null)
            {                                    // Board temperature with PtP delay line
                FBTSensor ts = new FBTDallasPtP(stdc, idx, _delay);
                RegisterTSensor(ts, tsd);
            }
        }

        /// <summary>
        /// No description lookup: the sensor is always created and registered with the given role.
        /// </summary>
        public void CreateTSPtP(CBUSStation stdc, TSensor role, int idx)
        {                                    // Board temperature with PtP delay line
            FBTSensor ts = new FBTDallasPtP(stdc, idx);
            RegisterTSensor(ts, role);
        }

        /// <summary>
        /// Uses the fixed key "TSENSOR#CYGNAL" instead of an index, and creates the station's
        /// internal Cygnal sensor only when that description exists.
        /// </summary>
        public void CreateTSCyg(CBUSStation stdc, IStationDescription prm)
        {
            IFBDescription fbd = prm.GetFBDescription("TSENSOR#CYGNAL");
            ITSensorDescription tsd = fbd as ITSensorDescription;

            if (tsd != null)
            {                                    // TCygnal
                FBTSensor ts = new FBTCygnalInternal(stdc);
                RegisterTSensor(ts, tsd);
            }
        }

        /// <summary>
        /// Same pattern as CreateTSPtP, but creates an FBTDallasMtD sensor; the index is
        /// concatenated directly into the key.
        /// </summary>
        public void CreateTSMtD(CBUSStation stdc, IStationDescription prm, int idx)
        {
            IFBDescription fbd = prm.GetFBDescription("TSENSOR#" + idx);
            ITSensorDescription tsd = fbd as ITSensorDescription;

            if (tsd != null)
            {                                    // Board temperature with PtP delay line
                FBTSensor ts = new FBTDallasMtD(stdc, idx);
                RegisterTSensor(ts, tsd);
            }
        }

        /// <summary>
        /// A disabled description means the sensor object is created by the caller but never
        /// registered. An empty Role string adds it without a role. Otherwise the role is parsed,
        /// and a Receiver role also registers the sensor as the ReceiverTemperatureSensor
        /// functional block.
        /// </summary>
        public void RegisterTSensor(FBTSensor ts, ITSensorDescription fbs)
        {
            if (fbs.Enabled)
            {
                if (fbs.Role != "")
                {
                    TSensor role = FBTSensor.TSensorRoleFromString(fbs.Role);
                    this.manager.m_TSManager.AddSensor(role, ts);

                    if (role == TSensor.Receiver)
                    {
                        this.manager.Fblocks.AddFunctionalBlock(FBRole.ReceiverTemperatureSensor, ts);
                    }
                }
                else
                {
                    this.manager.m_TSManager.AddSensor(ts);
                }
            }
        }
        /// <summary>
        /// Role-based twin of the description overload: NullRole plays the part of the empty role
        /// string.
        /// </summary>
        public void RegisterTSensor(FBTSensor ts, TSensor role)
        {
            if (role != TSensor.NullRole)
            {
                this.manager.m_TSManager.AddSensor(role, ts);

                if (role == TSensor.Receiver)
                {
                    this.manager.Fblocks.AddFunctionalBlock(FBRole.ReceiverTemperatureSensor, ts);
                }
            }
            else
            {
                this.manager.m_TSManager.AddSensor(ts);
            }
        }

    }


    /// <summary>
    /// Single LSFTY station carrying the laser-safety block, a fan and four ADC10 channels.
    /// </summary>
    public class BX61 : CBUSModuleBuilder
    {
        public BX61(CBUSMapper _map, IModuleDescription moddescr)
            : base(_map, moddescr)
        {
        }


        protected override void CreateStations(IProcessorDescr ProcessorDescr)
        {
            IStationDescription isd = ProcessorDescr.GetStation("LSFTY");
            CBUSStation cs = this.AddCBUS_Station(isd);
            FunctionalBlock fb = manager.CreateFBLaserSafety(cs);
            // The block is always created and registered; the station description only decides
            // whether it is enabled.
            fb.FBlockEnabled = isd.Enabled;
            FBRole fbRole = FBRole.LaserSafety;
            this.manager.Fblocks.AddFunctionalBlock(fbRole, fb);

            FBFan.Create(isd, cs);

            //--------------------------------------------------- ADC
            Hashtable prm = isd.ADC10Parameters();

            // These four lines share the station, parameter table, scale and zero offsets, and
            // differ only in the channel index: 8, 17, 18 and 13.
            Cygnal.AddU(new CygnalADC10("LSFTY", cs, prm, 8, 0.000192, 0.00, 0.00));
            Cygnal.AddU(new CygnalADC10("LSFTY", cs, prm, 17, 0.000192, 0.00, 0.00));
            Cygnal.AddU(new CygnalADC10("LSFTY", cs, prm, 18, 0.000192, 0.00, 0.00));
            Cygnal.AddU(new CygnalADC10("LSFTY", cs, prm, 13, 0.000192, 0.00, 0.00));
        }
    }

    /// <summary>
    /// Adds one more ADC10 channel on top of whatever the Cross_Module_2 builder registers.
    /// </summary>
    public class Cross_Module_3 : Cross_Module_2
    {
       
        public Cross_Module_3(CBUSMapper _map, IModuleDescription moddescr)
            : base(_map, moddescr)
        {
       
        }

        protected override void CreateStations(IProcessorDescr ProcessorDescr)
        {
            
            // Must run first: the LaserSafety block read below is only in the block table after
            // the base builder has registered it.
            base.CreateStations(ProcessorDescr);
            
            IStationDescription isd = ProcessorDescr.GetStation("LSFTY");
            // Reuses the station owned by the registered LaserSafety block instead of adding a
            // second LSFTY station; the cast throws InvalidCastException if that block is of
            // another type.
            CBUSStation cs =  ((FBLaserSafetyNoDeflection )this.manager.Fblocks[FBRole.LaserSafety]).Station;

            Hashtable prm;
            prm = isd.ADC10Parameters();
            
            // Channel 6 is registered through AddI rather than AddU.
            Cygnal.AddI(new CygnalADC10("LSFTY", cs, prm, 6, .000192, 0.00, 0.00));
            
        }
    }

    
    /// <summary>
    /// Two stations: CPU0 carries the laser block, its DAC parameters and sensors, and CPU1 carries
    /// the optional shutter.
    /// </summary>
    public class Laser_2 : CBUSModuleBuilder
    {
        public CBUSStation stde;


        public Laser_2(CBUSMapper _map, IModuleDescription moddescr)
            : base(_map, moddescr)
        {
        }

        protected override void CreateStations(IProcessorDescr ipd)
        {
            IStationDescription isd;
            CBUSStation stdc;
            CBUSFunctionalBlock cbfb;

            isd = ipd.GetStation("CPU0");
            stdc = this.AddCBUS_Station(isd);
            this.CreateTSPtP(stdc, isd, 0);         // Board temperature

            cbfb = new FBLaser_2(stdc);
            this.manager.Fblocks.AddFunctionalBlock(FBRole.Laser, cbfb);
            // DAC parameters are attached to the laser block, so the block must be created first.
            this.AddCBUSHParameter(new CbusPrmDAC(CBUSParams.Q_P, cbfb, 0));   // DAC1
            this.AddCBUSHParameter(new CbusPrmDAC(CBUSParams.Q_K, cbfb, 1));   // DAC5

            this.CreateTSCyg(stdc, isd);            // Cygnal TS
            // Uses the CygnalADC constructor, which takes no ADC10 parameter table.
            Cygnal.AddU(new CygnalADC("Laser", stdc, 15, 0.000192, 0.00, 0.00));

            isd = ipd.GetStation("CPU1");
            stdc = this.AddCBUS_Station(isd);
            IFBDescription fbs = isd.GetFBDescription("FBShutter");
            // A missing FBShutter description counts as enabled, so the shutter is created unless
            // a description explicitly disables it.
            if ((fbs == null) || (fbs.Enabled == true))
            {
                FunctionalBlock sfb = new FB_LaserShutter(stdc);
                FBRole sfbRole = FBRole.LaserShutter;
                this.manager.Fblocks.AddFunctionalBlock(sfbRole, sfb);
            }
        }
    }

    /// <summary>
    /// Virtual hooks let subclasses change the Q_P DAC address, drop Q_K, or swap the laser block
    /// type without rewriting CreateStations.
    /// </summary>
    public class Laser_2B : Laser_2
    {

        public virtual int QPAdr()
        {
            return 3;
        }

        public virtual bool bQK()
        {
            return true;
        }

        public virtual CBUSFunctionalBlock CreateFBLaser(CBUSStation qs)
        {
            return new FBLaser_2(qs);
        }

        public Laser_2B(CBUSMapper _map, IModuleDescription moddescr)
            : base(_map, moddescr)
        {
        }

        protected override void CreateStations(IProcessorDescr ipd)
        {
            IStationDescription isd;
            CBUSStation cs;

            isd = ipd.GetStation("CPU0");
            cs = this.AddCBUS_Station(isd);
            // Passes a delay of 0 to the PtP sensor.
            this.CreateTSPtP(cs, isd, 0, 0);         // Board temperature

            // Goes through the CreateFBLaser hook, so subclasses such as Laser_2G get their own
            // block type here.
            CBUSFunctionalBlock cbfb = CreateFBLaser(cs);
            this.manager.Fblocks.AddFunctionalBlock(FBRole.Laser, cbfb);

            // Q_P uses the address from QPAdr(), which is 3 in this class, plus fixed numeric
            // arguments that Laser_2C and Laser_2D repeat with different second and third values.
            this.AddCBUSHParameter(new CbusPrmDACNoConvert(CBUSParams.Q_P, cbfb, QPAdr(), 16, 20, 128, 256, 4096));

            if(bQK())
            {
                // Q_K always uses address 2 and the short constructor; it is skipped entirely when
                // bQK() returns false.
                this.AddCBUSHParameter(new CbusPrmDACNoConvert(CBUSParams.Q_K, cbfb, 2));
            }
            this.CreateTSCyg(cs, isd);            // Cygnal TS

            Hashtable prm;

            prm = isd.ADC10Parameters();

            Cygnal.AddU(new CygnalADC10("Laser", cs, prm, 2, 0.000192, 0.0, 0.0));
            Cygnal.AddI(new CygnalADC10("Laser", cs, prm, 3, 0.000192, 0.0, 0.0));
            
            isd = ipd.GetStation("CPU1");
            cs = this.AddCBUS_Station(isd);
            IFBDescription fbs = isd.GetFBDescription("FBShutter");
            if ((fbs == null) || (fbs.Enabled == true))
            {
                FunctionalBlock sfb = new FB_LaserShutter(cs);
                FBRole sfbRole = FBRole.LaserShutter;
                this.manager.Fblocks.AddFunctionalBlock(sfbRole, sfb);
            }

   
        }
    }

    /// <summary>
    /// Adds the Q_L DAC parameter after the whole Laser_2B sequence has run.
    /// </summary>
    public class Laser_2C : Laser_2B
    {
        public virtual bool bQL()
        {
            return true;
        }
        public Laser_2C(CBUSMapper _map, IModuleDescription moddescr)
            : base(_map, moddescr)
        {
        }

        protected override void CreateStations(IProcessorDescr ipd)
        {

            base.CreateStations(ipd);
            // Reads the block back from the table instead of keeping a reference, so it gets
            // whatever CreateFBLaser produced in the base call; a missing entry aborts the build.
            CBUSFunctionalBlock cbfb = (CBUSFunctionalBlock)this.manager.Fblocks[FBRole.Laser];

            if(cbfb==null)
            {
                throw new ApplicationException("Failed to create Laser_2C");
            }

            if(bQL())
            {
                // Q_L at address 4 follows the Q_P pattern, with 21 and 25 where Q_P uses 16 and
                // 20.
                this.AddCBUSHParameter(new CbusPrmDACNoConvert(CBUSParams.Q_L, cbfb, 4, 21, 25, 128, 256, 4096));
            }
        }
    }

    /// <summary>
    /// Extends the Laser_2C sequence with the Q_M DAC parameter.
    /// </summary>
    public class Laser_2D : Laser_2C
    {
        public virtual bool bQM()
        {
            return true;
        }
        
        public virtual bool bQS()
        {
            return true;
        }
        
        public virtual bool bQD()
        {
            return true;
        }

        public Laser_2D(CBUSMapper _map, IModuleDescription moddescr)
            : base(_map, moddescr)
        {
        }

        protected override void CreateStations(IProcessorDescr ipd)
        {

            base.CreateStations(ipd);
            // Same read-back and null check as Laser_2C, done again after the full base chain.
            CBUSFunctionalBlock cbfb = (CBUSFunctionalBlock)this.manager.Fblocks[FBRole.Laser];

            if (cbfb == null)
            {
                throw new ApplicationException("Failed to create Laser_2D");
            }

            if (bQM())
            {
                // Q_M at address 5 continues the pattern: 26 and 30 where Q_L uses 21 and 25.
                this.AddCBUSHParameter(new CbusPrmDACNoConvert(CBUSParams.Q_M, cbfb, 5, 26, 30, 128, 256, 4096));
            }

        }

    }

    /// <summary>
    /// Forces the Q_M, Q_L and Q_S switches on and swaps the laser block for FBLaser_2G; the
    /// inherited CreateStations then runs unchanged with those choices.
    /// </summary>
    public class Laser_2G : Laser_2E
    {

        public Laser_2G(CBUSMapper _map, IModuleDescription moddescr)
            : base(_map, moddescr)
        {
        }

        public override bool bQM()
        {
            return true;
        }

        public override bool bQL()
        {
            return true;
        }

        public override bool bQS()
        {
            return true;
        }

        public override CBUSFunctionalBlock CreateFBLaser(CBUSStation qs)
        {
            return new FBLaser_2G(qs);
        }
       
        protected override void CreateStations(IProcessorDescr ipd)
        {   
            base.CreateStations(ipd);
        }
    }

    /// <summary>
    /// Replaces the inherited CreateStations entirely, so none of the base classes' DAC additions
    /// or switches apply; only CreateFBLaser is reused from the chain.
    /// </summary>
    public class Laser_3 : Laser_2G
    {

        public Laser_3(CBUSMapper _map, IModuleDescription moddescr)
            : base(_map, moddescr)
        {
        }

        public override CBUSFunctionalBlock CreateFBLaser(CBUSStation qs)
        {
            return new FBLaser_3(qs);
        }

        /// <summary>
        /// Follows the Laser_2B layout, adding a third ADC10 channel, a null check on the laser
        /// block, and an optional CPU1 station.
        /// </summary>
        protected override void CreateStations(IProcessorDescr ipd)
        {
            IStationDescription isd;
            CBUSStation cs;

            isd = ipd.GetStation("CPU0");
            cs = this.AddCBUS_Station(isd);
            this.CreateTSPtP(cs, isd, 0, 0);         // Board temperature

            CBUSFunctionalBlock cbfb = CreateFBLaser(cs);
            if (cbfb == null)
            {
                throw new ApplicationException("Failed to create Laser_3");
            }
            this.manager.Fblocks.AddFunctionalBlock(FBRole.Laser, cbfb);

            this.CreateTSCyg(cs, isd);            // Cygnal TS

            Hashtable prm;

            prm = isd.ADC10Parameters();
            Cygnal.AddU(new CygnalADC10("Laser", cs, prm, 2, 0.000192, 0.0, 0.0));
            Cygnal.AddI(new CygnalADC10("Laser", cs, prm, 3, 0.000192, 0.0, 0.0));
            Cygnal.AddU(new CygnalADC10("Laser", cs, prm, 10, 0.000192, 0.0, 0.0));

            isd = ipd.GetStation("CPU1");
            // Unlike Laser_2, a missing CPU1 description simply skips the shutter station.
            if (isd != null)
            {
                cs = this.AddCBUS_Station(isd);
                IFBDescription fbs = isd.GetFBDescription("FBShutter");
                if ((fbs == null) || (fbs.Enabled == true))
                {
                    FunctionalBlock sfb = new FB_LaserShutter(cs);
                    FBRole sfbRole = FBRole.LaserShutter;
                    this.manager.Fblocks.AddFunctionalBlock(sfbRole, sfb);
                }
            }

            // All three DAC parameters are added after both stations exist, at addresses 7, 4 and
            // 5. The last two arguments are 16 and 16*16 = 256, where the Laser_2B–2D builders
            // pass 256 and 4096.
            this.AddCBUSHParameter(new CbusPrmDACNoConvert(CBUSParams.Q_P, cbfb, 7, 16, 20, 128, 16, 16*16));
            this.AddCBUSHParameter(new CbusPrmDACNoConvert(CBUSParams.Q_L, cbfb, 4, 21, 25, 128, 16, 16 * 16));
            this.AddCBUSHParameter(new CbusPrmDACNoConvert(CBUSParams.Q_M, cbfb, 5, 26, 30, 128, 16, 16 * 16));   // DAC5

        }

        public override bool bQL()
        {
            return false;
        }
    }

    /// <summary>
    /// Single S3DQ station with an FBLaser_1 block and two DAC parameters at indices 0 and 1; no
    /// temperature sensors or ADC channels are registered.
    /// </summary>
    public class Laser_0 : CBUSModuleBuilder
    {
        public CBUSStation stde;


        public Laser_0(CBUSMapper _map, IModuleDescription moddescr)
            : base(_map, moddescr)
        {
        }

        protected override void CreateStations(IProcessorDescr ProcessorDescr)
        {
            IStationDescription isd;
            CBUSStation stdc;

            isd = ProcessorDescr.GetStation("S3DQ");
            stdc = this.AddCBUS_Station(isd);
            CBUSFunctionalBlock cbfb = new FBLaser_1(stdc);
            this.manager.Fblocks.AddFunctionalBlock(FBRole.Laser, cbfb);
            this.AddCBUSHParameter(new CbusPrmDAC(CBUSParams.Q_P, cbfb, 0));   // DAC1
            this.AddCBUSHParameter(new CbusPrmDAC(CBUSParams.Q_K, cbfb, 1));   // DAC5

        }
    }

    /// <summary>
    /// Single INCLINOMETER station carrying a data-stream block registered under the Inclinometer
    /// role.
    /// </summary>
    public class BK02 : CBUSModuleBuilder
    {
        public BK02(CBUSMapper _map, IModuleDescription moddescr)
            : base(_map, moddescr)
        {
        }

        protected override void CreateStations(IProcessorDescr ProcessorDescr)
        {
            IStationDescription isd = ProcessorDescr.GetStation("INCLINOMETER");
            CBUSStation cs = this.AddCBUS_Station(isd);
           
            // The as-cast yields null when the description is missing or of another type, and the
            // PacketId read below then throws NullReferenceException.
            IFBCBUSDataStreamDescription fbd = isd.GetFBDescription("FBCBUSDataStream") as IFBCBUSDataStreamDescription;
            FBCBUSDataStream fbc = new FBCBUSDataStream(cs);
            // The packet id is matched by name; Enum.Parse throws ArgumentException when the
            // string names no StreamPacketId member.
            fbc.PID = (StreamPacketId)Enum.Parse(typeof(StreamPacketId), fbd.PacketId);
            fbc.FBlockEnabled = fbd.Enabled;

            FBRole fbr = FBRole.Inclinometer;
            this.manager.Fblocks.AddFunctionalBlock(fbr, fbc);
            
       }
    }

    public class BA87CBUS : CBUSModuleBuilder
    {
        /// <summary>
        /// Assigned in the constructor so a derived builder can override the Cygnal channel name
        /// and the required station ID.
        /// </summary>
        protected string CygnalStationName;
        protected CBUS_ID RequiredStationId;

        public BA87CBUS(CBUSMapper _map, IModuleDescription moddescr)
            : base(_map, moddescr)
        {
            CygnalStationName = "BA87CBUS";
            RequiredStationId = CBUS_ID.BA87;
        }
        /// <summary>
        /// Builds the BA87CBUS station, checks its ID, adds its sensors and channels, and links its
        /// download block to the LVDS module.
        /// </summary>
        protected override void CreateStations(IProcessorDescr processorDescr)
        {
            IStationDescription cbs = processorDescr.GetStation("BA87CBUS");
            // The station is added to the module before CheckID runs, so a wrong ID throws after
            // the station is already attached.
            CBUSStation cs = this.AddCBUS_Station(cbs);
            CheckID(cbs, RequiredStationId);
            CreateTSPtP(cs, cbs, 0, 0);
            AddBWCygnals(CygnalStationName, cs, cbs);

            FBBA87Download fb = new FBBA87Download(cs);
            FBRole fbRole = FBRole.FBBA87Download;
            this.manager.Fblocks.AddFunctionalBlock(fbRole, fb);

            // This builder depends on the communication module already being registered; its LVDS
            // module must be a BA87_CX_Module, or the build aborts.
            FBCommunicationModule cm = manager.GetCommunicationModule();
            LVDSModule lvds = cm.m_digital.LVDS;
            if (!(lvds is BA87_CX_Module))
            {
                throw new ApplicationException(string.Format("Bad ADC for CBUSBA87 : {0}, Expected BA87_CX", lvds.GetType()));
            }

            BA87_CX_Module ba87Lvds = lvds as BA87_CX_Module;
            // Links the two: the LVDS module gets a reference to the download block created above.
            ba87Lvds.FbDownloadEnable = fb;
        }

        /// <summary>
        /// Rejects a station description whose ID differs from the required one, naming both values
        /// in the message.
        /// </summary>
        protected void CheckID(IStationDescription isd, CBUS_ID id)
        {
            if (isd.ID != id)
            {
                throw new ApplicationException(string.Format("Wrong CBUS_ID, expected {0}, received: {1}", id, isd.ID));
            }
        }

        /// <summary>
        /// Adds three ADC10 channels, indices 3, 4 and 5, with scale 1.0 and zero offsets, under
        /// the given name.
        /// </summary>
        protected void AddBWCygnals(string name, CBUSStation st, IStationDescription isd)
        {
            //--------------------------------------------------   ADC
            Hashtable prm;
            prm = isd.ADC10Parameters();

            Cygnal.AddU(new CygnalADC10(name, st, prm, 3, 1.0, 0.0, 0.00));
            Cygnal.AddU(new CygnalADC10(name, st, prm, 4, 1.0, 0.0, 0.00));
            Cygnal.AddU(new CygnalADC10(name, st, prm, 5, 1.0, 0.0, 0.00));
        }
    }

}
