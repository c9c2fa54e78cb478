namespace BelneVel.KRCModel.Robot.Variables
{
	/// <summary>
	/// The KRL variables of the controller.
	/// </summary>
	public interface IKRLVariables
	{
		VariableInfo this[string name] { get; }

		string ShowExpression(string expression);
	}

	public delegate void SetInfoAnswerEventHandler(object sender, SetInfoAnswerArgs args);

	/// <summary>
	/// One answer of a variable observation: the value, or the error of that read.
	/// </summary>
	public class SetInfoAnswerArgs : System.EventArgs
	{
		public readonly string Value;
		public readonly KRCException Exception;
		public readonly string VariableName;

		public SetInfoAnswerArgs(string value, string variableName)
		{
			this.Value = value;
			this.VariableName = variableName;
		}

		public SetInfoAnswerArgs(KRCException exception, string variableName)
		{
			this.Exception = exception;
			this.VariableName = variableName;
		}
	}
}
