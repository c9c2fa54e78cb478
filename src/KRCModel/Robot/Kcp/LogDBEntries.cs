namespace BelneVel.KRCModel.Robot.Kcp {
	/// <summary>
	/// Serves as an enum for log entries.
	/// </summary>
	internal enum LogDBEntries {
		/// <summary>LogStartPlus = 1.</summary>
		LogStartPlus = 1,
		/// <summary>LogStartMinus = 2.</summary>
		LogStartMinus = 2,
		/// <summary>LogStop = 3.</summary>
		LogStop = 3
	}
}
