using System;
using TelvaRio.Adaptor.Interfaces;
using TelvaRio.Adaptor.Model;

namespace TelvaRio.Droid.Services
{
	public class DebugTrace
		: ITrace
	{
		public void Trace (TraceLevel level, string tag, Func<string> message)
		{
			this.LogMessage (tag + ":" + level.ToString () + ":" + message());
		}

		public void Trace (TraceLevel level, string tag, string message)
		{
			this.LogMessage (tag + ":" + level.ToString () + ":" + message);
		}

		public void Trace (TraceLevel level, string tag, string message, params object[] args)
		{
			try
			{
				// Only the message is the format string; tag and level are joined to the result, so
				// braces in the tag stay as they are.
				this.LogMessage (tag + ":" + level.ToString () + ":" + string.Format (message, args));
			}
			catch (FormatException)
			{
				// A malformed format is reported through this overload again, with a format of three
				// valid placeholders, so this cannot recurse again.
				this.Trace (TraceLevel.Error, tag, "Exception during trace of {0} {1} {2}", level, message, string.Join (", ", args ?? new object[0]));
			}
		}

		private void LogMessage (string message)
		{
			Android.Util.Log.Debug ("TelvaRio", message);
		}
	}
}
