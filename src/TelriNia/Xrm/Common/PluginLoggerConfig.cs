namespace TelriNia.Xrm.Common
{
	/// <summary>
	/// Names of the settings entity that holds the log level and of the entity the log is written
	/// to, with their fields.
	/// </summary>
	public class PluginLoggerConfig
	{
		public string ConfigEntityName { get; set; }
		public string ConfigPrimaryAttributeName { get; set; }
		public string ConfigValueAttributeName { get; set; }
		public string LogEntityName { get; set; }
		public string LogPrimaryAttributeName { get; set; }
		public string LogLevelAttributeName { get; set; }
		public string LogMessageAttributeName { get; set; }
	}
}
