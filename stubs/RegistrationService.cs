// Stand-in for the registration service (the IRegister contract over basic HTTP): a listener on
// 127.0.0.1, on a free port, that refuses every call with a SOAP fault, as a licence server
// stand-in always does. Calls lists the SOAP action of each call it received.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

public sealed class RegistrationService : IDisposable
{
	const string Fault = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><s:Fault><faultcode>s:Client</faultcode><faultstring>No licence key is issued.</faultstring></s:Fault></s:Body></s:Envelope>";

	readonly HttpListener _listener = new HttpListener();

	public List<string> Calls { get; } = new List<string>();
	public string Url { get; }

	public RegistrationService()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		Url = "http://127.0.0.1:" + port + "/Register.svc";
		_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		_listener.Start();
		_listener.BeginGetContext(Answer, null);
	}

	void Answer(IAsyncResult result)
	{
		HttpListenerContext context;
		try
		{
			context = _listener.EndGetContext(result);
		}
		catch (Exception)
		{
			// The listener was closed.
			return;
		}
		_listener.BeginGetContext(Answer, null);
		lock (Calls) Calls.Add(context.Request.Headers["SOAPAction"]?.Trim('"'));
		byte[] body = Encoding.UTF8.GetBytes(Fault);
		context.Response.StatusCode = 500;
		context.Response.ContentType = "text/xml; charset=utf-8";
		context.Response.OutputStream.Write(body, 0, body.Length);
		context.Response.Close();
	}

	public void Dispose()
	{
		_listener.Close();
	}
}
