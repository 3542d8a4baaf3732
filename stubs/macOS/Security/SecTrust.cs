// Stand-in for the macOS Security framework: SecTrust, SecTrustResult, holding only the members this program calls.
// A trust holds the server's certificate and evaluates its chain for real against the system's roots.
using System;
using System.Security.Cryptography.X509Certificates;

namespace Security
{
	public enum SecTrustResult
	{
		Invalid = 0,
		Proceed = 1,
		Unspecified = 4,
		RecoverableTrustFailure = 5,
	}

	public class SecTrust : IDisposable
	{
		readonly X509Certificate2 certificate;

		internal SecTrust (X509Certificate2 certificate)
		{
			this.certificate = certificate;
		}

		// Unspecified for a chain the system trusts by default, as macOS answers; RecoverableTrustFailure otherwise.
		public SecTrustResult Evaluate ()
		{
			if (certificate == null)
				return SecTrustResult.Invalid;
			using (var chain = new X509Chain ()) {
				chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
				return chain.Build (certificate) ? SecTrustResult.Unspecified : SecTrustResult.RecoverableTrustFailure;
			}
		}

		public void Dispose () { }
	}
}
