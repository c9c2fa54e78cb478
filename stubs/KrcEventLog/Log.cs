// Stand-in: a small replacement of the controller's logbook (BelneVel.KrcEventLog). Each entry is
// appended as one tab-separated line to "<log name>.log" in the application's folder.
using System;
using System.Globalization;
using System.IO;

namespace BelneVel.KrcEventLog
{
	public enum ELogLevel
	{
		LogInfo
	}

	public enum LogType
	{
		TYPE_STATUS
	}

	public enum LogCategory
	{
		CAT_KCP_KEY
	}

	public class Log : IDisposable
	{
		private readonly string fileName;
		private bool disposed = false;

		public Log(string name)
		{
			this.fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".log");
		}

		public void WriteFormattedEntry(ELogLevel level, LogType type, LogCategory category, DateTime time,
			int id, string source, string text, string details)
		{
			if (this.disposed)
				throw new ObjectDisposedException(this.fileName);
			string line = String.Join("\t", new string[] {
				time.ToString("s", CultureInfo.InvariantCulture), level.ToString(), type.ToString(),
				category.ToString(), id.ToString(CultureInfo.InvariantCulture), source, text, details });
			lock (typeof(Log))
			{
				File.AppendAllText(this.fileName, line + Environment.NewLine);
			}
		}

		public void Dispose()
		{
			this.disposed = true;
		}
	}
}
