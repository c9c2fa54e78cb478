// Stand-in: a small replacement of the maker's KRL data library (BelneVel.KRLDom), holding only
// what the model calls: integer values, a named variable and the parser of integer text.
using System;
using System.Globalization;

namespace BelneVel.KRLDom
{
	/// <summary>
	/// A KRL data value; ToADSString gives the text that the controller reads.
	/// </summary>
	public abstract class ADSValue
	{
		public abstract string ToADSString();
	}

	public class IntegerValue : ADSValue
	{
		public readonly int Value;
		public readonly ADSVariable Variable;

		public IntegerValue(int value, ADSVariable variable)
		{
			this.Value = value;
			this.Variable = variable;
		}

		public override string ToADSString()
		{
			return this.Value.ToString(CultureInfo.InvariantCulture);
		}
	}

	public class ADSVariable
	{
		public readonly string Name;
		public ADSValue Value;

		public ADSVariable(string name)
		{
			this.Name = name;
		}
	}
}

namespace BelneVel.KRLDom.Parser
{
	public sealed class ADSParser
	{
		private ADSParser()
		{
		}

		/// <summary>
		/// Parses the KRL text of an integer; other text throws a FormatException.
		/// </summary>
		public static ADSValue Parse(string text)
		{
			return new IntegerValue(int.Parse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture), null);
		}
	}
}
