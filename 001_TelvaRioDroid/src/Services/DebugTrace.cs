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
				// Tag and level are concatenated into the format string, so braces in the tag or
				// message are read as placeholders.
				this.LogMessage (string.Format (tag + ":" + level.ToString () + ":" + message, args));
			}
			catch (FormatException)
			{
				// A malformed format is reported through the plain-string overload, whose format
				// has three valid placeholders, so this cannot recurse again.
				this.Trace (TraceLevel.Error, tag, "Exception during trace of {0} {1} {2}", level, message, string.Join (", ", args ?? new object[0]));
			}
		}

		private void LogMessage (string message)
		{
			Android.Util.Log.Debug ("TelvaRio", message);
		}
	}
}
