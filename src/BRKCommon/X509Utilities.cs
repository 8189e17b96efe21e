using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace VelneTro.BRK.BRKCommon
{
	/// <summary>
	/// Server certificate checks for the web service calls.
	/// </summary>
	internal static class X509Utilities
	{
		private static string[] excludedHosts = new string[0];

		/// <summary>
		/// Host names separated by commas or semicolons whose certificates are not checked; null
		/// or empty excludes none.
		/// </summary>
		public static void SetExcludedHosts(string hosts)
		{
			excludedHosts = (hosts == null) ? new string[0] : hosts.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>
		/// Accepts a certificate without errors, any certificate of an excluded host, and a chain
		/// whose only fault is an untrusted root, as with a self-signed or private CA certificate.
		/// </summary>
		public static bool ValidateCertIgnoreUntrustedRoot(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			if (sslPolicyErrors == SslPolicyErrors.None)
			{
				return true;
			}

			HttpWebRequest request = sender as HttpWebRequest;
			if (request != null)
			{
				foreach (string host in excludedHosts)
				{
					if (host.Trim().Equals(request.RequestUri.Host, StringComparison.OrdinalIgnoreCase))
					{
						Logger.Debug("Certificate validation skipped for excluded host {0}.", host);
						return true;
					}
				}
			}

			if (sslPolicyErrors != SslPolicyErrors.RemoteCertificateChainErrors || chain == null)
			{
				Logger.Error("Server certificate refused: {0}", sslPolicyErrors);
				return false;
			}

			foreach (X509ChainStatus status in chain.ChainStatus)
			{
				if (status.Status != X509ChainStatusFlags.UntrustedRoot)
				{
					Logger.Error("Server certificate refused: {0}", status.StatusInformation);
					return false;
				}
			}
			return true;
		}
	}
}
