namespace TelriNia.Xrm.PowerPack.Registration
{
	/// <summary>
	/// Get a licence key from the cloud service
	/// </summary>
	public interface IGetLicenseKeyFromCloud
	{ 
		/// <summary>
		/// Cloud-side request to generate a new license key
		/// </summary>
		string CloudCallGetLicenseKey();

		/// <summary>
		/// Save the license key to the internal storage
		/// </summary>
		/// <param name="strKey"></param>
		void SaveLicenseKey(string strKey);
	}

}
