using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Xunit;

/// <summary>
/// Each request goes through PowerMergeUIExtension.Execute in the stand-in organization, as the
/// start sends it.
/// </summary>
public class ExtensionTests
{
	const string Refusal = "No valid License Key found.";
	const string LoadDataPlugin = "{\"MethodName\":\"LoadDataPlugin\"}";
	const string ContactView = "<fetch><entity name='contact'><attribute name='emailaddress1'/><attribute name='lastname'/></entity></fetch>";

	static List<Entity> Logs(StandInHost host)
	{
		// Reads every record of the log entity with all columns.
		return host.Organization.GetOrganizationService().RetrieveMultiple(new QueryExpression("new_dedupemexceptionlogs") { ColumnSet = new ColumnSet(true) }).Entities.ToList();
	}

	[Fact]
	public void LoadDataPlugin_IsRefusedByTheRegistrationServiceAndLogged()
	{
		using StandInHost host = new StandInHost();

		// EndsWith rather than Equal, so the thrown message may carry a prefix before the refusal
		// text.
		Assert.EndsWith(Refusal, Assert.ThrowsAny<Exception>(() => host.Send(LoadDataPlugin)).Message);
		// The action follows the default WCF namespace for the IRegister contract, and the list
		// shows exactly one GetLicenseKey call.
		Assert.Equal(new[] { "http://tempuri.org/IRegister/GetLicenseKey" }, host.Registration.Calls);
		Entity log = Assert.Single(Logs(host));
		// The record is at Error although no New_LogLevel setting exists, which is the logger's
		// fallback level.
		Assert.Equal("Error", log["new_loglevel"]);
		Assert.EndsWith(Refusal, (string)log["new_exceptionmessage"]);
	}

	[Fact]
	public void LoadDataPlugin_StoredKeyDoesNotPassWhileTheServiceRefuses()
	{
		using StandInHost host = new StandInHost();
		// A stored key is not enough, because without a key from the service the registration is
		// not confirmed.
		host.SetSetting("New_LicenseKey", "stored-key");

		Assert.EndsWith(Refusal, Assert.ThrowsAny<Exception>(() => host.Send(LoadDataPlugin)).Message);
		Assert.Single(host.Registration.Calls);
	}

	[Fact]
	public void LoadDataPlugin_WithoutRegistrationUrl_RefusesWithoutACall()
	{
		using StandInHost host = new StandInHost();
		IOrganizationService service = host.Organization.GetOrganizationService();
		// Single holds because the host's constructor creates only the New_RegistrationUrl
		// setting; deleting it leaves the URL lookup empty.
		Entity url = service.RetrieveMultiple(new QueryExpression("new_dedupemSystemSetting")).Entities.Single();
		service.Delete(url.LogicalName, url.Id);

		Assert.EndsWith(Refusal, Assert.ThrowsAny<Exception>(() => host.Send(LoadDataPlugin)).Message);
		Assert.Empty(host.Registration.Calls);
	}

	[Fact]
	public void BlankPayload_IsRefusedBeforeAnythingIsLogged()
	{
		using StandInHost host = new StandInHost();

		Assert.EndsWith("No search term was found.", Assert.ThrowsAny<Exception>(() => host.Send("  ")).Message);
		// Unlike the licence refusal, this refusal leaves no log record.
		Assert.Empty(Logs(host));
	}

	[Fact]
	public void UnknownMethodName_RepliesWithoutSuccess()
	{
		using StandInHost host = new StandInHost();

		// An unknown MethodName does not throw; the reply is JSON with Success false.
		Assert.False(JsonDocument.Parse(host.Send("{\"MethodName\":\"Unknown\"}")).RootElement.GetProperty("Success").GetBoolean());
	}

	[Theory]
	[InlineData("contact", "emailaddress1,firstname,lastname,name", true, true, true, false)]
	[InlineData("account", "name", false, false, false, true)]
	[InlineData("account", "firstname,parentaccountid", false, false, false, true)]
	public void GetRecordsCountForNextPrev_TakesTheCriteriaFromTheViewAndPagesItsActiveRecords(string entityName, string columns, bool email, bool firstName, bool lastName, bool accountName)
	{
		using StandInHost host = new StandInHost();
		// Example: "a,b" gives <attribute name='a'/><attribute name='b'/>.
		string attributes = string.Concat(columns.Split(',').Select(column => "<attribute name='" + column + "'/>"));
		string view = "<fetch><entity name='" + entityName + "'>" + attributes + "</entity></fetch>";

		// The FetchXML is put into the JSON unescaped, which works only because it uses single
		// quotes.
		JsonElement reply = JsonDocument.Parse(host.Send("{\"MethodName\":\"GetRecordsCountForNextPrev\",\"EntityName\":\"" + entityName + "\",\"FetchXML\":\"" + view + "\"}")).RootElement;

		foreach (var (criterion, expected) in new[] { ("Email", email), ("FirstName", firstName), ("LastName", lastName), ("AccountName", accountName) })
		{
			// Each criterion must be both enabled and checked, or neither.
			Assert.Equal(expected, reply.GetProperty("Is" + criterion + "Enabled").GetBoolean());
			Assert.Equal(expected, reply.GetProperty("Is" + criterion + "Checked").GetBoolean());
		}
		XElement fetch = XElement.Parse(reply.GetProperty("FetchXml").GetString());
		// The returned fetch asks for page 1, with count equal to the reply's BatchSize.
		Assert.Equal("1", (string)fetch.Attribute("page"));
		Assert.Equal(reply.GetProperty("BatchSize").GetInt32().ToString(), (string)fetch.Attribute("count"));
		// Exactly one condition, statecode eq 0, so only active records are paged.
		XElement condition = fetch.Descendants("condition").Single();
		Assert.Equal(new[] { "statecode", "eq", "0" }, new[] { (string)condition.Attribute("attribute"), (string)condition.Attribute("operator"), (string)condition.Attribute("value") });
	}

