// Stand-in: the one process-wide controller behind the COM interop stand-in. It holds the
// declared KRL variables with their values at power-on, the interpreters' programs, and a list
// of the IO, power, key, motion and execute commands it was given, which tests and examples read.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using BelneVel.KRCModel.Robot.PowerManagement;

namespace PrimaryInterOp.Cross3Krc
{
	public sealed class Controller
	{
		public const int UnknownVariable = 1375;
		public const int NoProgramSelected = 1406;
		public const int StartDisabled = 1407;
		public const int InvalidDriver = 1408;

		private const string NoIP = "{PRO_IP: NAME[] \"\", SNR 0, NAME_C[] \"\", SNR_C 0, I_EXECUTED FALSE, P_ARRIVED 0}";
		private const string NoRuntimeData = "{RUNTIME_DATA: VISIBLE FALSE, NAME[] \"\", SNR 0}";

		/// <summary>
		/// The declared variables, by upper-case name, with their values at power-on.
		/// </summary>
		private static readonly Hashtable variables = Table(
			"$KR_SERIALNO", "0", "$ROBRUNTIME", "0",
			"$SERVOPARA.VAL_TYPE[]", "\"\"", "$SERVOPARA.R_AXIS", "0", "$SERVOPARA.VAL_INDEX", "0", "$SERVOPARA.VALUE_I", "0",
			"$TRAFONAME[]", "\"ROBOT6\"", "$ROBTRAFO[]", "\"ROBOT6\"", "$RCV_INFO[]", "\"RDC stand-in\"",
			"$MODE_OP", "#T1", "$PERI_RDY", "FALSE", "$ABS_ACCUR", "FALSE", "$OV_PRO", "100", "$OV_JOG", "10",
			"$PRO_STATE0", "#P_FREE", "$PRO_STATE1", "#P_FREE", "$PRO_MODE0", "#GO", "$PRO_MODE1", "#GO",
			"$PRO_NAME0[]", "\"\"", "$PRO_NAME1[]", "\"\"", "$PRO_IP", NoIP,
			"$RUNTIME_ERROR0", "FALSE", "$RUNTIME_ERROR1", "FALSE", "$RUNTIME_ERROR2", "FALSE",
			"$RUNTIME_DATA0", NoRuntimeData, "$RUNTIME_DATA1", NoRuntimeData, "$RUNTIME_DATA2", NoRuntimeData,
			"$BUS_USED", "0", "$BUS_STATE", "0", "$POWEROFF_DELAYTIME", "3", "$POWER_FAIL", "FALSE",
			"$KCP_CONNECT", "TRUE", "$PHGBRIGHT", "8", "$PHGCONT", "8",
			"$IPO_MODE", "#BASE", "$ACT_TOOL", "0", "$ACT_BASE", "0", "$ACT_EX_AX", "0");

		/// <summary>
		/// The commands given to the controller, one text each: the command's name and its arguments.
		/// </summary>
		public static readonly ArrayList Commands = ArrayList.Synchronized(new ArrayList());

		public static bool SerialLogging;
		public static PowerStartTypes StartType = PowerStartTypes.Cold;
		public static bool Reboot;
		private static int disableStartHolds;
		private static string disableStartMessage;

		private Controller()
		{
		}

		private static Hashtable Table(params string[] namesAndValues)
		{
			Hashtable table = new Hashtable();
			for (int i = 0; i < namesAndValues.Length; i += 2)
				table[namesAndValues[i]] = namesAndValues[i + 1];
			return table;
		}

		/// <summary>
		/// The value of a declared variable, or null.
		/// </summary>
		internal static string Read(string name)
		{
			lock (variables)
				return (string)variables[name.Trim().ToUpper(CultureInfo.InvariantCulture)];
		}

		/// <summary>
		/// Writes a declared variable; false when it is not declared.
		/// </summary>
		internal static bool Write(string name, string value)
		{
			string key = name.Trim().ToUpper(CultureInfo.InvariantCulture);
			lock (variables)
			{
				if (!variables.ContainsKey(key))
					return false;
				variables[key] = value;
				return true;
			}
		}

		internal static void Keep(params object[] parts)
		{
			string[] texts = new string[parts.Length];
			for (int i = 0; i < parts.Length; i++)
				texts[i] = Convert.ToString(parts[i], CultureInfo.InvariantCulture);
			Commands.Add(String.Join(" ", texts));
		}

		internal static TKMessage Message(int number, params string[] parameters)
		{
			TKMessage message = new TKMessage();
			message.Source = "KRC";
			message.Number = number;
			message.Module = "CrossMeld";
			message.Key = "M_" + number.ToString(CultureInfo.InvariantCulture);
			message.Parameters = parameters;
			message.Time = DateTime.Now;
			return message;
		}

		/// <summary>
		/// The selected program of an interpreter, without quotes; empty when none is selected.
		/// </summary>
		internal static string ProgramName(int interpreter)
		{
			string name = Read("$PRO_NAME" + interpreter + "[]");
			return name == null ? String.Empty : name.Trim('"');
		}

		/// <summary>
		/// Selects a program in the robot interpreter; its pointer stands on the module's first line.
		/// </summary>
		internal static void Select(string name)
		{
			string program = Path.GetFileNameWithoutExtension(name).ToUpper(CultureInfo.InvariantCulture);
			string module = program + ".SRC";
			Write("$PRO_NAME1[]", "\"" + program + "\"");
			Write("$PRO_STATE1", "#P_RESET");
			Write("$PRO_IP", String.Format("{{PRO_IP: NAME[] \"{0}\", SNR 1, NAME_C[] \"{0}\", SNR_C 1, I_EXECUTED FALSE, P_ARRIVED 0}}", module));
		}

		internal static void DisableStart(bool disable, string message)
		{
			if (disable)
			{
				disableStartHolds++;
				disableStartMessage = message;
			}
			else if (disableStartHolds > 0)
			{
				disableStartHolds--;
			}
		}

		/// <summary>
		/// Starts the interpreter's program; the refusal's message when no program is selected or
		/// a DisableStart holds, else null.
		/// </summary>
		internal static TKMessage? Start(int interpreter)
		{
			if (ProgramName(interpreter).Length == 0)
				return Message(NoProgramSelected, interpreter.ToString(CultureInfo.InvariantCulture));
			if (disableStartHolds > 0)
				return Message(StartDisabled, disableStartMessage);
			SetState(interpreter, "#P_ACTIVE");
			return null;
		}

		internal static void SetState(int interpreter, string state)
		{
			Write("$PRO_STATE" + interpreter, state);
		}
	}
}
