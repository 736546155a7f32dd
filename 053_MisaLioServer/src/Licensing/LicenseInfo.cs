/*
 * Defines license data, tools that write, sign and verify a license XML file, and a gate that
 * enforces the license on each web request. A license is serialized with XmlSerializer, given a
 * fresh id and issue date, then signed with an enveloped XML-DSig signature from a PFX
 * certificate, and the matching RSA public key is written out. At run time LicenseGate loads the
 * signed file, requires exactly one signature that verifies against the built-in public key, and
 * validates the field values. On any failure it falls back to a built-in trial license.
 * CheckAccess then rejects requests after expiry and caps distinct remote addresses at WebClients,
 * freeing slots held by addresses idle for over 30 seconds.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;
using System.IO;
using System.Web;
using System.Collections.Generic;
using System.Text;

namespace MisaLio.Server.Licensing
{
    /// <summary>
    /// Plain public fields so XmlSerializer maps each one to an element of the license file; dates
    /// are kept as text in the yyyy-MM-dd HH:mm:ss form.
    /// </summary>
    public class LicenseInfo
    {
        public string ProductName;
        public Guid LicenseId;
        public string LicenseeName;
        public string LicenseeContact;
        public string IssueDate;
        public string ExpiryDate;
        public int LiveDataPoints;
        public int HistoricalDataPoints;
        public int Alarms;
        public int WebClients;
        public bool AlarmNotification;
        public bool IsTrial;

        /// <summary>
        /// Turns the ExpiryDate text into a DateTime for LicenseGate; any unparsable or null text
        /// yields DateTime.MinValue, which CheckAccess treats as already expired.
        /// </summary>
        public DateTime GetExpiryDate()
        {
            try
            {
                // The format must match exactly, so "2100-01-01 00:00:00" parses but "2100-01-01"
                // throws and falls through to the catch.
                return DateTime.ParseExact(ExpiryDate, "yyyy-MM-dd HH:mm:ss", null, System.Globalization.DateTimeStyles.AssumeUniversal);
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }

        public override string ToString()
        {
            return String.Format(
                "ProductName = {0}\r\n" +
                "LicenseId = {1}\r\n" +
                "LicenseeName = {2}\r\n" +
                "LicenseeContact = {3}\r\n" +
                "IssueDate = {4}\r\n" +
                "ExpiryDate = {5}\r\n" +
                "LiveDataPoints = {6}\r\n" +
                "HistoricalDataPoints = {7}\r\n" +
                "Alarms = {8}\r\n" +
                "WebClients = {9}\r\n" +
                "AlarmNotification = {10}\r\n" +
                "IsTrial = {11}",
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

    /// <summary>
    /// Static helpers around the license file: writing and signing are the issuing side, while
    /// CreateTrialLicense and LoadLicense are used by LicenseGate at run time.
    /// </summary>
    class LicenseManager
    {
        public const string LicenseFileName = "MisaLio.License.xml";
        public const string PublicKeyFileName = "MisaLio.PublicKey.xml";

        /// <summary>
        /// RSA public key in the RSAKeyValue XML form read by
        /// RSACryptoServiceProvider.FromXmlString; LicenseGate passes it to LoadLicense to verify
        /// signatures.
        /// </summary>
        public const string PublicKeyXml =
            "<RSAKeyValue><Modulus>yPaafKg/0nqFamEPTb5hO2CwVT7X96F/ZjKBoW6tO9yRdYur06CmHlJVClvVqIuccAKkABdxv71cH" +
            "GoGFBq7NcKeS6dvzrYZzWsYfYT/dHSThfRiaE8uf8AcR9dfvSlOR8SUWCzk+kqABaTrzeHhh58U8rFJeKdoq849VjItyf42+YgCHo+RCFlw" +
            "WFz2YpQ3isjPH6zvJ82FK/hAfherROOEorakiXOnr2HeW5jPj2WpmLJaVYzRkh4ly4CSvatIR+SaJLkB1sIm10nqV/do4j1fL7pdbuR56+q/" +
            "5HD+dmVINRoo+tUZTeh9tDrJjUTS3nHjb6gHPGuuFFXwzlJ9VQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// Expiry used by the trial license, far enough ahead that the trial does not time out.
        /// </summary>
        public const string UnlimitedExpiryDate = "2100-01-01 00:00:00";
        public const string NoValueText = "None";
        public const string DefaultProductName = "MisaLio Framework";

        public const String TrialNotice = "For trial and educational use only";
        public const int DefaultLiveDataPoints = 999;
        public const int DefaultHistoricalDataPoints = 9;
        public const int DefaultAlarms = 9;
        public const int DefaultWebClients = 1;

        public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Serializes the license as UTF-8 without a byte-order mark, overwriting targetFileName.
        /// </summary>
        public static void WriteLicenseFile(LicenseInfo licenseInfo, string targetFileName)
        {
            XmlWriterSettings settings = new XmlWriterSettings()
            {
                Encoding = new UTF8Encoding(false),
                ConformanceLevel = ConformanceLevel.Document,
                Indent = true
            };

            using (XmlWriter writer = XmlWriter.Create(targetFileName, settings))
            {
                // serialize the license info

                XmlSerializer xs = new XmlSerializer(typeof(LicenseInfo));
                xs.Serialize(writer, licenseInfo);
            }
        }

        /// <summary>
        /// Rewrites the license file in place, first with a new LicenseId and a UTC IssueDate, then
        /// again with the signature appended.
        /// </summary>
        public static void SignLicenseFile(string licenseFile, string pfxFile, string pfxPassword)
        {
            LicenseInfo licenseInfo;
            XmlSerializer serializer = new XmlSerializer(typeof(LicenseInfo));

            using (XmlReader reader = XmlReader.Create(licenseFile))
            {
                licenseInfo = (LicenseInfo)serializer.Deserialize(reader);
            }

            licenseInfo.LicenseId = Guid.NewGuid();
            licenseInfo.IssueDate = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");

            // The file is saved before signing and then reloaded, so the signature covers the new
            // LicenseId and IssueDate.
            WriteLicenseFile(licenseInfo, licenseFile);

            X509Certificate2 cert = new X509Certificate2(pfxFile, pfxPassword);
            RSACryptoServiceProvider key = (RSACryptoServiceProvider)cert.PrivateKey;

            // load the license into XmlDocument
            XmlDocument licenseXmlDoc = new XmlDocument();
            // Clearing the resolver stops the load from fetching external DTDs or entities.
            licenseXmlDoc.XmlResolver = null;
            licenseXmlDoc.Load(licenseFile);

            // sign the license
            SignedXml signedLic = new SignedXml(licenseXmlDoc);
            signedLic.SigningKey = key;
            Reference reference = new Reference();
            // An empty URI references the whole document, and the enveloped transform below leaves
            // the Signature element out of the digest so it can live inside the signed document.
            reference.Uri = "";

            XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
            reference.AddTransform(env);
            signedLic.AddReference(reference);
            signedLic.ComputeSignature();
            XmlElement xmlDigitalSignature = signedLic.GetXml();
            // The signature becomes the last child of the root element, which is where LoadLicense
            // finds it by tag name.
            licenseXmlDoc.DocumentElement.AppendChild(licenseXmlDoc.ImportNode(xmlDigitalSignature, true));

            // write out the license content in UTF-8 encoding (no BOM!)
            {
                XmlWriterSettings settings = new XmlWriterSettings()
                {
                    Encoding = new UTF8Encoding(false),
                    ConformanceLevel = ConformanceLevel.Document,
                    Indent = true
                };

                using (XmlWriter writer = XmlWriter.Create(licenseFile, settings))
                {
                    licenseXmlDoc.WriteTo(writer);
                }
            }

            // Only the public half is exported (false). It is written to PublicKeyFileName
            // relative to the current directory, not beside the license file.
            string publicKeyXml = cert.PublicKey.Key.ToXmlString(false);

            // write PublicKey.xml file
            using (StreamWriter sw = new StreamWriter(PublicKeyFileName))
            {
                sw.Write(publicKeyXml);
            }
        }

        /// <summary>
        /// Built-in fallback license with fixed limits: one web client and no expiry before 2100.
        /// It never passes through ValidateLicenseValue, so its empty LicenseId is accepted.
        /// </summary>
        public static LicenseInfo CreateTrialLicense()
        {
            LicenseInfo licenseInfo = new LicenseInfo();

            licenseInfo.ProductName = LicenseManager.DefaultProductName;
            licenseInfo.LicenseeName = LicenseManager.NoValueText;
            licenseInfo.LicenseeContact = LicenseManager.TrialNotice;
            licenseInfo.LicenseId = Guid.Empty;
            licenseInfo.ExpiryDate = LicenseManager.UnlimitedExpiryDate;
            licenseInfo.LiveDataPoints = LicenseManager.DefaultLiveDataPoints;
            licenseInfo.HistoricalDataPoints = LicenseManager.DefaultHistoricalDataPoints;
            licenseInfo.Alarms = LicenseManager.DefaultAlarms;
            licenseInfo.WebClients = LicenseManager.DefaultWebClients;
            licenseInfo.AlarmNotification = false;
            licenseInfo.IsTrial = true;

            return licenseInfo;
        }

        /// <summary>
        /// Verifies and reads a signed license. Every failure surfaces as an exception: a missing
        /// file, malformed XML or a bad signature as CryptographicException, and a bad field value
        /// as ArgumentException.
        /// </summary>
        public static LicenseInfo LoadLicense(String targetFileName, string publicKeyXml)
        {
            RSACryptoServiceProvider publicKeyProvider = new RSACryptoServiceProvider();

            publicKeyProvider.FromXmlString(publicKeyXml);

            if (string.IsNullOrEmpty(targetFileName) || !File.Exists(targetFileName))
                throw new CryptographicException("License file not found");

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.Load(targetFileName);
            }
            catch (XmlException e)
            {
                throw new CryptographicException("License file load error: " + e.Message);
            }
            // Matches elements named Signature anywhere in the document. Requiring exactly one
            // keeps a second signature, or one spliced in elsewhere, from being checked in place
            // of the real one.
            XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Signature");

            if (nodeList.Count <= 0)
                throw new CryptographicException("License file signature not found");

            if (nodeList.Count >= 2)
                throw new CryptographicException("License file contain more than one signature");

            SignedXml signedXml = new SignedXml(xmlDoc);
            signedXml.LoadXml((XmlElement)nodeList[0]);

            // Only the supplied public key is accepted; a key embedded in the signature's KeyInfo
            // is not used.
            if (!signedXml.CheckSignature(publicKeyProvider))
                throw new CryptographicException("Invalid license file signature");

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(LicenseInfo));
            // Deserializes the same verified in-memory document rather than rereading the file, so
            // the checked content is what gets parsed; the resolver is disabled here too.
            LicenseInfo licenseInfo = (LicenseInfo)xmlSerializer.Deserialize(new XmlTextReader(new StringReader(xmlDoc.OuterXml)) { XmlResolver = null });

            // Each required value is checked after verification. AlarmNotification and IsTrial are
            // not checked, since a bool has no invalid value.
            ValidateLicenseValue(licenseInfo.ProductName, "ProductName");
            ValidateLicenseValue(licenseInfo.LicenseId, "LicenseId");
            ValidateLicenseValue(licenseInfo.IssueDate, "IssueDate");
            ValidateLicenseValue(licenseInfo.ExpiryDate, "ExpiryDate");
            ValidateLicenseValue(licenseInfo.LicenseeName, "LicenseeName");
            ValidateLicenseValue(licenseInfo.LicenseeContact, "LicenseeContact");
            ValidateLicenseValue(licenseInfo.LiveDataPoints, "LiveDataPoints");
            ValidateLicenseValue(licenseInfo.HistoricalDataPoints, "HistoricalDataPoints");
            ValidateLicenseValue(licenseInfo.Alarms, "Alarms");
            ValidateLicenseValue(licenseInfo.WebClients, "WebClients");

            return licenseInfo;
        }

        /// <summary>
        /// Accepts only non-null values of four types and throws ArgumentException otherwise. A
        /// null string is not a string to the as-cast, so it falls through and is rejected by the
        /// final throw.
        /// </summary>
        private static void ValidateLicenseValue(object value, string name)
        {
            string text = value as string;

            if (text != null)
            {
                // Trimmed length must be 1 to 1024, so "   " is rejected as empty.
                int length = text.Trim().Length;
                if (length == 0 || length > 1024)
                    throw new ArgumentException(String.Format("Invalid license value for '{0}': {1}.", name, value));
                return;
            }

            // Limits must be positive: 0 or -5 throw, 1 passes.
            if (value is int)
            {
                if ((int)value <= 0)
                    throw new ArgumentException(String.Format("Invalid license value for '{0}': {1}.", name, value));
                return;
            }

            // Dates are allowed only from 2013-01-01 through 2100-01-01 inclusive, which admits
            // the trial's UnlimitedExpiryDate.
            if (value is DateTime)
            {
                DateTime date = (DateTime)value;
                if (date < new DateTime(2013, 1, 1) || date > new DateTime(2100, 1, 1))
                    throw new ArgumentException(String.Format("Invalid license value for '{0}': {1}.", name, value));
                return;
            }

            if (value is Guid)
            {
                if ((Guid)value == Guid.Empty)
                    throw new ArgumentException(String.Format("Invalid license value for '{0}': {1}.", name, value));
                return;
            }

            throw new ArgumentException("Unexpected or invalid data type: " + value);
        }
    }


    /// <summary>
    /// Enforces expiry and a concurrent remote-client limit for the web services. All state is
    /// static, so every instance shares one license and one client table.
    /// </summary>
    class LicenseGate
    {
        private static LicenseInfo _licenseInfo;
        /// <summary>
        /// Maps each remote address to the UTC time of its last allowed request; it is guarded by
        /// locking on itself.
        /// </summary>
        private static Dictionary<string, DateTime> clientTbl = new Dictionary<string, DateTime>();
        private static DateTime _expiryTime;

        public enum AccessStatus { Allowed, Expired, TooManyClients }

        /// <summary>
        /// Any exception while locating, verifying or validating the license is logged and replaced
        /// by the trial license, so construction does not fail on a bad file.
        /// </summary>
        public LicenseGate()
        {
            // file read -- possible exception

            String licenseFileName = String.Empty;

            try
            {
                // The license is read from a fixed subfolder of the machine-wide common
                // application-data folder, not from the web application's directory.
                licenseFileName = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "MisaLio Ltd.", "MisaLio.License.xml");
                _licenseInfo = LicenseManager.LoadLicense(licenseFileName, LicenseManager.PublicKeyXml);
            }
            catch (Exception e)
            {
                _licenseInfo = LicenseManager.CreateTrialLicense();
                MisaLio.Server.Diagnostics.TraceUtil.Error("Error loading {0}: {1}", licenseFileName, e.Message);
            }
            // The expiry is parsed once here, so later requests compare against a cached value.
            _expiryTime = _licenseInfo.GetExpiryDate();
        }

        /// <summary>
        /// Expiry is checked first, so even local requests are refused once the license has
        /// expired.
        /// </summary>
        public AccessStatus CheckAccess(HttpContext context)
        {
            if (_expiryTime <= DateTime.UtcNow)
            {
                MisaLio.Server.Diagnostics.TraceUtil.Error("_expiryTime is: {0}", _expiryTime.ToString("yyyy-MM-dd HH:mm:ss"));
                return AccessStatus.Expired;
            }

            // Local requests are allowed without being recorded, so they never use up a client
            // slot.
            if (context.Request.IsLocal) return AccessStatus.Allowed;

            DateTime now = DateTime.UtcNow;

            lock (clientTbl)
            {
                // A known address always gets in and refreshes its last-seen time, which keeps its
                // slot from going stale.
                if (clientTbl.ContainsKey(context.Request.UserHostAddress))
                {
                    clientTbl[context.Request.UserHostAddress] = now;
                    return AccessStatus.Allowed;
                }

                if (clientTbl.Count < _licenseInfo.WebClients)
                {
                    clientTbl.Add(context.Request.UserHostAddress, now);
                    return AccessStatus.Allowed;
                }

                // Stale keys are gathered first and removed afterwards, because removing entries
                // while enumerating Keys would throw.
                List<String> staleClients = new List<string>();

                foreach (String k in clientTbl.Keys)
                {
                    DateTime r = clientTbl[k];

                    // Example with WebClients = 1: A is added at t=0. B at t=10 is refused because
                    // A is only 10 s old. B at t=31 evicts A and takes the slot.
                    if ((now.Subtract(r)).TotalSeconds > 30)
                        staleClients.Add(k);
                }

                foreach (String k in staleClients.ToArray())
                {
                    clientTbl.Remove(k);
                }

                if (clientTbl.Count < _licenseInfo.WebClients)
                {
                    clientTbl.Add(context.Request.UserHostAddress, now);
                    return AccessStatus.Allowed;
                }
            }

            // Logged outside the lock, and reached only when the table stays full after the stale
            // entries are purged.
            MisaLio.Server.Diagnostics.TraceUtil.Error("{0} > {1}", context.Request.UserHostAddress, _licenseInfo.WebClients);
            return AccessStatus.TooManyClients;
        }
    }
}
