/*
 * Issues and verifies signed license files. SignAndSaveLicense stamps an unsigned LicenseInfo file
 * with a fresh id and UTC issue time, embeds an enveloped XML signature made with a certificate's
 * RSA private key, and writes the public key out. LoadLicense checks that single signature against
 * a given public key, then deserializes the fields and range-checks them. CreateDefaultLicense
 * builds an unsigned trial license in memory.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace MisaLio.Server.Licensing
{
	internal class LicenseManager
	{
		/// <summary>
		/// SignAndSaveLicense writes the public key to a literal equal to PublicKeyFilePath rather
		/// than to this constant.
		/// </summary>
		public const string LicenseFilePath = "MisaLio.License.xml";
		public const string PublicKeyFilePath = "MisaLio.PublicKey.xml";
		public const string PublicKeyXml = "<RSAKeyValue><Modulus>yPaafKg/0nqFamEPTb5hO2CwVT7X96F/ZjKBoW6tO9yRdYur06CmHlJVClvVqIuccAKkABdxv71cHGoGFBq7NcKeS6dvzrYZzWsYfYT/dHSThfRiaE8uf8AcR9dfvSlOR8SUWCzk+kqABaTrzeHhh58U8rFJeKdoq849VjItyf42+YgCHo+RCFlwWFz2YpQ3isjPH6zvJ82FK/hAfherROOEorakiXOnr2HeW5jPj2WpmLJaVYzRkh4ly4CSvatIR+SaJLkB1sIm10nqV/do4j1fL7pdbuR56+q/5HD+dmVINRoo+tUZTeh9tDrJjUTS3nHjb6gHPGuuFFXwzlJ9VQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
		public const string DefaultProductName = "MisaLio Framework";
		public const string TrialNotice = "For trial and educational use only";
		public const string NoneLabel = "None";
		/// <summary>
		/// These limits and labels equal the literals in CreateDefaultLicense, which does not
		/// reference them, so keep both in step.
		/// </summary>
		public const int MaxLiveDataPoints = 999;
		public const int MaxHistoricalDataPoints = 9;
		public const int MaxAlarms = 9;
		public const int MaxWebClients = 1;
		/// <summary>
		/// Matches the issue-time format in SignAndSaveLicense and the parse in
		/// LicenseInfo.GetExpiryDate.
		/// </summary>
		public const string ExpiryDateFormat = "yyyy-MM-dd HH:mm:ss";
		public const string MaxExpiryDate = "2100-01-01 00:00:00";

		#region Utility methods

		/// <summary>
		/// A non-null value of any type other than string, int, DateTime or Guid throws as
		/// unsupported, and so does a null string, since it fails every type test. For example, int
		/// 0 or an all-space string throws ArgumentException.
		/// </summary>
		private static void ValidateValue(object value, string name)
		{
			var s = value as string;
			if (s != null)
			{
				if (s.Trim().Length == 0 || s.Trim().Length > 1024)
					throw new ArgumentException(string.Format("The value for {0} is unreasonable ({1}).", name, value));
				return;
			}

			if (value is int)
			{
				if ((int) value <= 0)
					throw new ArgumentException(string.Format("The value for {0} is unreasonable ({1}).", name, value));
				return;
			}

			if (value is DateTime)
			{
				if ((DateTime) value < new DateTime(2013, 1, 1) || (DateTime) value > new DateTime(2100, 1, 1))
					throw new ArgumentException(string.Format("The value for {0} is unreasonable ({1}).", name, value));
				return;
			}

			if (value is Guid)
			{
				if ((Guid) value == Guid.Empty)
					throw new ArgumentException(string.Format("The value for {0} is unreasonable ({1}).", name, value));
				return;
			}

			throw new ArgumentException("Unsupported value: " + value);
		}

		public static void SaveLicense(LicenseInfo info, string licenseFileName)
		{
			var settings = new XmlWriterSettings
			               	{
			               		Indent = true,
			               		Encoding = new UTF8Encoding(false),
			               		ConformanceLevel = ConformanceLevel.Document
			               	};

			using (XmlWriter writer = XmlWriter.Create(licenseFileName, settings))
			{
				var serializer = new XmlSerializer(typeof (LicenseInfo));
				serializer.Serialize(writer, info);
			}
		}

		public static void SignAndSaveLicense(string licenseInfoFile, string certFilePath, string certPassphrase)
		{
			var serializer = new XmlSerializer(typeof (LicenseInfo));
			LicenseInfo x;
			using (var r = XmlReader.Create(licenseInfoFile))
				x = (LicenseInfo) serializer.Deserialize(r);

			// set license id and issue date
			x.LicenseId = Guid.NewGuid();
			// The id and issue time are set before signing because any later edit to the file
			// would make LoadLicense's signature check fail.
			x.IssueDate = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");

			// rewrite the file
			SaveLicense(x, licenseInfoFile);

			// construct the RSA for key pair
			var cert = new X509Certificate2(certFilePath, certPassphrase);
			// The cast throws InvalidCastException if the certificate's private key is not an
			// RSACryptoServiceProvider.
			var RSAprivateKey = (RSACryptoServiceProvider) cert.PrivateKey;

			var signedFile = new XmlDocument();
			signedFile.Load(licenseInfoFile);

			var signedXml = new SignedXml(signedFile);
			signedXml.SigningKey = RSAprivateKey;

			var reference = new Reference();
			// An empty Uri covers the whole document, and the enveloped transform leaves the
			// Signature element out of the digest, so appending it afterwards keeps the digest
			// valid.
			reference.Uri = "";

			var env = new XmlDsigEnvelopedSignatureTransform();
			reference.AddTransform(env);

			signedXml.AddReference(reference);
			signedXml.ComputeSignature();

			var xmlDigitalSignature = signedXml.GetXml();
			// Appending under the root puts the Signature where LoadLicense's tag-name search
			// finds it.
			signedFile.DocumentElement.AppendChild(signedFile.ImportNode(xmlDigitalSignature, true));

			var settings = new XmlWriterSettings
			               	{
			               		Indent = true,
			               		Encoding = new UTF8Encoding(false),
			               		ConformanceLevel = ConformanceLevel.Document
			               	};

			using (var writer = XmlWriter.Create(licenseInfoFile, settings))
			{
				signedFile.WriteTo(writer);
			}

			// save the public key to the xml file
			string publicKey = cert.PublicKey.Key.ToXmlString(false);
			// Written to the working directory, wherever the license file lives.
			using (var f = new StreamWriter("MisaLio.PublicKey.xml"))
				f.Write(publicKey);
		}

		public static LicenseInfo CreateDefaultLicense()
		{
			var info = new LicenseInfo();

			info.ProductName = "MisaLio Framework";
			info.LicenseeName = "None";
			// ValidateValue rejects an empty LicenseId, so this license cannot pass LoadLicense's
			// checks.
			info.LicenseId = Guid.Empty;
			info.LicenseeContact = "For trial and educational use only";
			info.ExpiryDate = "2100-01-01 00:00:00";

			info.LiveDataPoints = 999;
			info.HistoricalDataPoints = 9;
			info.Alarms = 9;
			info.WebClients = 1;

			info.AlarmNotification = false;
			info.IsTrial = true;

			return info;
		}

		/// <summary>
		/// A file that is missing, unparsable or unverifiable raises CryptographicException, while
		/// implausible field values raise ArgumentException from ValidateValue.
		/// </summary>
		public static LicenseInfo LoadLicense(string licenseFileName, string publicKeyXml)
		{
			// The key is parsed before the file check, so a malformed key throws first.
			var RSAalg = new RSACryptoServiceProvider();
			RSAalg.FromXmlString(publicKeyXml);

			if (!File.Exists(licenseFileName))
				throw new CryptographicException("The license file is missing.");

			var licenseXml = new XmlDocument();
			// A null resolver stops the loader from fetching external DTDs or entities.
			licenseXml.XmlResolver = null;
			try
			{
				licenseXml.Load(licenseFileName);
			}
			catch (XmlException e)
			{
				throw new CryptographicException("Unable to load the license file:\n" + e.Message);
			}

			XmlNodeList nodeList = licenseXml.GetElementsByTagName("Signature");
			// The file is accepted only with exactly one Signature element.
			if (nodeList.Count <= 0)
				throw new CryptographicException("Could not find the signature in the license file.");

			if (nodeList.Count >= 2)
				throw new CryptographicException("Found multiple signature in the license file. Cannot validate.");

			var signed = new SignedXml(licenseXml);
			signed.LoadXml((XmlElement) nodeList[0]);

			if (!signed.CheckSignature(RSAalg))
				throw new CryptographicException("Signature validation failed.");

			var s = new XmlSerializer(typeof (LicenseInfo));

			// deserialize LicenseInfo from XML contents
			var info = (LicenseInfo) s.Deserialize(new XmlTextReader(new StringReader(licenseXml.OuterXml)) { XmlResolver = null });

			// verify the field values
			ValidateValue(info.ProductName, "ProductName");
			// IssueDate and ExpiryDate are strings, so they get only the trimmed-length rule and
			// their date format is not checked here.
			ValidateValue(info.LicenseId, "LicenseId");
			ValidateValue(info.IssueDate, "IssueDate");
			ValidateValue(info.ExpiryDate, "ExpiryDate");
			ValidateValue(info.LicenseeName, "LicenseeName");
			ValidateValue(info.LicenseeContact, "LicenseeContact");
			ValidateValue(info.LiveDataPoints, "LiveDataPoints");
			ValidateValue(info.HistoricalDataPoints, "HistoricalDataPoints");
			ValidateValue(info.Alarms, "Alarms");
			ValidateValue(info.WebClients, "WebClients");

			return info;
		}

		#endregion
	}
}
