using System;
using System.Security;

using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.PasswordManagers;
using Daldevel.RemoteDesktopManager.Business.Preset;
using Daldevel.RemoteDesktopManager.Business.SecretRepository;

using RestSharp;

namespace Daldevel.RemoteDesktopManager.Business
{
	[Serializable]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="https://tempuri.org/")]
	public enum PasswordQueryFormat
	{
		Exact,
		
		Regexp,
	}

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
	public delegate void GetPasswordCompletedEventHandler(object sender, GetPasswordCompletedEventArgs e);
	public delegate object FormatValueHandler(string value, string propertyName);

	delegate void RequestHandler(HttpBrowserLinkerRequest request, HttpBrowserLinkerResponse response, System.Security.Cryptography.Aes aes);
}
