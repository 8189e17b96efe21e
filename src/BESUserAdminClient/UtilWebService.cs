using VelneTro.BRK.BRKCommon;

namespace VelneTro.BRK.BESUserAdminClient
{
	/// <summary>
	/// Wraps the core utility SOAP service behind a replaceable singleton.
	/// </summary>
	public class UtilWebService
	{
		private static UtilWebService instance;
		public static UtilWebService Instance
		{
			get
			{
				if (UtilWebService.instance == null)
				{
					UtilWebService.instance = new UtilWebService();
				}

				return UtilWebService.instance;
			}
			set
			{
				UtilWebService.instance = value;
			}
		}

		private BAAServiceUtil baaUtilWS;
		private BAAServiceUtil BaaUtilWS
		{
			get
			{
				if (baaUtilWS == null)
				{
					baaUtilWS = new BAAServiceUtil();
				}
				
				return baaUtilWS;
			}
		}

		/// <summary>
		/// If you want to create new instances of this, 
		/// use a mocked object instead; Don't add this behavior here.
		/// Use the factory.
		/// </summary>
		protected UtilWebService()
		{
			this.BaaUtilWS.PreAuthenticate = true;
		}

		public virtual string ServerAddress
		{
			set
			{
				// Same host-only convention as the admin service, but under the core wsutil path.
				BaaUtilWS.Url = "https://" + value + "/baaws/core/wsutil?wsdl";
			}
		}

		/// <summary>
		/// Passes the request straight to the proxy; no local validation or caching.
		/// </summary>
		public virtual encodeUsernameResponse encodeUsername(encodeUsername encodeUsernameRequest)
		{
			return BaaUtilWS.encodeUsername(encodeUsernameRequest);
		}
	}
}
