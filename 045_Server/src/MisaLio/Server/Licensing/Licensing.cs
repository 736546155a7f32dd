/*
 * Issues and checks licences stored as XML and signed with RSA, using an enveloped XML signature.
 * IssueLicense reads a LicenseInfo, stamps a new Id and issue date, rewrites the file, signs the
 * whole document with a PFX private key, appends the signature inside the root and saves the
 * public key. LoadVerifiedLicense reverses this: it checks the single signature against a given
 * public key, deserialises the licence and validates each field. CreateTrialLicense builds an
 * unsigned licence in memory with the built-in trial limits. Dates travel as strings in
 * DateTimeFormat so that the writer and the reader agree.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;

namespace MisaLio.Server.Licensing
{
    /// <summary>
    /// Serialised by XmlSerializer from its public fields, so field names become element names.
    /// Renaming a field leaves it unset when an existing signed file is loaded.
    /// </summary>
    public class LicenseInfo
    {
        public string ProductName;
        public Guid LicenseId;
        public string LicenseeName;
        public string LicenseeContact;
        public string IssueDate;    // Serialization of DateTime is weird, v.g. exclusion of time information
        public string ExpiryDate;
        public int LiveDataPoints;
        public int HistoricalDataPoints;
        public int Alarms;
        public int WebClients;
        public bool AlarmNotification;
        public bool IsTrial;

        /// <summary>
        /// Parses the string exactly in DateTimeFormat and treats it as UTC. Because
        /// AdjustToUniversal is not given, the result is converted to local time. Any failure,
        /// including a null string, returns DateTime.MinValue.
        /// </summary>
        public DateTime GetExpiryDate()
        {
            try
            {
                return DateTime.ParseExact(ExpiryDate, LicenseProvider.DateTimeFormat, null, System.Globalization.DateTimeStyles.AssumeUniversal);
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Produces one "Label: value" line per field, separated by CRLF, for display or logging.
        /// </summary>
        public override String ToString()
        {
            return String.Format("Product Name: {0}\r\nLicense Id: {1}\r\nLicensee Name: {2}\r\nLicensee Contact: {3}\r\nIssue Date: {4}\r\nExpiryDate: {5}\r\nLiveDataPoints: {6}\r\nHistoricalDataPoints: {7}\r\nAlarms: {8}\r\nWebClients: {9}\r\nAlarm Notification: {10}\r\nIs Trial: {11}",
                ProductName,
                LicenseId,
                LicenseeName,
                LicenseeContact,
                IssueDate,
                ExpiryDate,
                LiveDataPoints,
                HistoricalDataPoints,
                Alarms,
                WebClients,
                AlarmNotification,
                IsTrial);
        }

    }

	class LicenseProvider
	{
        public const string LicenseFileName = "MisaLio.License.xml";
        public const string PublicKeyFileName = "MisaLio.PublicKey.xml";

        /// <summary>
        /// An RSA public key in the RSAKeyValue XML form that
        /// RSACryptoServiceProvider.FromXmlString accepts.
        /// </summary>
        public const string PublicKeyXml =
@"<RSAKeyValue><Modulus>yPaafKg/0nqFamEPTb5hO2CwVT7X96F/ZjKBoW6tO9yRdYur06CmHlJVClvVqIuccAKkABdxv71cHGoGFBq7NcKeS6dvzrYZzWsYfYT/dHSThfRiaE8uf8AcR9dfvSlOR8SUWCzk+kqABaTrzeHhh58U8rFJeKdoq849VjItyf42+YgCHo+RCFlwWFz2YpQ3isjPH6zvJ82FK/hAfherROOEorakiXOnr2HeW5jPj2WpmLJaVYzRkh4ly4CSvatIR+SaJLkB1sIm10nqV/do4j1fL7pdbuR56+q/5HD+dmVINRoo+tUZTeh9tDrJjUTS3nHjb6gHPGuuFFXwzlJ9VQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        public const string DefaultProductName = "MisaLio Framework";
        public const string TrialNotice = "For trial and educational use only";
        public const string NotApplicable = "None";
        /// <summary>
        /// These limits are copied into every licence that CreateTrialLicense builds.
        /// </summary>
        public const int DefaultLiveDataPoints = 999;
        public const int DefaultHistoricalDataPoints = 9;
        public const int DefaultAlarms = 9;
        public const int DefaultWebClients = 1;
        public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss"; //User-defined format used by ToString() and ParseExact()
        /// <summary>
        /// Written in DateTimeFormat, and equal to the upper bound that CheckValue applies to
        /// DateTime values.
        /// </summary>
        public const string DefaultExpiryDate = "2100-01-01 00:00:00";

        /// <summary>
        /// Overwrites licenseFile with indented UTF-8 without a byte-order mark, the same settings
        /// IssueLicense uses to save the signed result.
        /// </summary>
        public static void WriteLicenseFile(LicenseInfo info, String licenseFile)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(false);    // Without unicode prefix - otherwise signing will not work
            settings.ConformanceLevel = ConformanceLevel.Document;
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(licenseFile, settings))
            {
                XmlSerializer s = new XmlSerializer(typeof(LicenseInfo));
                s.Serialize(writer, info);
            }
        }

        /// <summary>
        /// The file is rewritten with the new Id and date before signing, because the signature is
        /// computed over the document as reloaded from disk. Signing after that rewrite means the
        /// stamped values are covered.
        /// </summary>
        public static void IssueLicense(string licenseFile, string pfxFile, string keyPass)
        {
            LicenseInfo newLicense;

            XmlSerializer s = new XmlSerializer(typeof(LicenseInfo));
            using (XmlReader reader = XmlReader.Create(licenseFile))
            {
                newLicense = (LicenseInfo)s.Deserialize(reader);
            }

            // Assigns a auto-generated Id and the current date
            newLicense.LicenseId = Guid.NewGuid();
            newLicense.IssueDate = DateTime.UtcNow.ToString(DateTimeFormat);
            WriteLicenseFile(newLicense, licenseFile);

            // Get the PFX with the private key
            X509Certificate2 certificate = new X509Certificate2(pfxFile, keyPass);
            // keyPass opens the PFX. The certificate's private key must be an
            // RSACryptoServiceProvider, or this cast throws InvalidCastException.
            RSACryptoServiceProvider key = (RSACryptoServiceProvider)certificate.PrivateKey;

            // Load the license info
            XmlDocument licenseDom = new XmlDocument();
            licenseDom.Load(licenseFile);

            // Create Signed xml with the private key
            SignedXml signedXml = new SignedXml(licenseDom);
            signedXml.SigningKey = key;

            // Create the reference to be calculated
            Reference reference = new Reference();
            // An empty Uri references the whole document. The enveloped transform below excludes
            // the Signature element itself, so the signature can sit inside the document it
            // covers.
            reference.Uri = "";

            // Add the enveloped transform
            XmlDsigEnvelopedSignatureTransform transform = new XmlDsigEnvelopedSignatureTransform();
            reference.AddTransform(transform);

            // add reference to signature
            signedXml.AddReference(reference);

            // Compute the signature
            signedXml.ComputeSignature();

            // Get the signatature XML element
            XmlElement signature = signedXml.GetXml();

            // Add signed XML element
            licenseDom.DocumentElement.AppendChild(licenseDom.ImportNode(signature, true));

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(false);    // Without unicode prefix - otherwise signature will not validate
            settings.ConformanceLevel = ConformanceLevel.Document;
            settings.Indent = true;

            // Save the document to the disk 
            using (XmlWriter w = XmlWriter.Create(licenseFile, settings))
            {
                licenseDom.WriteTo(w);
            }

            // Finally store the public key - we don't want anyone to change it!
            string publicKey = certificate.PublicKey.Key.ToXmlString(false);

            // Save public key
            using (StreamWriter writer = new StreamWriter(PublicKeyFileName))
            {
                writer.Write(publicKey);
            }
        }

        /// <summary>
        /// LicenseId is Guid.Empty and IssueDate is left null, values that CheckValue rejects, so
        /// this object does not pass LoadVerifiedLicense's field checks.
        /// </summary>
        public static LicenseInfo CreateTrialLicense()
        {
            LicenseInfo license = new LicenseInfo();
            license.ProductName = EmbeddedStringDecoder.LookupString(8851);
            license.LicenseId = Guid.Empty;
            license.LicenseeName = EmbeddedStringDecoder.LookupString(8833);
            license.LicenseeContact = EmbeddedStringDecoder.LookupString(8870);
            license.ExpiryDate = EmbeddedStringDecoder.LookupString(8873);
            license.LiveDataPoints = DefaultLiveDataPoints;
            license.HistoricalDataPoints = DefaultHistoricalDataPoints;
            license.Alarms = DefaultAlarms;
            license.WebClients = DefaultWebClients;
            license.AlarmNotification = false;
            license.IsTrial = true;
            return license;
        }

        /// <summary>
        /// Validation is chosen by runtime type: strings must be 1 to 1024 characters after
        /// trimming, ints must be positive, DateTimes must fall within the fixed range below, and
        /// Guids must be non-empty. Any other value, including null, throws. For example, "   "
        /// trims to length 0 and throws, a WebClients of 0 throws, and a null string field takes
        /// the unsupported branch.
        /// </summary>
        private static void CheckValue(object value, String fieldName)
        {
            String s = value as String;
            if (s != null)
            {
                int length = ((String)value).Trim().Length;
                const int MaxStringLength = 1024;
                if (length == 0 || length > MaxStringLength)
                {
                    throw new ArgumentException(String.Format("The license's {0} ({1}) is invalid.", fieldName, value));
                }
            } 
            else if (value is int)
            {
                if ((int)value <= 0)
                {
                    throw new ArgumentException(String.Format("The license's {0} ({1}) is invalid.", fieldName, value));
                }
            }            
            // Admit license with perpetual time
            else if (value is DateTime)
            {              
                if (((DateTime)value) < new DateTime(2013, 1, 1) || ((DateTime)value) > new DateTime(2100, 1, 1))
                {
                    throw new ArgumentException(String.Format("The license's {0} ({1}) is invalid.", fieldName, value));
                }
            }
            else if (value is Guid)
            {
                if (((Guid)value) == Guid.Empty)
                {
                    throw new ArgumentException(String.Format("The license's {0} ({1}) is invalid.", fieldName, value));
                }
            }
            else
            {
                throw new ArgumentException("Unsupported license's information: block " + value);
            }
        }

        public static LicenseInfo LoadVerifiedLicense(String licenseFile, String publicKey)
        {
            // The public key is parsed first, so malformed key XML throws before the file is
            // touched.
            RSACryptoServiceProvider key = new RSACryptoServiceProvider();
            key.FromXmlString(publicKey);

            // A missing file and XML parse errors both surface as CryptographicException, so
            // callers handle a single exception type for load and signature failures.
            if (!File.Exists(licenseFile))
            {
                throw new CryptographicException("Missing license public key file");
            }
                       
            XmlDocument licenseDom = new XmlDocument();
            // With no resolver, loading fetches no external resources referenced by the document.
            licenseDom.XmlResolver = null;
            try
            {
                licenseDom.Load(licenseFile);
            }
            catch (XmlException ex)
            {
                throw new CryptographicException("Missing license file: " + ex.Message);
            }

            // Find the signature node
            XmlNodeList nodeList = licenseDom.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            // No signature found
            if (nodeList.Count <= 0)
            {
                throw new CryptographicException("License signature missing");
            }
            else if (nodeList.Count >= 2)
            {
                throw new CryptographicException("Multiple license signatures");
            }

            // Create Signed XML object
            SignedXml signedXml = new SignedXml(licenseDom);
            signedXml.LoadXml((XmlElement)nodeList[0]);
            
            // Passing the key explicitly checks the signature against that key, not against any
            // key info embedded in the signature element.
            if (signedXml.CheckSignature(key) == false)
            {
                throw new CryptographicException("License signed XML check failed");
            }

            XmlSerializer serializer = new XmlSerializer(typeof(LicenseInfo));
            // Deserialises the already-verified DOM instead of rereading the file, so the fields
            // come from the content whose signature was checked. The Signature element has no
            // matching field and is skipped.
            LicenseInfo license = (LicenseInfo)serializer.Deserialize(new XmlTextReader(new StringReader(licenseDom.OuterXml)));

            // The first failing field throws ArgumentException, so a correctly signed licence can
            // still be rejected. IssueDate and ExpiryDate are strings here, so they receive the
            // string length check.
            CheckValue(license.ProductName, "ProductName");
            CheckValue(license.LicenseId, "LicenseId");
            CheckValue(license.IssueDate, "IssueDate");
            CheckValue(license.ExpiryDate, "ExpiryDate");
            CheckValue(license.LicenseeName, "LicenseeName");
            CheckValue(license.LicenseeContact, "Licensee Contact");
            CheckValue(license.LiveDataPoints, "Live Data Points");
            CheckValue(license.HistoricalDataPoints, "Historical Data Points");
            CheckValue(license.Alarms, "Alarms");
            CheckValue(license.WebClients, "Web Clients");

            return license;
        }
	}
}
