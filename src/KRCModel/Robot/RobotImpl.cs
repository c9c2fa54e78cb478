/*
 * Models one robot as the root of a tree of subsystems: KRL variables, interpreters, IO control,
 * power management, KCP and movement. Each subsystem is built on first access, registered through
 * AddServiceInternal, and returned by GetService when the base lookup finds nothing. Most of them
 * take the shared KRL variables object, so that one is created first. Operating mode, drive
 * readiness and both overrides read KRL variable wrappers cached in usedVariables, whose Changed
 * events are hooked only while the matching robot event has subscribers. Name, serial number
 * backup and runtime backup go through RegHelper; failures are traced or swallowed and a fallback
 * value is returned.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using BelneVel.KRCModel;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Interpreter;
using BelneVel.KRCModel.Robot.IOControl;
using BelneVel.KRCModel.Robot.Kcp;
using BelneVel.KRCModel.Robot.Movement;
using BelneVel.KRCModel.Robot.PowerManagement;
using BelneVel.KRCModel.Robot.Variables;
using Microsoft.Win32;
using PrimaryInterOp.Cross3Krc;


namespace BelneVel.KRCModel.Robot
{
    public class RobotImpl : ModelElementImpl, IRobot
    {
      private static IRobot _instance = null;

			/// <summary>
			/// Created on first access with a null parent, then reused. Dispose does not clear
			/// _instance, so a disposed instance is still returned afterwards.
			/// </summary>
			public static IRobot Instance
			{
				get 
				{
					if (_instance == null)
						_instance = new RobotImpl(null);

					return RobotImpl._instance;
				}
			}

			#region private Felder
	    private RobotNameChangedEventHandler robotNameChanged = null;
	    /// <summary>
	    /// Private field-like event that the explicit IRobot.RobotColorChanged accessors forward
	    /// to.
	    /// </summary>
	    private event EventHandler robotColorChanged;
	    /// <summary>
	    /// Held only in memory and starts as default(Color); nothing here persists it.
	    /// </summary>
	    private Color _color;

	    private InterpretersImpl interpretersImpl = null;
	    private KRLVariablesImpl krlVariablesImpl = null;
	    private IOControlImpl iocontrolImpl = null;
	    private PowerManagementImpl powerManagementImpl = null;
			private ModeOperationChangedEventHandler modeOperationChangedEvent = null;
			private DriveStateChangedEventHandler driveStateChangedEvent = null;

			private KcpImpl kcpImpl = null;
	    private MovementImpl movementImpl = null;
			private OverrideChangedEventHandler progOverrideChangedEvent = null;
			private OverrideChangedEventHandler jogOverrideChangedEvent = null;
			private event EventHandler manualJogModeChanged = null;

	    #endregion

			// Benötigte KRL-Variablen
			private Hashtable usedVariables = new Hashtable();

			#region ModelElementImpl
			public RobotImpl(ModelElementImpl Parent) : base (Parent)
			{
			}

			/// <summary>
			/// Returns null once disposed. When the base lookup misses, the matching IRobot getter
			/// builds the subsystem on first use and registers it. Any other type falls through and
			/// returns the base result, which is null.
			/// </summary>
			public override object GetService(Type serviceType)
			{
				if (this.disposed)
					return null;

				object service = base.GetService(serviceType);

				if (service == null)
				{
					// Muss der Service von hier abgefragt werden
					if (serviceType == typeof(IKRLVariables))
						return ((IRobot)this).KRLVariables;
					else if (serviceType == typeof(IInterpreters))
						return ((IRobot)this).Interpreters;
					else if (serviceType == typeof(IIOControl))
						return ((IRobot)this).IOControl;
					else if (serviceType == typeof(IPowerManagement))
						return ((IRobot)this).PowerManagement;
					else if (serviceType == typeof(IKcp))
						return ((IRobot)this).Kcp;
					else if (serviceType == typeof(IMovement))
						return ((IRobot)this).Movement;
				}

				return service;
			}

	    protected override void Dispose(bool disposing)
	    {
		    if (this.disposed)
			    return;

		    // Cached variable wrappers are disposed; the subsystem fields are only set to null.
		    // The lazy getters also check disposed, so after this they return null instead of
		    // rebuilding.
		    if (disposing)
		    {
			    // Benutzte Variablen aufräumen
			    foreach(object o in this.usedVariables.Values)
			    {
				    IDisposable disposable = o as IDisposable;
				    if (disposable != null)
					    disposable.Dispose();
			    }

			    this.usedVariables = null;
			    
			    if (this.interpretersImpl != null)
				    this.interpretersImpl = null;

			    if (this.iocontrolImpl != null)
				    this.iocontrolImpl = null;

			    if (this.powerManagementImpl != null)
				    this.powerManagementImpl = null;

			    if (this.kcpImpl != null)
				    this.kcpImpl = null;

			    if (this.krlVariablesImpl != null)
				    this.krlVariablesImpl = null;

			    if (this.movementImpl != null)
				    this.movementImpl = null;
		    }

		    base.Dispose(disposing);
	    }
			#endregion

			#region IRobot members
			// Publik name
	    event RobotNameChangedEventHandler IRobot.RobotNameChanged
	    {
		    add
		    {
			    this.robotNameChanged += value;
			    // Each new subscriber is called at once with the current name as both old and new
			    // value.
			    value(this, new RobotNameChangedEventArgs(((IRobot)this).Name, ((IRobot)this).Name));
		    }
		    remove
		    {
			    this.robotNameChanged -= value;
		    }
	    }

	    string IRobot.Name
	    {
		    get
		    {
			    // Fallback returned when no stored name is found or the lookup throws.
			    string name = "RName";

			    try
			    {
				    // Let´s check if the robotname already exists in the registry
				    object storedName = RegHelper.GetRobotData("RobotName");
				    if (storedName != null)
				    {
					    name = storedName.ToString();
				    }
				    else
				    {
					    // Is there a robotname in the registry?
					    storedName = RegHelper.GetVersionData("RobotName");
					    if (storedName != null)
					    {
						    name = storedName.ToString();
						    // delete the name from the registry to overwrite it.
						    RegHelper.DeleteVersionData("RobotName");
					    }

					    // Write the robotname to the registry
					    RegHelper.SetRobotData("RobotName", name);
				    }
			    }
			    catch(Exception)
			    {
			    }

			    return name;
		    }
		    set
		    {
			    // Reading through the getter can itself write the robot data, as in the migration
			    // above; the event fires only if the new name differs and was stored.
			    string oldRobotName = ((IRobot)this).Name;

			    // A failed registry write is reported, and no event tells of a name never stored.
			    if (oldRobotName != value) 
			    {
				    try
				    {
					    RegHelper.SetRobotData("RobotName", value);
				    }
				    catch(Exception e)
				    {
					    Trace.Fail("RobotName.SetValue", e.ToString());
					    return;
				    }

				    if (this.robotNameChanged != null)
					    this.robotNameChanged(this, new RobotNameChangedEventArgs(oldRobotName, value));
			    }
		    }
	    }

	    event EventHandler IRobot.RobotColorChanged
	    {
		    add
		    {
			    this.robotColorChanged += value;
		    }
		    remove
		    {
			    this.robotColorChanged -= value;
		    }
	    }

	    // Farbe des Roboters in der Simulation.
	    System.Drawing.Color IRobot.Color
	    {
		    get
		    {
			    return this._color;
		    }
		    set
		    {
			    // The event fires only on an actual change, so assigning the same colour is
			    // silent.
			    if (this._color != value)
			    {
				    this._color = value;

				    if (this.robotColorChanged != null)
						this.robotColorChanged(this, EventArgs.Empty);
			    }
		    }
	    }

	    // Fabriknummer des Roboters
	    string IRobot.SerialNumber
	    {
		    get
		    {
			    // Read straight from $KR_SERIALNO each time; the setter writes the variable and
			    // then the backup, so both hold the same string.
			    return ((IRobot)this).KRLVariables["$KR_SERIALNO"].RawValue.ToString();
		    }
		    set
		    {
			    ((IRobot)this).KRLVariables["$KR_SERIALNO"].RawValue = value;
			    ((IRobot)this).SerialNumberBackUp = value;
		    }
	    }

	    // Fabriknummer des Roboters sichern
	    string IRobot.SerialNumberBackUp
	    {
		    get
		    {
			    // Returns an empty string when nothing is stored or the read throws.
			    string serialNumber = "";

			    try
			    {
				    object tempValue = RegHelper.GetRobotData("SerialNumber");
				    if (tempValue != null)
				    {
					    serialNumber = tempValue.ToString();
				    }
			    }
			    catch(Exception e)
			    {
				    Trace.Fail("SerialNumberBackUp.GetValue(\"SerialNumber\")", e.ToString());
			    }
	
			    return serialNumber;
		    }
		    set
		    {
			    try
			    {
				    RegHelper.SetRobotData("SerialNumber", value);
			    }
			    catch(Exception e)
			    {
				    Trace.Fail("SerialNumberBackUp.SetValue(\"SerialNumber\")", e.ToString());
			    }
		    }
	    }

	    // Laufzeit in Stunden
	    int IRobot.Runtime
	    {
		    get
		    {
			    // -1 is returned when the variable cannot be read.
			    int iRuntime = -1;
			    try
			    {
				    iRuntime = ((IRobot)this).KRLVariables["$ROBRUNTIME"].ConvertToInt32(true);
			    }
			    catch(Exception e)
			    {
				    Trace.Fail("SerialNumberBackUp.SetValue(\"SerialNumber\")", e.ToString());
			    }
	
			    return iRuntime;
		    }
		    set
		    {
			    try
			    {
				    ((IRobot)this).KRLVariables["$SERVOPARA.VAL_TYPE[]"].RawValue = "\"PI\"";
				    ((IRobot)this).KRLVariables["$SERVOPARA.R_AXIS"].RawValue = 1;
				    ((IRobot)this).KRLVariables["$SERVOPARA.VAL_INDEX"].RawValue = 496;
				    ((IRobot)this).KRLVariables["$SERVOPARA.VALUE_I"].RawValue = value;
			    }
			    catch(Exception e)
			    {
				    Trace.Fail("SerialNumberBackUp.SetValue(\"SerialNumber\")", e.ToString());
			    }
		    }
	    }

	    // Laufzeit in Stunden
	    int IRobot.RuntimeBackUp
	    {
		    get
		    {
			    int iRuntime = -1;
			    try
			    {
				    object tempValue = RegHelper.GetRobotData("RobotRuntime");
				    if (tempValue != null)
				    {
					    // The unboxing cast throws if the stored object is not a boxed int; the
					    // catch then leaves -1, the same as no stored value.
					    iRuntime = (int)tempValue;
				    }
			    }
			    catch(Exception e)
			    {
				    Trace.Fail("RuntimeBackUp.GetValue", e.ToString());
			    }
	
			    return iRuntime;
		    }
		    set
		    {
			    try
			    {
				    RegHelper.SetRobotData("RobotRuntime", value);
			    }
			    catch(Exception e)
			    {
				    Trace.Fail("RuntimeBackUp.SetValue", e.ToString());
			    }
		    }
	    }

	    // Robotername des aktuellen Roboters
	    string IRobot.TransformationNameMADA
	    {
		    get
		    {
			    return ((IRobot)this).KRLVariables["$TRAFONAME[]"].ConvertToString(true);
		    }
	    }

	    // Robotername des aktuellen Roboters
	    string IRobot.TransformationName
	    {
		    get
		    {
			    return ((IRobot)this).KRLVariables["$ROBTRAFO[]"].ConvertToString(true);
		    }
		    set
		    {
			    ((IRobot)this).KRLVariables["$ROBTRAFO[]"].RawValue = '\"' + value + '\"';
		    }
	    }

	    // Informationen des KernelsystemRDC
	    string IRobot.KernelSystemInfo
	    {
		    get
		    {
			    return ((IRobot)this).KRLVariables["$RCV_INFO[]"].ConvertToString(true);
		    }
	    }

	    // Returns the interface of the interpreters
	    IInterpreters IRobot.Interpreters
	    {
		    get 
		    {
			    // Built once and registered as a service; after disposal the field is null and
			    // stays null, so null is returned.
			    if (this.interpretersImpl == null && !disposed)
			    {
				    this.interpretersImpl = new InterpretersImpl(this, ((IRobot)this).KRLVariables);
				    this.AddServiceInternal(typeof(IInterpreters), this.interpretersImpl);
			    }

			    return this.interpretersImpl;
		    }
	    }

	    // Zugriff auf KRL Variables
	    IKRLVariables IRobot.KRLVariables
	    {
		    get
		    {
			    // Built with only the parent, because it is the variables object every other
			    // subsystem getter passes on; those getters call this first.
			    if (this.krlVariablesImpl == null && !disposed)
			    {
				    this.krlVariablesImpl = new KRLVariablesImpl(this);
				    this.AddServiceInternal(typeof(IKRLVariables), this.krlVariablesImpl);
			    }

			    return this.krlVariablesImpl;
		    }
	    }

	    // Zugriff auf IO_Control-Subsytem
	    IIOControl IRobot.IOControl
	    {
		    get 
		    {
			    if (this.iocontrolImpl == null && !disposed)
			    {
				    this.iocontrolImpl = new IOControlImpl(this, ((IRobot)this).KRLVariables);
				    this.AddServiceInternal(typeof(IIOControl), this.iocontrolImpl);
			    }

			    return this.iocontrolImpl;
		    }
	    }

	    // Leistungsmanagement
	    IPowerManagement IRobot.PowerManagement
	    {
		    get 
		    {
			    // Passes the shared variables object, so PowerManagementImpl's cached wrappers
			    // come from the same source as this class's.
			    if (this.powerManagementImpl == null && !disposed)
			    {
				    this.powerManagementImpl = new PowerManagementImpl(this, ((IRobot)this).KRLVariables);
				    this.AddServiceInternal(typeof(IPowerManagement), this.powerManagementImpl);
			    }

			    return this.powerManagementImpl;
		    }
	    }

	    #region ModeOperation
	    VariableInfo ModeOperationInfo
	    {
		    get
		    {
			    // Returns null after disposal; otherwise the $MODE_OP wrapper is fetched once and
			    // cached for Dispose.
			    if (this.disposed)
			    {
				    return null;
			    }

			    if (!this.usedVariables.ContainsKey("$MODE_OP"))
			    {
				    this.usedVariables["$MODE_OP"] = ((IRobot)this).KRLVariables["$MODE_OP"];
			    }

			    return this.usedVariables["$MODE_OP"] as VariableInfo;
		    }
	    }

	    event ModeOperationChangedEventHandler IRobot.ModeOperationChanged
	    {
		    add
		    {
			    // First subscriber hooks $MODE_OP's Changed; later subscribers are called at once
			    // with ModeOperation, which refreshes the variable first.
			    if (this.modeOperationChangedEvent == null)
			    {
				    this.modeOperationChangedEvent += value;
				    this.ModeOperationInfo.Changed += new EventHandler(OnModeOpChanged);
			    }
			    else
			    {
				    this.modeOperationChangedEvent += value;
				    value(this, new ModeOperationChangedEventArgs(((IRobot)this).ModeOperation));
			    }
		    }
		    remove
		    {
			    this.modeOperationChangedEvent -= value;

			    if (this.modeOperationChangedEvent == null)
			    {
				    this.ModeOperationInfo.Changed -= new EventHandler(OnModeOpChanged);
			    }
		    }
	    }

	    internal void OnModeOpChanged(object sender, EventArgs args)
	    {
		    // Parses the cached raw value without Refresh, unlike the ModeOperation getter.
		    if (this.modeOperationChangedEvent != null)
			    this.modeOperationChangedEvent(this, new ModeOperationChangedEventArgs(ParseModeOp(this.ModeOperationInfo.RawValue.ToString())));
	    }

	    OperationModes IRobot.ModeOperation
	    {
		    get 
		    {
			    // Refresh comes before parsing, so the getter does not return a stale cached
			    // value.
			    this.ModeOperationInfo.Refresh();
			    return ParseModeOp(this.ModeOperationInfo.RawValue.ToString());
		    }
		    set 
		    {
			    // Written as the KRL mode string from the overload below; a mode with no case is
			    // written as "#INV".
			    this.ModeOperationInfo.RawValue = ParseModeOp(value);
		    }
	    }

	    /// <summary>
	    /// Exact, case-sensitive match on the KRL strings; any other text, including "#INV", maps
	    /// to Unknown.
	    /// </summary>
	    private OperationModes ParseModeOp(string strModeOp)
	    {
		    switch(strModeOp)
		    {
			    case "#T1":
				    return OperationModes.T1;

			    case "#T2":
				    return OperationModes.T2;

			    case "#AUT":
				    return OperationModes.Aut;

			    case "#EX":
				    return OperationModes.AutEx;

			    default:
				    return OperationModes.Unknown;
		    }
	    }

	    /// <summary>
	    /// Inverse of the string overload; Unknown and any unlisted value give "#INV", which parses
	    /// back to Unknown.
	    /// </summary>
	    private string ParseModeOp(OperationModes mop)
	    {
		    switch(mop)
		    {
			    case OperationModes.T1:
				    return "#T1";

			    case OperationModes.T2:
				    return "#T2";

			    case OperationModes.Aut:
				    return "#AUT";

			    case OperationModes.AutEx:
				    return "#EX";

                default:
				    return "#INV";
		    }
	    }
	    #endregion ModeOperation

	    #region DriveState
	    VariableInfo DrivesStateInfo
	    {
		    get
		    {
			    // Returns null after disposal; otherwise the $PERI_RDY wrapper is fetched once and
			    // cached.
			    if (this.disposed)
			    {
				    return null;
			    }

			    if (!this.usedVariables.ContainsKey("$PERI_RDY"))
			    {
                this.usedVariables["$PERI_RDY"] = ((IRobot)this).KRLVariables["$PERI_RDY"];
			    }

			    return this.usedVariables["$PERI_RDY"] as VariableInfo;
		    }
	    }

	    event DriveStateChangedEventHandler IRobot.DriveStateChanged
	    {
		    add
		    {
			    // Same scheme as ModeOperationChanged, using the boolean value of $PERI_RDY.
			    if (this.driveStateChangedEvent == null)
			    {
				    this.driveStateChangedEvent += value;
				    this.DrivesStateInfo.Changed += new EventHandler(OnDriveStateChanged);
			    }
			    else
			    {
				    this.driveStateChangedEvent += value;
				    value(this, new DriveStateChangedEventArgs(this.DrivesStateInfo.ConvertToBoolean()));
			    }
		    }
		    remove
		    {
			    this.driveStateChangedEvent -= value;

			    if (this.driveStateChangedEvent == null)
			    {
				    this.DrivesStateInfo.Changed -= new EventHandler(OnDriveStateChanged);
			    }
		    }
	    }

	    internal void OnDriveStateChanged(object sender, EventArgs args)
	    {
		    if (this.driveStateChangedEvent != null)
			    this.driveStateChangedEvent(this, new DriveStateChangedEventArgs(this.DrivesStateInfo.ConvertToBoolean()));
	    }

	    bool IRobot.DrivesReady
	    {
		    get
		    {
			    // Returns false after disposal instead of touching the released wrapper.
			    if (this.disposed)
			    {
				    return false;
			    }

			    return this.DrivesStateInfo.ConvertToBoolean(true);
		    }
	    }
	    #endregion DriveState

	    // Zugriff auf KCP
	    IKcp IRobot.Kcp
	    {
		    get 
		    {
			    // Built once with the shared variables object and registered; null after disposal.
			    if (this.kcpImpl == null && !disposed)
			    {
				    this.kcpImpl = new KcpImpl(this, ((IRobot)this).KRLVariables);
				    this.AddServiceInternal(typeof(IKcp), this.kcpImpl);
			    }

			    return this.kcpImpl;
		    }
	    }

	    // Zugriff auf Movement
	    IMovement IRobot.Movement
	    {
		    get 
		    {
			    if (this.movementImpl == null && !disposed)
			    {
				    // Unlike the other subsystems, MovementImpl gets only the parent and no
				    // variables object.
				    this.movementImpl = new MovementImpl(this);
				    this.AddServiceInternal(typeof(IMovement), this.movementImpl);
			    }

			    return this.movementImpl;
		    }
	    }

	    bool IRobot.IsPrecisionRobot
	    {
		    get
		    {
			    // Returns false after disposal; otherwise $ABS_ACCUR is read on each call, not
			    // cached.
			    if (this.disposed)
			    {
				    return false;
			    }

			    return ((IRobot)this).KRLVariables["$ABS_ACCUR"].ConvertToBoolean(true);
		    }
	    }


	    // Programmoverride
	    VariableInfo ProgOverrideInfo
	    {
		    get
		    {
			    // Returns null after disposal; otherwise the $OV_PRO wrapper is fetched once and
			    // cached.
			    if (this.disposed)
			    {
				    return null;
			    }

			    if (!this.usedVariables.ContainsKey("$OV_PRO"))
			    {
				    this.usedVariables["$OV_PRO"] = ((IRobot)this).KRLVariables["$OV_PRO"];
			    }

			    return this.usedVariables["$OV_PRO"] as VariableInfo;
		    }
	    }

	    event OverrideChangedEventHandler IRobot.OverrideChanged
	    {
		    add
		    {
			    // Same scheme as the other change events: the first subscriber hooks $OV_PRO's
			    // Changed, and later ones get the current override at once.
			    if (this.progOverrideChangedEvent == null)
			    {
				    this.progOverrideChangedEvent += value;
				    this.ProgOverrideInfo.Changed += new EventHandler(OnProgOverrideChanged);
			    }
			    else
			    {
				    this.progOverrideChangedEvent += value;
				    value(this, new OverrideChangedEventArgs(this.ProgOverrideInfo.ConvertToInt32()));
			    }
		    }
		    remove
		    {
			    this.progOverrideChangedEvent -= value;

			    if (this.progOverrideChangedEvent == null)
			    {
				    this.ProgOverrideInfo.Changed -= new EventHandler(OnProgOverrideChanged);
			    }
		    }
	    }

	    internal void OnProgOverrideChanged(object sender, EventArgs args)
	    {
		    if (this.progOverrideChangedEvent != null)
			    this.progOverrideChangedEvent(this, new OverrideChangedEventArgs(this.ProgOverrideInfo.ConvertToInt32()));
	    }

	    int IRobot.Override
	    {
		    get
		    {
			    // Returns 0 after disposal.
			    if (this.disposed)
			    {
				    return 0;
			    }

			    return this.ProgOverrideInfo.ConvertToInt32(true);
		    }
	    }

	    // Jogoverride
	    VariableInfo JogOverrideInfo
	    {
		    get
		    {
			    // Returns null after disposal; otherwise the $OV_JOG wrapper is fetched once and
			    // cached.
			    if (this.disposed)
			    {
				    return null;
			    }

			    if (!this.usedVariables.ContainsKey("$OV_JOG"))
			    {
				    this.usedVariables["$OV_JOG"] = ((IRobot)this).KRLVariables["$OV_JOG"];
			    }

			    return this.usedVariables["$OV_JOG"] as VariableInfo;
		    }
	    }

	    event OverrideChangedEventHandler IRobot.JogOverrideChanged
	    {
		    add
		    {
			    // Same scheme for $OV_JOG: the first subscriber hooks Changed, and later ones get
			    // the current jog override at once.
			    if (this.jogOverrideChangedEvent == null)
			    {
				    this.jogOverrideChangedEvent += value;
				    this.JogOverrideInfo.Changed += new EventHandler(OnJogOverrideChanged);
			    }
			    else
			    {
				    this.jogOverrideChangedEvent += value;
				    value(this, new OverrideChangedEventArgs(this.JogOverrideInfo.ConvertToInt32()));
			    }
		    }
		    remove
		    {
			    this.jogOverrideChangedEvent -= value;

			    if (this.jogOverrideChangedEvent == null)
			    {
				    this.JogOverrideInfo.Changed -= new EventHandler(OnJogOverrideChanged);
			    }
		    }
	    }

	    internal void OnJogOverrideChanged(object sender, EventArgs args)
	    {
		    if (this.jogOverrideChangedEvent != null)
			    this.jogOverrideChangedEvent(this, new OverrideChangedEventArgs(this.JogOverrideInfo.ConvertToInt32()));
	    }

	    int IRobot.JogOverride
	    {
		    get
		    {
			    // Returns 0 after disposal.
			    if (this.disposed)
			    {
				    return 0;
			    }

			    return this.JogOverrideInfo.ConvertToInt32(true);
		    }
	    }

	    // Event ManualJogModeChanged
	    event EventHandler IRobot.ManualJogModeChanged
	    {
		    add
		    {
			    this.manualJogModeChanged += value;
		    }
		    remove
		    {
			    this.manualJogModeChanged -= value;
		    }
	    }

	    /// <summary>
	    /// Kept only in memory, with no KRL variable behind it; starts as JointJog.
	    /// </summary>
	    private ManualJogModes manualJogMode = ManualJogModes.JointJog;

	    // Property ManualJogMode
	    ManualJogModes IRobot.ManualJogMode
	    {
		    get
		    {
			    return this.manualJogMode;
		    }
		    set 
		    {
			    // ManualJogModeChanged fires only when the mode actually changes.
			    if (manualJogMode!=value)
			    {
				    this.manualJogMode = value;
				    this.RaiseManualJogModeChanged();
			    }
		    }
	    }

	    private void RaiseManualJogModeChanged()
	    {
		    if (this.manualJogModeChanged!=null)
			    this.manualJogModeChanged(this, EventArgs.Empty);
	    }

	    #endregion
    }
}
