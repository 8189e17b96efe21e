/*
 * Gives single, replaceable access to an admin utility SOAP proxy and fetches its usage text. The
 * `BAAServiceAdminUtil` proxy is created lazily on first use and kept for the instance's lifetime.
 * The constructor turns on pre-authentication, `ServerAddress` points the proxy at a host, and the
 * `GetHelp` overloads then send a usage request through it.
 */
namespace VelneTro.BRK.BESUserAdminClient
{
	public class AdminUtilWebService
	{
		private static AdminUtilWebService instance;
		public static AdminUtilWebService Instance
		{
			get
			{
				if (AdminUtilWebService.instance == null)
				{
					AdminUtilWebService.instance = new AdminUtilWebService();
				}

				return AdminUtilWebService.instance;
			}
			set
			{
				AdminUtilWebService.instance = value;
			}
		}

		private BAAServiceAdminUtil adminUtilWS;
		private BAAServiceAdminUtil AdminUtilWS
		{
			get
			{
				if (adminUtilWS == null)
				{
					adminUtilWS = new BAAServiceAdminUtil();
				}
				
				return adminUtilWS;
			}
		}

		/// <summary>
		/// If you want to create new instances of this, 
		/// use a mocked object instead; Don't add this behavior here.
		/// Use the factory.
		/// </summary>
		protected AdminUtilWebService()
		{
			// `PreAuthenticate` makes the proxy send its credentials with the first request
			// instead of waiting for an authentication challenge.
			this.AdminUtilWS.PreAuthenticate = true;
		}

		public virtual string ServerAddress
		{
			set
			{
				AdminUtilWS.Url = "https://" + value + "/baaws/admin/wsutil?wsdl";
			}
		}

		public virtual string GetHelp()
		{
			// An empty request asks for the general usage text.
			return AdminUtilWS.getAdminWSUsage(new getAdminWSUsage()).returnValue;
		}

		public virtual string GetHelp(string tag)
		{
			getAdminWSUsage usage = new getAdminWSUsage();
			// The tag narrows the usage text to one topic.
			usage.arg = tag;
			return AdminUtilWS.getAdminWSUsage(usage).returnValue;
		}
	}
}
