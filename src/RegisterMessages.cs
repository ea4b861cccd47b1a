/// <summary>
/// The messages of the registration service's contract, IRegister. Only the GetLicenseKey pair
/// carries members: the organization and product a key is asked for, and the key.
/// </summary>
public class RetrieveRequest
{
}

public class RetrieveResponse
{
}

public class SubmitRequest
{
}

public class SubmitResponse
{
}

public class UnsubscribeRequest
{
}

public class UnsubscribeResponse
{
}

public class GetLicenseKeyRequest
{
	public global::System.Guid OrganizationId { get; set; }

	public string OrganizationName { get; set; }

	public string ProductName { get; set; }
}

public class GetLicenseKeyResponse
{
	public string LicenseKey { get; set; }
}
