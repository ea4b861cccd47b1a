using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using Microsoft.Xrm.Sdk;

namespace TelriNia.Xrm.Common
{
	/// <summary>
	/// Base of the extensions that the hosting plug-in runs. The reply to the client is the
	/// extension itself, written as JSON.
	/// </summary>
	[DataContract]
	public abstract class POExtension
	{
		public abstract string Execute(string queryParametersJsonString, IServiceProvider pvdr, IOrganizationService svc);

		protected string ToJSONString()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				new DataContractJsonSerializer(GetType()).WriteObject(stream, this);
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}
	}
}
