// Stand-in for the maker's updater library (appupdatercommon.utilities): checks the Authenticode
// signature of a file with what Mono ships (X509Certificate.CreateFromSignedFile and Mono.Security's
// Authenticode and PKCS#7 classes), and looks certificates up in the machine's certificate stores.
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Mono.Security;
using Mono.Security.Authenticode;

namespace appupdatercommon.utilities
{
	public static class ContentValidationUtility
	{
		/// <summary>
		/// The certificate of the file's Authenticode signer, null when the file is not signed.
		/// </summary>
		public static X509Certificate2 LoadCertificateFromSignedFile(string fileName)
		{
			try
			{
				return new X509Certificate2(X509Certificate.CreateFromSignedFile(fileName));
			}
			catch (CryptographicException)
			{
				return null;
			}
		}

		/// <summary>
		/// True only when the file's Authenticode signature matches the file as it is: the file's
		/// hash is the one signed, the signed attributes hold the digest of the signed content,
		/// and the signer's key signed those attributes. (Mono's deformatter checks the second, and
		/// hands out the signer even when the last fails.)
		/// </summary>
		public static bool VerifyCertificateOnFile(string fileName)
		{
			var signature = new AuthenticodeDeformatter(fileName);
			var signer = signature.SigningCertificate;
			var hashName = signature.Hash == null ? null : HashNameOfLength(signature.Hash.Length);
			var key = signer == null ? null : signer.RSA as RSACryptoServiceProvider;
			if (key == null || hashName == null || !new FileHash().Of(fileName, hashName).SequenceEqual(signature.Hash))
			{
				return false;
			}
			var signerInfo = new PKCS7.SignedData(new PKCS7.ContentInfo(signature.Signature).Content).SignerInfo;
			var attributes = new ASN1(0x31);
			foreach (ASN1 attribute in signerInfo.AuthenticatedAttributes)
			{
				attributes.Add(attribute);
			}
			using (var hash = HashAlgorithm.Create(hashName))
			{
				return key.VerifyHash(hash.ComputeHash(attributes.GetBytes()), CryptoConfig.MapNameToOID(hashName), signerInfo.Signature);
			}
		}

		/// <summary>
		/// True only when the certificate is in the store storeName of storeLocation.
		/// </summary>
		public static bool FindCertificateInStore(string storeName, StoreLocation storeLocation, X509Certificate2 certificate)
		{
			using (var store = new X509Store(storeName, storeLocation))
			{
				try
				{
					store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
				}
				catch (CryptographicException)
				{
					return false;
				}
				return store.Certificates.Cast<X509Certificate2>().Any(c => c.RawData.SequenceEqual(certificate.RawData));
			}
		}

		/// <summary>
		/// The signed file hash's algorithm, known by its length as Mono's deformatter knows it.
		/// </summary>
		static string HashNameOfLength(int length)
		{
			switch (length)
			{
				case 16: return "MD5";
				case 20: return "SHA1";
				case 32: return "SHA256";
				case 48: return "SHA384";
				case 64: return "SHA512";
				default: return null;
			}
		}

		/// <summary>
		/// The Authenticode hash of a file: of all of it but its checksum and signature.
		/// </summary>
		sealed class FileHash : AuthenticodeBase
		{
			public byte[] Of(string fileName, string hashName)
			{
				return HashFile(fileName, hashName);
			}
		}
	}
}
