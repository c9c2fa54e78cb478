namespace BelneVel.KRCModel.Robot.Variables {
	/// <summary>
	/// Serves as an enum for the variable state.
	/// </summary>
	public enum VarState {
        /// <summary>Unknown = 0.</summary>
        Unknown = 0,
		/// <summary>Declared = 1.</summary>
		Declared = 1,
		/// <summary>Initialized = 2.</summary>
		Initialized = 2,
	}
}
