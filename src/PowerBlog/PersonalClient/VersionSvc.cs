//------------------------------------------------------------------------------
// Web service client of the version service, in the form wsdl.exe generates for a
// web reference whose URL behaviour is "Dynamic": the service address is read from
// the appSettings key "VersionServiceUrl" of the program's configuration file.
//------------------------------------------------------------------------------

namespace Galvirel.Applications.PowerBlog.PersonalClient.net.powerblog.services.version
{
	using System.Diagnostics;
	using System.Xml.Serialization;
	using System;
	using System.Web.Services.Protocols;
	using System.ComponentModel;
	using System.Web.Services;

	/// <summary>
	/// Client of the version web service (SOAP 1.1, document/literal).
	/// </summary>
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Web.Services.WebServiceBindingAttribute(Name="VersionSvcSoap", Namespace="http://services.blogclient.example/version/")]
	public class VersionSvc : System.Web.Services.Protocols.SoapHttpClientProtocol
	{
		/// <summary>
		/// Points the client at the address in the configuration file, or at the default one.
		/// </summary>
		public VersionSvc()
		{
			string urlSetting = System.Configuration.ConfigurationSettings.AppSettings["VersionServiceUrl"];
			if ((urlSetting != null))
			{
				this.Url = string.Concat(urlSetting, "");
			}
			else
			{
				this.Url = "http://127.0.0.1:8091/VersionSvc.asmx";
			}
		}

		/// <summary>
		/// Whether the given version is the current version of the product.
		/// </summary>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://services.blogclient.example/version/isCurrentVersion", RequestNamespace="http://services.blogclient.example/version/", ResponseNamespace="http://services.blogclient.example/version/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public bool isCurrentVersion(string productKey, string clientId, string version)
		{
			object[] results = this.Invoke("isCurrentVersion", new object[] {
						productKey,
						clientId,
						version});
			return ((bool)(results[0]));
		}

		/// <summary>
		/// The current version of the product, e.g. "2.1.0.0".
		/// </summary>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://services.blogclient.example/version/getCurrentVersion", RequestNamespace="http://services.blogclient.example/version/", ResponseNamespace="http://services.blogclient.example/version/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public string getCurrentVersion(string productKey, string clientId)
		{
			object[] results = this.Invoke("getCurrentVersion", new object[] {
						productKey,
						clientId});
			return ((string)(results[0]));
		}

		/// <summary>
		/// The address the current version is downloaded from.
		/// </summary>
		[System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://services.blogclient.example/version/getCurrentDownloadURL", RequestNamespace="http://services.blogclient.example/version/", ResponseNamespace="http://services.blogclient.example/version/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
		public string getCurrentDownloadURL(string productKey, string clientId)
		{
			object[] results = this.Invoke("getCurrentDownloadURL", new object[] {
						productKey,
						clientId});
			return ((string)(results[0]));
		}
	}
}
