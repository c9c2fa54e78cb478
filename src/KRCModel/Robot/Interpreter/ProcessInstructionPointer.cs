using System;

namespace BelneVel.KRCModel.Robot.Interpreter
{
	/// <summary>
	/// A line of a KRL module; two are equal when file and line are.
	/// </summary>
	public class KRLLinePragma
	{
		public readonly string FullName;
		public readonly int Line;

		public KRLLinePragma(string fullName, int line)
		{
			this.FullName = fullName;
			this.Line = line;
		}

		public override bool Equals(object obj)
		{
			KRLLinePragma other = obj as KRLLinePragma;
			return other != null && other.Line == this.Line
				&& String.Equals(other.FullName, this.FullName, StringComparison.OrdinalIgnoreCase);
		}

		public override int GetHashCode()
		{
			return this.FullName.ToUpperInvariant().GetHashCode() ^ this.Line;
		}
	}

	/// <summary>
	/// The program pointer of an interpreter ($PRO_IP).
	/// </summary>
	public class ProcessInstructionPointer
	{
		public readonly KRLLinePragma LinePragma;
		public readonly KRLLinePragma CurrentLinePragma;
		public readonly bool InstructionExecuted;
		public readonly PathStates PathState;
		public readonly string PointName;

		public ProcessInstructionPointer(KRLLinePragma linePragma, KRLLinePragma currentLinePragma,
			bool instructionExecuted, PathStates pathState, string pointName)
		{
			this.LinePragma = linePragma;
			this.CurrentLinePragma = currentLinePragma;
			this.InstructionExecuted = instructionExecuted;
			this.PathState = pathState;
			this.PointName = pointName;
		}
	}

	/// <summary>
	/// One entry of an interpreter's caller stack, innermost first.
	/// </summary>
	public class CallerStackItem
	{
		public readonly bool Visible;
		public readonly bool Visited;
		public readonly KRLLinePragma LinePragma;

		public CallerStackItem(bool visible, bool visited, KRLLinePragma linePragma)
		{
			this.Visible = visible;
			this.Visited = visited;
			this.LinePragma = linePragma;
		}

		public CallerStackItem(bool visible, bool visited, string name, int line)
			: this(visible, visited, new KRLLinePragma(name, line))
		{
		}
	}
}
