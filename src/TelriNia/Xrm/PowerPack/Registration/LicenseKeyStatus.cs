/*
 * Confirms a product registration against a remote registration service while the object is being
 * constructed, and exposes the outcome in CurrentRegistrationConfirmed. The constructor builds an
 * organization service for the calling user and fetches the key over SOAP. It then reads the
 * stored key from the settings entity described by ConfigEntityInfo and saves the remote key when
 * none is stored. Settings are found by matching NameField to a name, so the registration URL and
 * the key are records of the same settings entity.
 */
using System;
using System.Linq;
using System.ServiceModel;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace TelriNia.Xrm.PowerPack.Registration
{
	/// <summary>
	/// Checks the registration once, when it is created: the registration service's key for this
	/// organization and product must be the stored one. When nothing is stored yet, the service's
	/// key is saved.
	/// </summary>
	public class LicenseKeyStatus : IGetLicenseKeyFromCloud
	{
		readonly ConfigEntityInfo _configEntityInfo;
		readonly string _productName;
		readonly IPluginExecutionContext _context;
		readonly IOrganizationService _service;

		public LicenseKeyStatus(ConfigEntityInfo configEntityInfo, string productName, IServiceProvider serviceProvider)
		{
			_configEntityInfo = configEntityInfo;
			_productName = productName;
			_context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
			IOrganizationServiceFactory serviceFactory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
			// Reads and writes through _service run as the user who triggered the plug-in.
			_service = serviceFactory.CreateOrganizationService(_context.UserId);

			string cloudKey = CloudCallGetLicenseKey();
			// With no key from the service, CurrentRegistrationConfirmed stays false even when a
			// key is already stored.
			if (string.IsNullOrEmpty(cloudKey)) return;
			string storedKey = GetSettingValue(_configEntityInfo.NameFieldValue);
			if (string.IsNullOrEmpty(storedKey)) SaveLicenseKey(cloudKey);
			// Example: stored "A" and remote "A" give true; stored "A" and remote "B" give false;
			// nothing stored gives true once the remote key is saved.
			CurrentRegistrationConfirmed = string.IsNullOrEmpty(storedKey) || storedKey == cloudKey;
		}

		public bool CurrentRegistrationConfirmed { get; private set; }

		/// <summary>
		/// Asks the registration service at the New_RegistrationUrl setting for the key. No
		/// address, a fault or no answer gives null.
		/// </summary>
		public string CloudCallGetLicenseKey()
		{
			string url = GetSettingValue("New_RegistrationUrl");
			if (string.IsNullOrWhiteSpace(url)) return null;

			// A new factory is built for each call, and the Abort in finally releases it whether
			// the call returned or threw.
			ChannelFactory<IRegister> factory = new ChannelFactory<IRegister>(new BasicHttpBinding(), new EndpointAddress(url));
			try
			{
				GetLicenseKeyResponse response = factory.CreateChannel().GetLicenseKey(new GetLicenseKeyRequest { OrganizationId = _context.OrganizationId, OrganizationName = _context.OrganizationName, ProductName = _productName });
				return response == null ? null : response.LicenseKey;
			}
			catch (CommunicationException)
			{
				return null;
			}
			catch (TimeoutException)
			{
				return null;
			}
			finally
			{
				factory.Abort();
			}
		}

		public void SaveLicenseKey(string strKey)
		{
			// The key is saved under the name from ConfigEntityInfo. The first matching record is
			// updated, or a record is created when none exists.
			Entity setting = GetSetting(_configEntityInfo.NameFieldValue);
			if (setting == null)
			{
				setting = new Entity(_configEntityInfo.EntityName);
				setting[_configEntityInfo.NameField] = _configEntityInfo.NameFieldValue;
				setting[_configEntityInfo.ValueField] = strKey;
				_service.Create(setting);
				return;
			}
			// The update carries only the value field, so the record's other fields are left as
			// they are.
			Entity update = new Entity(setting.LogicalName, setting.Id);
			update[_configEntityInfo.ValueField] = strKey;
			_service.Update(update);
		}

		Entity GetSetting(string name)
		{
			QueryExpression query = new QueryExpression(_configEntityInfo.EntityName) { ColumnSet = new ColumnSet(_configEntityInfo.ValueField) };
			query.Criteria.AddCondition(_configEntityInfo.NameField, ConditionOperator.Equal, name);
			// When several records share a name, the first one returned wins.
			return _service.RetrieveMultiple(query).Entities.FirstOrDefault();
		}

		string GetSettingValue(string name)
		{
			Entity setting = GetSetting(name);
			return setting == null ? null : setting.GetAttributeValue<string>(_configEntityInfo.ValueField);
		}
	}
}
