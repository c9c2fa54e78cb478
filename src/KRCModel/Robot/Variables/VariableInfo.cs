using System;
using BelneVel.KRLDom;

namespace BelneVel.KRCModel.Robot.Variables
{
	/// <summary>
	/// One KRL variable: its value as the controller writes it, conversions of that text, and a
	/// Changed event while it is observed.
	/// </summary>
	public abstract class VariableInfo : IDisposable
	{
		protected bool disposed = false;

		public abstract string Name { get; }
		public abstract event EventHandler Changed;
		public abstract object RawValue { get; set; }
		public abstract ADSValue ADSValue { get; set; }
		public abstract VariableInfo Refresh();
		public abstract object ConvertTo(Type type, bool refresh);

		public int ConvertToInt32()
		{
			return ConvertToInt32(false);
		}

		public int ConvertToInt32(bool refresh)
		{
			return (int)ConvertTo(typeof(int), refresh);
		}

		public bool ConvertToBoolean()
		{
			return ConvertToBoolean(false);
		}

		public bool ConvertToBoolean(bool refresh)
		{
			return (bool)ConvertTo(typeof(bool), refresh);
		}

		/// <summary>
		/// A KRL string ("text") is given without its double quotes.
		/// </summary>
		public string ConvertToString(bool refresh)
		{
			string text = (string)ConvertTo(typeof(string), refresh);
			if (text.Length >= 2 && text.StartsWith("\"") && text.EndsWith("\""))
				text = text.Substring(1, text.Length - 2);
			return text;
		}

		public void Dispose()
		{
			Dispose(true);
			this.disposed = true;
			GC.SuppressFinalize(this);
		}

		protected abstract void Dispose(bool disposing);
	}
}
