/*
 * Status-bar panel that shows the active tool, base or external-axis number and an icon for the
 * interpolation mode. The constructor subscribes to the Changed events of four KRL variables.
 * Their handlers store the new integer values and set a dirty flag. Refresh rebuilds the text and
 * icon only when that flag is set, so many changes between two refreshes cost a single update. The
 * variable lookups are cached in a shared hashtable, which Dispose empties.
 */
using System;
using System.Collections.Specialized;
using System.Resources;
using BelneVel.KRCStatusBar;
using BelneVel.KRCModel.Robot;
using BelneVel.KRCModel.Robot.Variables;
using System.Drawing;

namespace BelneVel.KRCPanelProvider
{
	internal class CurrentToolContents : PanelContents
	{
		internal static CurrentToolContents Create(NameValueCollection parameter)
		{
			// A format missing from the parameters or shorter than three characters falls back to
			// "W{0}". For example, "T" is replaced, while "{0}" is kept.
			string format = parameter["format"];
			if(format == null || format.Length < 3) {
				format = "W{0}";
			}
			return new CurrentToolContents(format);
		}

		/// <summary>
		/// Caches the variable objects by KRL name after the first lookup, so later reads do not go
		/// back to the robot's variable table.
		/// </summary>
		System.Collections.Hashtable usedVariables = new System.Collections.Hashtable(4);
		private bool dirty = true;
		/// <summary>
		/// Holds whether $IPO_MODE currently reads "#BASE"; it picks between the base and tool
		/// icons.
		/// </summary>
		private bool currentIModeBase = true;
		/// <summary>
		/// A value of -1 means no value has arrived yet; Refresh treats anything not above zero as
		/// unset.
		/// </summary>
		private int actTool = -1;
		private int actBase = -1;
		private int actExAx = -1;
		
		#region VariableInfo defs	
		/// <summary>
		/// Like the three properties below, this fetches the variable from the robot once, then
		/// serves it from the cache. It returns null once the panel is disposed.
		/// </summary>
		private VariableInfo IpoModeInfo
		{
			get
			{
				if(disposed) return null;
				if(!usedVariables.ContainsKey("$IPO_MODE")) {
					usedVariables["$IPO_MODE"] = RobotImpl.Instance.KRLVariables["$IPO_MODE"];
				}
				return (VariableInfo)usedVariables["$IPO_MODE"];
			}
		}


		private VariableInfo ActToolInfo
		{
			get
			{
				if(disposed) return null;
				if(!usedVariables.ContainsKey("$ACT_TOOL")) {
					usedVariables["$ACT_TOOL"] = RobotImpl.Instance.KRLVariables["$ACT_TOOL"];
				}
				return (VariableInfo)usedVariables["$ACT_TOOL"];
			}
		}

		private VariableInfo ActBaseInfo
		{
			get
			{
				if(disposed) return null;
				if(!usedVariables.ContainsKey("$ACT_BASE")) {
					usedVariables["$ACT_BASE"] = RobotImpl.Instance.KRLVariables["$ACT_BASE"];
				}
				return (VariableInfo)usedVariables["$ACT_BASE"];
			}
		}

		private VariableInfo ActExAxInfo
		{
			get
			{
				if(disposed) return null;
				if(!usedVariables.ContainsKey("$ACT_EX_AX")) {
					usedVariables["$ACT_EX_AX"] = RobotImpl.Instance.KRLVariables["$ACT_EX_AX"];
				}
				return (VariableInfo)usedVariables["$ACT_EX_AX"];
			}
		}
		#endregion VariableInfo defs
		
		private readonly string format;

		private CurrentToolContents(string format)
		{
			this.format = format;
			// Shows the format with 0 until the first variable change arrives.
			this.Text = string.Format(this.format, 0);
			IpoModeInfo.Changed += new EventHandler(OnIpoModeChanged);
			ActBaseInfo.Changed += new EventHandler(OnActBaseChanged);
			ActExAxInfo.Changed += new EventHandler(OnActExAxChanged);
			ActToolInfo.Changed += new EventHandler(OnActToolChanged);
		}
		

		protected override void Dispose(bool disposing)
		{
			if(disposed) return;
			if(disposing) {
				// Disposes every cached entry that implements IDisposable, then drops the cache.
				foreach(object d in usedVariables.Values)
				{
					System.IDisposable id = d as System.IDisposable;
					if(id != null) id.Dispose();
				}
				usedVariables = null;
			}
			base.Dispose(disposing);
		}

		public override void Refresh()
		{
			// Skips the update when no variable has changed since the last refresh.
			if(!dirty) return;
			dirty = false;
			// A tool number wins over a base number, which wins over an external-axis number. For
			// example, with actTool 3 and actBase 5 the format "W{0}" shows "W3".
			if(this.actTool > 0) {
				this.Text = string.Format(this.format, this.actTool);
			} else if(actBase > 0) {
				this.Text = string.Format(this.format, this.actBase);
			} else if(actExAx > 0) {
				this.Text = string.Format(this.format, this.actExAx);
			} else {
				this.Text = string.Format(this.format, 0);
			}
			// The icon uses a different priority from the text: any external-axis number shows the
			// external-base icon, even if a tool is also set.
			if(this.actExAx > 0) {
				this.Icon = this.IMExBase;
			} else if(this.actTool > 0 || this.actBase > 0) {
				if(currentIModeBase) {
					this.Icon = this.IMBase;
				} else {
					this.Icon = this.IMTool;
				}
			} else {
				this.Icon = null;
			}
		}
		#region Images
		/// <summary>
		/// Thumbnail for an external axis base.
		/// </summary>
		private Icon IMExBase
		{
			get
			{
				// Each icon is loaded from the RobotPanelProvider resources on first use and then
				// kept.
				if (imExBase == null) {
					ResourceManager resMan = new ResourceManager(typeof(RobotPanelProvider));
					imExBase = (Icon)resMan.GetObject("IMExBase.ico");
				}
				return imExBase;
			}
		}
		
		private Icon IMBase
		{
			get
			{
				if (imBase == null) {
					ResourceManager resMan = new ResourceManager(typeof(RobotPanelProvider));
					imBase = (Icon)resMan.GetObject("IMBase.ico");
				}
				return imBase;
			}
		}
		
		private Icon IMTool
		{
			get
			{
				if (imTool == null) {
					ResourceManager resMan = new ResourceManager(typeof(RobotPanelProvider));
					imTool = (Icon)resMan.GetObject("IMTool.ico");
				}
				return imTool;
			}
		}
		
		private Icon imExBase;
		private Icon imBase;
		private Icon imTool;
		#endregion Images		
		
		#region Events
		private void OnIpoModeChanged(object sender, EventArgs ea)
		{
			// Only an exact, case-sensitive "#BASE" counts as base mode; any other value selects
			// the tool icon.
			currentIModeBase = String.Compare(this.IpoModeInfo.RawValue.ToString(), "#BASE", StringComparison.Ordinal) == 0;
			dirty = true;
		}

		private void OnActToolChanged(object sender, EventArgs ea)
		{
			// Each handler stores the new value and marks the panel dirty; the text changes on the
			// next Refresh.
			actTool = this.ActToolInfo.ConvertToInt32(false);
			dirty = true;
		}

		private void OnActBaseChanged(object sender, EventArgs ea)
		{
			this.actBase = this.ActBaseInfo.ConvertToInt32(false);
			dirty = true;
		}

		private void OnActExAxChanged(object sender, EventArgs ea)
		{
			this.actExAx = this.ActExAxInfo.ConvertToInt32(false);
			dirty = true;
		}
		#endregion Events
	}
}
