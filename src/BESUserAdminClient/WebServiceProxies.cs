/*
 * SOAP 1.1 client proxies for three server services, each with one method. Each method hands its
 * single argument to SoapHttpClientProtocol.Invoke under the operation name and casts the first
 * returned object to the response type. The remaining classes are the XML message types that those
 * calls serialize and read back, all bound to the namespace in BAAServiceNamespace.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace VelneTro.BRK.BESUserAdminClient
{
	/// <summary>
	/// Client proxies of the server's SOAP services (document/literal, SOAP 1.1) and their message
	/// types, in the form that wsdl.exe gives them. Every service uses the one XML namespace.
	/// </summary>
	internal static class BAAServiceNamespace
	{
		/// <summary>
		/// Every binding and XmlType uses this value, so it must match the server's namespace
		/// exactly or the serializer will not match the elements.
		/// </summary>
		public const string Value = "http://ws.baa.example.com/";
	}

	[DebuggerStepThrough()]
	[DesignerCategory("code")]
	[WebServiceBinding(Name = "BAAServiceAdminSoapBinding", Namespace = BAAServiceNamespace.Value)]
	public partial class BAAServiceAdmin : SoapHttpClientProtocol
	{
		/// <summary>
		/// An empty SOAPAction is sent. With Bare style the parameter itself is the body element
		/// rather than being wrapped in an element named after the method.
		/// </summary>
		[SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
		[return: XmlElement("executeCmdResponse", Namespace = BAAServiceNamespace.Value)]
		public executeCmdResponse executeCmd([XmlArray("executeCmd", Namespace = BAAServiceNamespace.Value)] [XmlArrayItem("arguments", IsNullable = false)] string[] arguments)
		{
			object[] results = this.Invoke("executeCmd", new object[] { arguments });
			// Invoke returns the response body as the first array element.
			return ((executeCmdResponse)(results[0]));
		}
	}

	[DebuggerStepThrough()]
	[DesignerCategory("code")]
	[WebServiceBinding(Name = "BAAServiceAdminUtilSoapBinding", Namespace = BAAServiceNamespace.Value)]
	public partial class BAAServiceAdminUtil : SoapHttpClientProtocol
	{
		[SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
		[return: XmlElement("getAdminWSUsageResponse", Namespace = BAAServiceNamespace.Value)]
		public getAdminWSUsageResponse getAdminWSUsage([XmlElement("getAdminWSUsage", Namespace = BAAServiceNamespace.Value)] getAdminWSUsage getAdminWSUsage1)
		{
			object[] results = this.Invoke("getAdminWSUsage", new object[] { getAdminWSUsage1 });
			return ((getAdminWSUsageResponse)(results[0]));
		}
	}

	[DebuggerStepThrough()]
	[DesignerCategory("code")]
	[WebServiceBinding(Name = "BAAServiceUtilSoapBinding", Namespace = BAAServiceNamespace.Value)]
	public partial class BAAServiceUtil : SoapHttpClientProtocol
	{
		[SoapDocumentMethod("", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
		[return: XmlElement("encodeUsernameResponse", Namespace = BAAServiceNamespace.Value)]
		public encodeUsernameResponse encodeUsername([XmlElement("encodeUsername", Namespace = BAAServiceNamespace.Value)] encodeUsername encodeUsername1)
		{
			object[] results = this.Invoke("encodeUsername", new object[] { encodeUsername1 });
			return ((encodeUsernameResponse)(results[0]));
		}
	}

	[XmlType(Namespace = BAAServiceNamespace.Value)]
	public partial class getAdminWSUsage
	{
		public string arg;
	}

	[XmlType(Namespace = BAAServiceNamespace.Value)]
	public partial class getAdminWSUsageResponse
	{
		public string returnValue;
	}

	[XmlType(Namespace = BAAServiceNamespace.Value)]
	public partial class executeCmdResponse
	{
		public ExecuteCmdResult returnValue;
	}

	[XmlType(Namespace = BAAServiceNamespace.Value)]
	public partial class ExecuteCmdResult
	{
		public ExecuteCmdReturnStatus executeCmdReturnStatus;
		public string headerData;
		public string resultData;
	}

	[XmlType(Namespace = BAAServiceNamespace.Value)]
	public partial class ExecuteCmdReturnStatus
	{
		/// <summary>
		/// On reading, the serializer sets codeSpecified only when a code element arrives.
		/// Otherwise code stays at its default, success, so callers must check codeSpecified before
		/// trusting it.
		/// </summary>
		public ExecuteCmdReturnStatusEnumType code;
		[XmlIgnore()]
		public bool codeSpecified;
		public string message;
	}

	[XmlType(Namespace = BAAServiceNamespace.Value)]
	public enum ExecuteCmdReturnStatusEnumType
	{
		/// <summary>
		/// Member names are the XML text values, so renaming one changes what is sent and matched.
		/// </summary>
		success,
		failure,
	}

	[XmlType(Namespace = BAAServiceNamespace.Value)]
	public partial class encodeUsername
	{
		public string username;
		public ExternalAuthenticatorTypesEnum type;
		public string domain;
		/// <summary>
		/// As an int with no Specified field, identifier is always serialized, 0 included.
		/// </summary>
		public int identifier;
		public string credentialType;
	}

	[XmlType(Namespace = BAAServiceNamespace.Value)]
	public partial class encodeUsernameResponse
	{
		public string returnValue;
	}

	[XmlType(Namespace = BAAServiceNamespace.Value)]
	public partial class ExternalAuthenticatorTypesEnum
	{
		/// <summary>
		/// The @ lets the keyword serve as the field name; the element is named enum.
		/// </summary>
		public ExternalAuthenticatorTypesEnumType @enum;
		/// <summary>
		/// enumSpecified must be set to true before sending, or the enum element is left out.
		/// </summary>
		[XmlIgnore()]
		public bool enumSpecified;
	}

	[XmlType(Namespace = BAAServiceNamespace.Value)]
	public enum ExternalAuthenticatorTypesEnumType
	{
		/// <summary>
		/// external is the only value this type can carry.
		/// </summary>
		external,
	}
}
