namespace TelriNia.Xrm.PowerPack.Registration
{
	/// <summary>
	/// Where a setting is stored: the record of EntityName whose NameField holds NameFieldValue
	/// keeps the setting in ValueField.
	/// </summary>
	public class ConfigEntityInfo
	{
		public string EntityName { get; set; }
		public string NameField { get; set; }
		public string ValueField { get; set; }
		public string NameFieldValue { get; set; }
	}
}
