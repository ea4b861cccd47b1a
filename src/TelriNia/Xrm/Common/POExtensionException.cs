using System;

namespace TelriNia.Xrm.Common
{
	/// <summary>
	/// A request that an extension refuses; the message is meant for the client.
	/// </summary>
	public class POExtensionException : Exception
	{
		public POExtensionException(string message) : base(message)
		{
		}
	}
}
