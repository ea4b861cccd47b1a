/*
 * Logging contract with three levels, each taking a message and an optional exception, plus flags
 * reporting whether each level is on.
 */
using System;

namespace TelriNia.Xrm.Common
{
	public interface ILog
	{
		bool IsInfoEnabled { get; }
		bool IsWarnEnabled { get; }
		bool IsErrorEnabled { get; }
		void Info(string message);
		void Warn(string message);
		void Error(string message);
		void Info(string message, Exception ex);
		void Warn(string message, Exception ex);
		void Error(string message, Exception ex);
	}
}
