using System;
using System.Globalization;

namespace BelneVel.KRCModel.Robot
{
	/// <summary>
	/// Axis position of the robot and its external axes; ToString gives the KRL aggregate.
	/// </summary>
	public class E6Axis
	{
		public double A1, A2, A3, A4, A5, A6, E1, E2, E3, E4, E5, E6;

		public override string ToString()
		{
			return String.Format(CultureInfo.InvariantCulture,
				"{{E6AXIS: A1 {0}, A2 {1}, A3 {2}, A4 {3}, A5 {4}, A6 {5}, E1 {6}, E2 {7}, E3 {8}, E4 {9}, E5 {10}, E6 {11}}}",
				A1, A2, A3, A4, A5, A6, E1, E2, E3, E4, E5, E6);
		}
	}

	/// <summary>
	/// Cartesian position and orientation; ToString gives the KRL aggregate.
	/// </summary>
	public class Frame
	{
		public double X, Y, Z, A, B, C;

		public override string ToString()
		{
			return String.Format(CultureInfo.InvariantCulture,
				"{{FRAME: X {0}, Y {1}, Z {2}, A {3}, B {4}, C {5}}}", X, Y, Z, A, B, C);
		}
	}
}
