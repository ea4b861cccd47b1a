/*
 * Logs plug-in messages both to the tracing service and as records of a configured log entity. The
 * level comes from the settings entity and is read once, in CreateInstance, which is the only way
 * to build a logger. The level then holds for the logger's whole life. Every Info, Warn and Error
 * call goes through Write, which drops messages below that level before tracing and creating the
 * record.
 */
using System;
using System.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace TelriNia.Xrm.Common
{
	/// <summary>
	/// Writes each message at or above the level of the New_LogLevel setting (Info, Warn or Error;
	/// Error when there is no setting) as a record of the log entity, and traces it.
	/// </summary>
	public class PluginLogger : ILog
	{
		/// <summary>
		/// Members are declared in rising order, so comparisons such as level &lt; _level rank
		/// severity; reordering them would change what is filtered.
		/// </summary>
		enum LogLevel { Info, Warn, Error }

		readonly PluginLoggerConfig _config;
		readonly IOrganizationService _service;
		readonly ITracingService _tracingService;
		readonly LogLevel _level;

		PluginLogger(PluginLoggerConfig config, IOrganizationService service, ITracingService tracingService, LogLevel level)
		{
			_config = config;
			_service = service;
			_tracingService = tracingService;
			_level = level;
		}

		public static PluginLogger CreateInstance(PluginLoggerConfig config, IOrganizationService service, ITracingService tracingService)
		{
			QueryExpression query = new QueryExpression(config.ConfigEntityName) { ColumnSet = new ColumnSet(config.ConfigValueAttributeName) };
			// The setting record is matched on its name field, and only the first match is used
			// when several exist.
			query.Criteria.AddCondition(config.ConfigPrimaryAttributeName, ConditionOperator.Equal, "New_LogLevel");
			Entity setting = service.RetrieveMultiple(query).Entities.FirstOrDefault();
			LogLevel level;
			// The parse ignores case, so "info" selects Info; an empty value or an unknown name
			// such as "Debug" also falls back to Error.
			if (setting == null || !Enum.TryParse(setting.GetAttributeValue<string>(config.ConfigValueAttributeName), true, out level)) level = LogLevel.Error;
			return new PluginLogger(config, service, tracingService, level);
		}

		/// <summary>
		/// Example: with the level at Warn, IsInfoEnabled is false while IsWarnEnabled and
		/// IsErrorEnabled are true.
		/// </summary>
		public bool IsInfoEnabled { get { return _level <= LogLevel.Info; } }
		public bool IsWarnEnabled { get { return _level <= LogLevel.Warn; } }
		public bool IsErrorEnabled { get { return _level <= LogLevel.Error; } }

		public void Info(string message) { Write(LogLevel.Info, message); }
		public void Warn(string message) { Write(LogLevel.Warn, message); }
		public void Error(string message) { Write(LogLevel.Error, message); }
		/// <summary>
		/// Only the exception's Message is appended, after a space; its stack trace and inner
		/// exceptions are not written.
		/// </summary>
		public void Info(string message, Exception ex) { Write(LogLevel.Info, message + " " + ex.Message); }
		public void Warn(string message, Exception ex) { Write(LogLevel.Warn, message + " " + ex.Message); }
		public void Error(string message, Exception ex) { Write(LogLevel.Error, message + " " + ex.Message); }

		void Write(LogLevel level, string message)
		{
			// Filtering happens here as well, so callers need not check the Is...Enabled
			// properties first.
			if (level < _level) return;
			// Without a tracing service the trace is skipped, but the log record is still created.
			if (_tracingService != null) _tracingService.Trace("{0}: {1}", level, message);
			Entity entry = new Entity(_config.LogEntityName);
			// The name is the start of the message, as primary name fields hold 100 characters.
			entry[_config.LogPrimaryAttributeName] = message.Length > 100 ? message.Substring(0, 100) : message;
			entry[_config.LogLevelAttributeName] = level.ToString();
			entry[_config.LogMessageAttributeName] = message;
			// A failing Create is not caught, so it throws out of the logging call to its caller.
			_service.Create(entry);
		}
	}
}
