/// <summary>
/// Defines the WCF client contract for a registration service with four operations: Retrieve,
/// Submit, Unsubscribe and GetLicenseKey. Each operation appears twice, once as a blocking call and
/// once returning a Task, and both forms share one SOAP Action and ReplyAction, so WCF treats them
/// as a single wire operation that a proxy may call either way. Each operation takes a request
/// message type and returns its own response message type.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[global::System.ServiceModel.ServiceContractAttribute(ConfigurationName = "IRegister")]
public interface IRegister
{
	
	/// <summary>
	/// The Action and ReplyAction strings must match what the service expects in SOAP headers, or
	/// dispatch fails.
	/// </summary>
	[global::System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IRegister/Retrieve", ReplyAction = "http://tempuri.org/IRegister/RetrieveResponse")]
	RetrieveResponse Retrieve(RetrieveRequest request);
	
	/// <summary>
	/// The async form must keep exactly the same Action as the blocking form, since WCF pairs the
	/// two by that value.
	/// </summary>
	[global::System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IRegister/Retrieve", ReplyAction = "http://tempuri.org/IRegister/RetrieveResponse")]
	global::System.Threading.Tasks.Task<RetrieveResponse> RetrieveAsync(RetrieveRequest request);
	
	[global::System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IRegister/Submit", ReplyAction = "http://tempuri.org/IRegister/SubmitResponse")]
	SubmitResponse Submit(SubmitRequest request);
	
	[global::System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IRegister/Submit", ReplyAction = "http://tempuri.org/IRegister/SubmitResponse")]
	global::System.Threading.Tasks.Task<SubmitResponse> SubmitAsync(SubmitRequest request);
	
	[global::System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IRegister/Unsubscribe", ReplyAction = "http://tempuri.org/IRegister/UnsubscribeResponse")]
	UnsubscribeResponse Unsubscribe(UnsubscribeRequest request);
	
	[global::System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IRegister/Unsubscribe", ReplyAction = "http://tempuri.org/IRegister/UnsubscribeResponse")]
	global::System.Threading.Tasks.Task<UnsubscribeResponse> UnsubscribeAsync(UnsubscribeRequest request);
	
	[global::System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IRegister/GetLicenseKey", ReplyAction = "http://tempuri.org/IRegister/GetLicenseKeyResponse")]
	GetLicenseKeyResponse GetLicenseKey(GetLicenseKeyRequest request);
	
	[global::System.ServiceModel.OperationContractAttribute(Action = "http://tempuri.org/IRegister/GetLicenseKey", ReplyAction = "http://tempuri.org/IRegister/GetLicenseKeyResponse")]
	global::System.Threading.Tasks.Task<GetLicenseKeyResponse> GetLicenseKeyAsync(GetLicenseKeyRequest request);
}