	[Fact]
	public void GetRecordsCountForNextPrev_KeepsAnOrViewToActiveRecords()
	{
		using StandInHost host = new StandInHost();
		IOrganizationService service = host.Organization.GetOrganizationService();
		// Creates two Smith contacts, one active (0) and one inactive (1); statecode is set by an
		// update after the create.
		foreach (int state in new[] { 0, 1 })
		{
			Entity contact = new Entity("contact");
			contact["lastname"] = "Smith";
			contact.Id = service.Create(contact);
			contact["statecode"] = new OptionSetValue(state);
			service.Update(contact);
		}
		string view = "<fetch><entity name='contact'><attribute name='lastname'/><filter type='or'><condition attribute='lastname' operator='eq' value='Smith'/><condition attribute='firstname' operator='eq' value='Ann'/></filter></entity></fetch>";

		JsonElement reply = JsonDocument.Parse(host.Send("{\"MethodName\":\"GetRecordsCountForNextPrev\",\"EntityName\":\"contact\",\"FetchXML\":\"" + view + "\"}")).RootElement;

		// Only the active Smith may come back; if the statecode condition were just another branch
		// of the or filter, the inactive one would match too.
		Entity found = Assert.Single(service.RetrieveMultiple(new FetchExpression(reply.GetProperty("FetchXml").GetString())).Entities);
		Assert.Equal(0, service.Retrieve("contact", found.Id, new ColumnSet("statecode")).GetAttributeValue<OptionSetValue>("statecode").Value);
	}

	[Fact]
	public void PowerMergeNew_CountsThroughItsOwnBranch()
	{
		using StandInHost host = new StandInHost();

		// The PowerMergeNew prefix before the JSON selects its own branch, and the test checks
		// only that the thrown message contains the expected text.
		Assert.Contains("Hidden string 2105", Assert.ThrowsAny<Exception>(() => host.Send("PowerMergeNew{\"EntityName\":\"contact\",\"FetchXML\":\"" + ContactView + "\",\"IsEmailChecked\":true}")).Message);
	}

	[Fact]
	public void PowerMerge_PreviousPageRecordsStayWithTheirRequest()
	{
		using StandInHost host = new StandInHost();
		// Record.Exception swallows whatever this call throws; only its effect on the next request
		// matters.
		Record.Exception(() => host.Send("PowerMerge{\"EntityName\":\"contact\",\"FetchXML\":\"" + ContactView + "\",\"PreviousPageRecords\":[{\"Primary_Id\":\"" + Guid.NewGuid() + "\",\"EntityName\":\"contact\"}]}"));

		JsonElement reply = JsonDocument.Parse(host.Send("{\"MethodName\":\"GetRecordsCountForNextPrev\",\"EntityName\":\"contact\",\"FetchXML\":\"" + ContactView + "\"}")).RootElement;

		// The page records sent with the first request must not show up in the reply to a later,
		// separate request.
		Assert.Equal(0, reply.GetProperty("PrevPageRecords").GetArrayLength());
	}

	[Theory]
	[InlineData("Info", true)]
	[InlineData(null, false)]
	public void RetrieveMergeAll_LogsTheClientErrorAsInfoOnlyWhenTheLevelAllows(string level, bool logged)
	{
		using StandInHost host = new StandInHost();
		if (level != null) host.SetSetting("New_LogLevel", level);

		Record.Exception(() => host.Send("{\"MethodName\":\"RetrieveMergeAll\",\"EntityName\":\"contact\",\"FetchXML\":\"" + ContactView + "\",\"ExpError\":\"client failed\"}"));

		// Both the level and the exact message are matched, so other records the call writes don't
		// affect the result.
		Assert.Equal(logged, Logs(host).Any(log => (string)log["new_loglevel"] == "Info" && (string)log["new_exceptionmessage"] == "client failed"));
	}
}
