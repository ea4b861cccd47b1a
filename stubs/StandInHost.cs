// Stand-in for the Dynamics CRM organization that hosts the extension: an in-memory organization
// (FakeXrmEasy) with the metadata of contact and account, and the registration service stand-in
// that New_RegistrationUrl points at. Send does the host's part: it hands a payload to the
// extension with the organization's service provider and service.
using System;
using System.Linq;
using FakeXrmEasy.Abstractions;
using FakeXrmEasy.Abstractions.Enums;
using FakeXrmEasy.Abstractions.FakeMessageExecutors;
using FakeXrmEasy.Extensions;
using FakeXrmEasy.FakeMessageExecutors;
using FakeXrmEasy.Middleware;
using FakeXrmEasy.Middleware.Crud;
using FakeXrmEasy.Middleware.Messages;
using FakeXrmEasy.Plugins;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using TelriNia.Xrm.Common.PowerMergeExtension;

public sealed class StandInHost : IDisposable
{
	public IXrmFakedContext Organization { get; }
	public RegistrationService Registration { get; } = new RegistrationService();

	public StandInHost()
	{
		Organization = MiddlewareBuilder.New()
			.AddCrud()
			.AddFakeMessageExecutors(typeof(RetrieveEntityRequestExecutor).Assembly)
			.AddGenericFakeMessageExecutor("RetrieveEntity", new RetrieveEntityExecutor())
			.UseCrud()
			.UseMessages()
			.SetLicense(FakeXrmEasyLicense.RPL_1_5)
			.Build();
		// Only contact and account exist here, each with the few attributes listed plus its id and
		// statecode; a real organization has many more entities and fields.
		Organization.InitializeMetadata(new[]
		{
			Entity("contact", Attribute(new StringAttributeMetadata(), "firstname"), Attribute(new StringAttributeMetadata(), "lastname"),
				Attribute(new StringAttributeMetadata(), "emailaddress1"), Attribute(new LookupAttributeMetadata(), "parentcustomerid")),
			Entity("account", Attribute(new StringAttributeMetadata(), "name"), Attribute(new StringAttributeMetadata(), "emailaddress1"),
				Attribute(new LookupAttributeMetadata(), "parentaccountid"))
		});
		SetSetting("New_RegistrationUrl", Registration.Url);
	}

	public void SetSetting(string name, string value)
	{
		Entity setting = new Entity("new_dedupemSystemSetting");
		setting["new_name"] = name;
		setting["new_value"] = value;
		Organization.GetOrganizationService().Create(setting);
	}

	public string Send(string payload)
	{
		IServiceProvider serviceProvider = Organization.GetPluginContextProperties().GetServiceProvider(Organization.GetDefaultPluginContext());
		return new PowerMergeUIExtension().Execute(payload, serviceProvider, Organization.GetOrganizationService());
	}

	public void Dispose()
	{
		Registration.Dispose();
	}

	static EntityMetadata Entity(string logicalName, params AttributeMetadata[] attributes)
	{
		EntityMetadata metadata = new EntityMetadata { LogicalName = logicalName };
		metadata.SetSealedPropertyValue("PrimaryIdAttribute", logicalName + "id");
		AttributeMetadata primaryId = Attribute(new UniqueIdentifierAttributeMetadata(), logicalName + "id");
		primaryId.SetSealedPropertyValue("IsPrimaryId", true);
		primaryId.SetSealedPropertyValue("IsValidForUpdate", false);
		AttributeMetadata stateCode = Attribute(new StateAttributeMetadata(), "statecode");
		stateCode.SetSealedPropertyValue("IsValidForUpdate", false);
		metadata.SetAttributeCollection(new[] { primaryId, stateCode }.Concat(attributes));
		return metadata;
	}

	static AttributeMetadata Attribute(AttributeMetadata attribute, string logicalName)
	{
		attribute.LogicalName = logicalName;
		// Display labels are the logical names in language 1033, where a real organization shows
		// labels such as "First Name".
		attribute.DisplayName = new Label(logicalName, 1033);
		attribute.SetSealedPropertyValue("IsValidForUpdate", true);
		attribute.SetSealedPropertyValue("IsPrimaryId", false);
		return attribute;
	}

	/// <summary>
	/// FakeXrmEasy serves only the typed RetrieveEntityRequest; this hands a request sent by the
	/// name "RetrieveEntity" on to it.
	/// </summary>
	sealed class RetrieveEntityExecutor : IGenericFakeMessageExecutor
	{
		public bool CanExecute(OrganizationRequest request) { return request.RequestName == GetRequestName(); }
		public string GetRequestName() { return "RetrieveEntity"; }
		public Type GetResponsibleRequestType() { return typeof(OrganizationRequest); }

		public OrganizationResponse Execute(OrganizationRequest request, IXrmFakedContext ctx)
		{
			return new RetrieveEntityRequestExecutor().Execute(new RetrieveEntityRequest { Parameters = request.Parameters }, ctx);
		}
	}
}
