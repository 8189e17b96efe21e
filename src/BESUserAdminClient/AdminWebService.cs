using System.Net;
using VelneTro.BRK.BRKCommon;

namespace VelneTro.BRK.BESUserAdminClient
{
	/// <summary>
	/// Wraps the admin SOAP service; one shared proxy carries the URL, credentials and timeout for
	/// every command.
	/// </summary>
	public class AdminWebService
	{
		private static AdminWebService instance;
		public static AdminWebService Instance
		{
			get
			{
				if (AdminWebService.instance == null)
				{
					AdminWebService.instance = new AdminWebService();
				}

				return AdminWebService.instance;
			}
			set
			{
				AdminWebService.instance = value;
			}
		}
		private BAAServiceAdmin adminWS;
		private BAAServiceAdmin AdminWS
		{
			get
			{
				if (adminWS == null)
				{
					adminWS = new BAAServiceAdmin();
				}
				
				return adminWS;
			}
		}

		protected AdminWebService()
		{
			// Sends credentials with the first request instead of waiting for an authentication
			// challenge.
			this.AdminWS.PreAuthenticate = true;
		}

		public virtual string ServerAddress
		{
			set
			{
				AdminWS.Url = "https://" + value + "/baaws/admin/ws?wsdl";
			}
		}

		/// <summary>
		/// Applies to every later ExecuteCommand on this shared proxy until replaced.
		/// </summary>
		public virtual void SetCredentials(string encodedUser, string password)
		{
			AdminWS.Credentials = new NetworkCredential(encodedUser, password);
		}

		public virtual executeCmdResponse ExecuteCommand(string[] arguments)
		{
			return AdminWS.executeCmd(arguments);
		}

		/// <summary>
		/// Sets the timeout value for the web service connection. 
		/// </summary>
		/// <remarks>
		/// The web service is shared for all command executions in the 
		/// file included	application so that the timeout setting cannot
		/// differ between commands. 
		/// </remarks>
		/// <param name="time">New web service connection timeout in milliseconds</param>
		public virtual void SetWSTimeout(int time)
		{
			this.AdminWS.Timeout = time;
		}
	}
}
