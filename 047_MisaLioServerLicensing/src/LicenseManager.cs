/*
 * Turns license data into XML, signs the file with an RSA key taken from a PFX certificate using
 * an enveloped XML-DSig signature, and reads a file back only after its single signature checks
 * out against a given public key. A license passes through WriteLicenseFile as plain XML, then
 * SignLicenseFile, which reloads it, stamps a new id and issue time, rewrites it and appends the
 * Signature element, and finally LoadVerifiedLicense. The constants supply file names, the
 * embedded verification key and the field values of the default trial license.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;

namespace MisaLio.Server.Licensing
{
    // The license file is stored on the filesystem

    internal class LicenseManager
    {
        public const string LicenseFileName = "MisaLio.License.xml";
        public const string PublicKeyFileName = "MisaLio.PublicKey.xml";
        /// <summary>
        /// Public RSA key in the XML form that FromXmlString reads; Program passes it to
        /// LoadVerifiedLicense to check signatures.
        /// </summary>
        public const string PublicKeyXml = "<RSAKeyValue><Modulus>yPaafKg/0nqFamEPTb5hO2CwVT7X96F/ZjKBoW6tO9yRdYur06CmHlJVClvVqIuccAKkABdxv71cHGoGFBq7NcKeS6dvzrYZzWsYfYT/dHSThfRiaE8uf8AcR9dfvSlOR8SUWCzk+kqABaTrzeHhh58U8rFJeKdoq849VjItyf42+YgCHo+RCFlwWFz2YpQ3isjPH6zvJ82FK/hAfherROOEorakiXOnr2HeW5jPj2WpmLJaVYzRkh4ly4CSvatIR+SaJLkB1sIm10nqV/do4j1fL7pdbuR56+q/5HD+dmVINRoo+tUZTeh9tDrJjUTS3nHjb6gHPGuuFFXwzlJ9VQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        public const string ProductLine = "MisaLio Framework";

        public const string TrialNotice = "For trial and educational use only";
        public const string NoneText = "None";
        public const int MaxLiveDataPoints = 999;
        public const int MaxHistoricalDataPoints = 9;
        public const int MaxAlarms = 9;
        public const int MaxWebClients = 1;
        public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Expiry text given to default licenses, written in the DateTimeFormat layout so
        /// LicenseInfo.GetExpiryDate can parse it.
        /// </summary>
        public const string PerpetualExpiry = "2100-01-01 00:00:00";


        /// <summary>
        /// Serializes l as the whole document at licenseFile, replacing any existing file; the
        /// output is indented UTF-8 without a byte-order mark.
        /// </summary>
        public static void WriteLicenseFile(LicenseInfo l, string licenseFile)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(false);
            settings.ConformanceLevel = ConformanceLevel.Document;
            settings.Indent = true;

            using (XmlWriter writer = XmlWriter.Create(licenseFile, settings))
            {
                XmlDocument doc = new XmlDocument();

                XmlSerializer xmlSerializer = new XmlSerializer(typeof(LicenseInfo));

                xmlSerializer.Serialize(writer, l);

            }
        }

        /// <summary>
        /// Expects a file in the LicenseInfo layout. Deserializing keeps only the LicenseInfo
        /// fields and the rewrite drops everything else, so an existing Signature is discarded and
        /// re-signing still leaves exactly one.
        /// </summary>
        public static void SignLicenseFile(string licenseFilePath, string pfxFile, string pfxPassword)
        {
            LicenseInfo licenseInfo;

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(LicenseInfo));

            using (XmlReader reader = XmlReader.Create(licenseFilePath))
            {
                licenseInfo = (LicenseInfo)xmlSerializer.Deserialize(reader);
            }

            //update the fields        
            licenseInfo.LicenseId = Guid.NewGuid();
            // Each signing replaces LicenseId with a fresh Guid and IssueDate with the current UTC
            // time, so these two fields come from this step and not from the input file.
            licenseInfo.IssueDate = DateTime.UtcNow.ToString(DateTimeFormat);

            // The changed fields go to disk first because the signing steps below reload the
            // document from the same path.
            WriteLicenseFile(licenseInfo, licenseFilePath);

            X509Certificate2 cert = new X509Certificate2(pfxFile, pfxPassword);

            // The cast needs the certificate's private key to be an RSACryptoServiceProvider; any
            // other key type throws InvalidCastException here.
            RSACryptoServiceProvider rsakey = (RSACryptoServiceProvider)cert.PrivateKey;

            //let's sign our XML document
            XmlDocument xmlSignTarget = new XmlDocument();
            // With no resolver, loading the document does not fetch external DTDs or entities.
            xmlSignTarget.XmlResolver = null;

            xmlSignTarget.Load(licenseFilePath);

            SignedXml signedXml = new SignedXml(xmlSignTarget);
            signedXml.SigningKey = rsakey;
            Reference reference = new Reference();

            // An empty Uri references the whole document, and the enveloped transform leaves the
            // Signature element out of the digest, so the signature can sit inside the root it
            // signs.
            reference.Uri = "";
            XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
            reference.AddTransform(env);
            signedXml.AddReference(reference);
            signedXml.ComputeSignature();
            XmlElement xmlDigitalSignature = signedXml.GetXml();

            // The signature is appended as the last child of the root element, where
            // LoadVerifiedLicense finds it by tag name.
            xmlSignTarget.DocumentElement.AppendChild(xmlSignTarget.ImportNode(xmlDigitalSignature, true));

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(false);
            settings.ConformanceLevel = ConformanceLevel.Document;
            settings.Indent = true;

            // The signed document overwrites the license file at the same path.
            using (XmlWriter writer = XmlWriter.Create(licenseFilePath, settings))
            {
                xmlSignTarget.WriteTo(writer);
            }

            // The relative file name means the public key lands in the process working directory,
            // not next to the license file.
            using (StreamWriter sw = new StreamWriter(PublicKeyFileName))
            {
                string str = cert.PublicKey.Key.ToXmlString(false);
                sw.Write(str);

            }
        }


        /// <summary>
        /// Builds the trial license from the constants. LicenseId stays Guid.Empty and IssueDate
        /// stays null, so this object fails CheckElementList until IssueDate is set and
        /// SignLicenseFile assigns a real id.
        /// </summary>
        public static LicenseInfo CreateDefaultLicense()
        {
            LicenseInfo l = new LicenseInfo();

            l.ProductName = ProductLine;
            l.LicenseId = Guid.Empty;
            l.LicenseeName = TrialNotice;
            l.LicenseeContact = NoneText;

            l.ExpiryDate = PerpetualExpiry;

            l.LiveDataPoints = MaxLiveDataPoints;
            l.HistoricalDataPoints = MaxHistoricalDataPoints;
            l.Alarms = MaxAlarms;
            l.WebClients = MaxWebClients;
            l.AlarmNotification = false;
            l.IsTrial = true;
            return l;
        }

        /// <summary>
        /// Returns the license only after these steps, in order: the file exists, the XML parses,
        /// exactly one Signature element is present, the signature verifies against publicKey, and
        /// the required fields pass CheckElementList. File and signature failures throw
        /// CryptographicException; field failures throw ArgumentException.
        /// </summary>
        public static LicenseInfo LoadVerifiedLicense(string xmlFile, string publicKey)
        {
            RSACryptoServiceProvider provider = new RSACryptoServiceProvider();

            // The key string is parsed before the file is checked, so a malformed key fails ahead
            // of any file error.
            provider.FromXmlString(publicKey);

            if (!File.Exists(xmlFile))
            {
                throw new System.Security.Cryptography.CryptographicException("Invalid License File");
            }


            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;

            try
            {
                doc.Load(xmlFile);
            }
            catch (XmlException ex)
            {
                throw new System.Security.Cryptography.CryptographicException("Invalid License File. Cannot load XML: " + ex.Message);
            }


            // Elements are matched by the name Signature anywhere in the document; a second match
            // is refused rather than checking only one of them.
            XmlNodeList licenseNodeList = doc.GetElementsByTagName("Signature");

            if (licenseNodeList.Count <= 0)
            {
                throw new System.Security.Cryptography.CryptographicException("Missing Signature Node");
            }
            else if (licenseNodeList.Count >= 2)
            {
                throw new System.Security.Cryptography.CryptographicException("Invalid License File: duplicate signature nodes found");
            }


            SignedXml verify = new SignedXml(doc);

            verify.LoadXml(licenseNodeList[0] as XmlElement);

            // Verifies both the reference digest over the document and the RSA signature value
            // with the public key.
            if (!verify.CheckSignature(provider))
            {
                throw new System.Security.Cryptography.CryptographicException("Invalid License Signature");
            }

            XmlSerializer xs = new XmlSerializer(typeof(LicenseInfo));
            // Deserializes from the same in-memory document that was verified, not by rereading
            // the file, using a reader whose resolver is null.
            LicenseInfo licenseInfo = (LicenseInfo)xs.Deserialize(new XmlTextReader(new StringReader(doc.OuterXml)) { XmlResolver = null });

            // Check order decides which error is reported first. AlarmNotification and IsTrial are
            // not checked, so false passes for both.
            CheckElementList(licenseInfo.ProductName, "ProductName");
            CheckElementList(licenseInfo.LicenseId, "LicenseId");
            CheckElementList(licenseInfo.IssueDate, "IssueDate");
            CheckElementList(licenseInfo.ExpiryDate, "ExpiryDate");
            CheckElementList(licenseInfo.LicenseeName, "LicenseeName");
            CheckElementList(licenseInfo.LicenseeContact, "LicenseeContact");
            CheckElementList(licenseInfo.LiveDataPoints, "LiveDataPoints");
            CheckElementList(licenseInfo.HistoricalDataPoints, "HistoricalDataPoints");
            CheckElementList(licenseInfo.Alarms, "Alarms");
            CheckElementList(licenseInfo.WebClients, "WebClients");

            return licenseInfo;
        }




        /// <summary>
        /// Dispatches on the runtime type of the boxed value. Strings must trim to 1 through 1024
        /// characters, ints must be positive, DateTimes must fall within the two fixed bounds, and
        /// Guids must be non-empty. For example, a LiveDataPoints of 0 throws "LiveDataPoints is
        /// missing or invalid", and so does a string of only spaces.
        /// </summary>
        private static void CheckElementList(object element, string elementName)
        {
            if (element is string)
            {
                if (((string)element).Trim().Length == 0)
                {
                    throw new ArgumentException(string.Format("{0} is missing or invalid", elementName, element));
                }
                if (((string)element).Trim().Length > 1024)
                {
                    throw new ArgumentException(string.Format("{0} is missing or invalid", elementName, element));
                }
            }
            else if (element is int)
            {
                if ((int)element <= 0)
                {
                    throw new ArgumentException(string.Format("{0} is missing or invalid", elementName, element));
                }
            }
            else if (element is DateTime)
            {
                if (((DateTime)element) < new DateTime(2013, 1, 1))
                {
                    throw new ArgumentException(string.Format("{0} is missing or invalid", elementName, element));
                }
                if (((DateTime)element) > new DateTime(2100, 1, 1))
                {
                    throw new ArgumentException(string.Format("{0} is missing or invalid", elementName, element));
                }

            }
            else if (element is Guid)
            {
                if (((Guid)element) == Guid.Empty)
                {
                    throw new ArgumentException(string.Format("{0} is missing or invalid", elementName, element));
                }
            }
            else
            {
                // A null value reaches this branch because null matches none of the is tests, so a
                // missing string field is reported as an invalid element type followed by nothing.
                throw new ArgumentException("Invalid element type: " + element);
            }


            return;

        }

    }
}
