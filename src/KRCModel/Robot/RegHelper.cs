using System;
using System.Diagnostics;
using Microsoft.Win32;
using BelneVel.KRCModel;

namespace BelneVel.KRCModel.Robot {
	/// <summary>
	/// Provides helper functions for access to the windows registry.
	/// </summary>
	internal class RegHelper
	{
        /// <summary>
        /// Opens the root key with write access and creates RobotData under it if absent. Returns
        /// null when the root key is missing, so callers treat that as "no data" rather than an
        /// error. The caller closes the key returned.
        /// </summary>
        private static RegistryKey RobotDataNode {
            get {
                RegistryKey keyRoot = Registry.LocalMachine.OpenSubKey("SOFTWARE\\LANDALIA Roboter GmbH", true);
                if (keyRoot == null) return null;
                RegistryKey node = keyRoot.CreateSubKey("RobotData");
                keyRoot.Close();
                return node;
            }
        }

        /// <summary>
        /// Returns null when either the root key or the value is missing.
        /// </summary>
        public static object GetRobotData(string name) {
            using (RegistryKey nodeRD = RobotDataNode) {
                if (nodeRD != null) return nodeRD.GetValue(name);
            }
            return null;
        }

        public static void SetRobotData(string name, string value) {
            using (RegistryKey nodeRD = RobotDataNode) {
                if (nodeRD != null) nodeRD.SetValue(name, value);
            }
        }

        /// <summary>
        /// The int overload stores a DWORD value, and the string overload stores a string value.
        /// </summary>
        public static void SetRobotData(string name, int value) {
            using (RegistryKey nodeRD = RobotDataNode) {
                if (nodeRD != null) nodeRD.SetValue(name, value);
            }
        }

        public static object GetVersionData(string name) {
            using (RegistryKey nodeVA = Registry.LocalMachine.OpenSubKey("SOFTWARE\\LANDALIA Roboter GmbH\\Version", true)) {
                if (nodeVA != null) return nodeVA.GetValue(name);
            }
            return null;
        }

		/// <summary>
		/// DeleteValue throws if the value does not exist. The trace line is written even when the
		/// Version key is missing.
		/// </summary>
		public static void DeleteVersionData(string name) {
			using (RegistryKey nodeVA = Registry.LocalMachine.OpenSubKey("SOFTWARE\\LANDALIA Roboter GmbH\\Version", true)) {
				if (nodeVA != null) nodeVA.DeleteValue(name);
			}
			
			if (TraceSwitches.General.TraceWarning) Trace.WriteLine("DeleteVersionData from registry: " + name);
        }
    }
}
