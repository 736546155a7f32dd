/*
 * Issues, signs, loads and validates license files. IssueLicense reads an unsigned license XML,
 * stamps a new id and issue time, saves it, signs the whole document with an enveloped XML
 * signature using a certificate's private key, and overwrites the file. It also writes the public
 * key to the working directory. LoadLicense reverses this: it requires exactly one Signature
 * element, verifies it against the supplied RSA public key, then deserializes and range-checks the
 * fields. Any failure is thrown, never returned. CreateTrialLicense builds an unsigned license in
 * memory that the gate uses as its fallback.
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
    class LicenseManager
    {
        public const string LicenseFileName = "MisaLio.License.xml";
        public const string PublicKeyFileName = "MisaLio.PublicKey.xml";

        /// <summary>
        /// Passed by the gate to LoadLicense; it must match the certificate used by IssueLicense,
        /// or every load fails verification and the gate falls back to the trial license.
        /// </summary>
        public const string PublicKeyXml = @"<RSAKeyValue><Modulus>yPaafKg/0nqFamEPTb5hO2CwVT7X96F/ZjKBoW6tO9yRdYur06CmHlJVClvVqIuccAKkABdxv71cHGoGFBq7NcKeS6dvzrYZzWsYfYT/dHSThfRiaE8uf8AcR9dfvSlOR8SUWCzk+kqABaTrzeHhh58U8rFJeKdoq849VjItyf42+YgCHo+RCFlwWFz2YpQ3isjPH6zvJ82FK/hAfherROOEorakiXOnr2HeW5jPj2WpmLJaVYzRkh4ly4CSvatIR+SaJLkB1sIm10nqV/do4j1fL7pdbuR56+q/5HD+dmVINRoo+tUZTeh9tDrJjUTS3nHjb6gHPGuuFFXwzlJ9VQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        public const string DefaultProductName = "MisaLio Framework";
        public const string TrialNotice = "For trial and educational use only";
        public const string NotSpecified = "None";
        public const int MaxLiveDataPoints = 999;
        public const int MaxHistoricalDataPoints = 9;
        public const int MaxAlarms = 9;
        public const int MaxWebClients = 1;
        /// <summary>
        /// Used both to write IssueDate and to parse ExpiryDate; a file whose expiry does not match
        /// this pattern parses to DateTime.MinValue and counts as expired.
        /// </summary>
        public const string DateTimeFormat = @"yyyy-MM-dd HH:mm:ss";
        public const string PerpetualExpiryDate = @"2100-01-01 00:00:00";

        public static void SaveLicense(LicenseInfo licenseInfo, string pathLicenseFile)
        {
            // UTF-8 without a byte-order mark, indented output.
            XmlWriterSettings xwSettings = new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Document, Encoding = new UTF8Encoding(false), Indent = true };
            using (XmlWriter xWriter = XmlWriter.Create(pathLicenseFile, xwSettings))
            {
                XmlSerializer mySerializer = new XmlSerializer(typeof(LicenseInfo));
                mySerializer.Serialize(xWriter, licenseInfo);
            }
        }

        public static void IssueLicense(string pathLicenseFile, string pathCertificateFor, string passwordCertificateFile)
        {
            XmlSerializer deserializer = new XmlSerializer(typeof(LicenseInfo));
            LicenseInfo licenseInfo;
            using (XmlReader reader = XmlReader.Create(pathLicenseFile))
            {
                licenseInfo = (LicenseInfo)deserializer.Deserialize(reader);
            }

            // Overwrites any id or issue date in the input, and the file is saved before signing
            // so the signature covers these new values.
            licenseInfo.LicenseId = Guid.NewGuid();
            licenseInfo.IssueDate = DateTime.UtcNow.ToString(DateTimeFormat);

            SaveLicense(licenseInfo, pathLicenseFile);

            X509Certificate2 myCert = new X509Certificate2(pathCertificateFor, passwordCertificateFile);

            // fetch the private key
            RSACryptoServiceProvider myRsaCsp = (RSACryptoServiceProvider)myCert.PrivateKey;

            // read the unsigned xml document
            XmlDocument myDoc = new XmlDocument();
            // A null resolver stops external entities and DTDs from being fetched while loading.
            myDoc.XmlResolver = null;
            myDoc.Load(pathLicenseFile);

            // create a signedXml object and pass it the xml document
            SignedXml mySignedXml = new SignedXml(myDoc);

            // add the key to the SignedXml document
            mySignedXml.SigningKey = myRsaCsp;

            // Create a reference to be signed
            Reference reference = new Reference();
            // An empty URI references the whole document being signed.
            reference.Uri = "";

            // Add an enveloped transformation to the reference.
            XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
            // The enveloped transform leaves the Signature element out of the digest, so appending
            // it to the same document afterwards does not invalidate it.
            reference.AddTransform(env);

            // Add the reference to the SignedXml object.
            mySignedXml.AddReference(reference);

            // Compute the signature.
            mySignedXml.ComputeSignature();

            // Get the XML representation of the signature and save
            // it to an XmlElement.
            XmlElement xmlSig = mySignedXml.GetXml();

            // Save the signed XML document to disk.
            myDoc.DocumentElement.AppendChild(myDoc.ImportNode(xmlSig, true));
            XmlWriterSettings xwSettings = new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Document, Encoding = new UTF8Encoding(false), Indent = true };
            using (XmlWriter xWriter = XmlWriter.Create(pathLicenseFile, xwSettings))
            {
                myDoc.WriteTo(xWriter);
            }

            string publicKey = myCert.PublicKey.Key.ToXmlString(false);
            // A relative name, so the key lands in the process's current working directory, not
            // beside the license file.
            using (StreamWriter pubKeyWriter = new StreamWriter(PublicKeyFileName))
            {
                pubKeyWriter.Write(publicKey);
            }
        }

        public static LicenseInfo CreateTrialLicense()
        {
            // The trial has Guid.Empty and no IssueDate, which EnsureLegalValue would reject; it
            // is returned directly and never goes through LoadLicense's checks.
            LicenseInfo licenseInfo = new LicenseInfo
            {
                // Trial license settings:
                ProductName = "MisaLio J.C. 1.3",
                LicenseId = Guid.Empty,
                LicenseeName = DefaultProductName,
                LicenseeContact = TrialNotice,
                ExpiryDate = PerpetualExpiryDate,
                LiveDataPoints = MaxLiveDataPoints,
                HistoricalDataPoints = MaxHistoricalDataPoints,
                Alarms = MaxAlarms,
                WebClients = MaxWebClients,
                AlarmNotification = false,
                IsTrial = true
            };

            return licenseInfo;
        }

        public static LicenseInfo LoadLicense(string pathLicenseFile, string publicKey)
        {
            RSACryptoServiceProvider rsaCryptoServiceProvider = new RSACryptoServiceProvider();

            // Parsed before the file check, so a malformed key fails before any file access.
            rsaCryptoServiceProvider.FromXmlString(publicKey);

            // Failures here surface as exceptions; the gate catches any exception and switches to
            // the trial license.
            if (!File.Exists(pathLicenseFile))
            {
                throw new CryptographicException("License file not found");
            }

            // first make sure it is a valid XML document
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            try
            {
                document.Load(pathLicenseFile);
            }
            catch (XmlException exception)
            {
                throw new CryptographicException("Invalid license file: an XmlDocument that uses Load or LoadXml method cannot load the input data. " + exception.Message);
            }

            //make sure it has our Signature tag (it may have others, ex from ds:Object).
            XmlNodeList nodeList = document.GetElementsByTagName("Signature");
            // GetElementsByTagName matches every element with that name anywhere in the document,
            // so zero matches and two or more matches are both rejected.
            if (nodeList.Count <= 0)
            {
                throw new CryptographicException("This license file is not valid: Signature element is not present.");
            }

            // We only allow 1 signature
            if (nodeList.Count >= 2)
            {
                throw new CryptographicException("This license file is not valid: more than one signatures are present.");
            }

            // Verify the signature with the public key
            SignedXml signedXml = new SignedXml(document);
            signedXml.LoadXml((XmlElement)nodeList[0]);
            // Verifies with the supplied key, so a file signed with any other key fails.
            bool result = signedXml.CheckSignature(rsaCryptoServiceProvider);

            if (!result)
            {
                throw new CryptographicException("Ths license file has been tampered/corrupted and digital signature is not valid: Special:XmlSignatureFailure");
            }

            // The file is not tampered or corrupted.
            // read the license information.
            XmlTextReader xmlTextReader = new XmlTextReader(new StringReader(document.OuterXml));
            xmlTextReader.XmlResolver = null;
            XmlSerializer deserializer = new XmlSerializer(typeof(LicenseInfo));
            LicenseInfo licenseInfo = (LicenseInfo)deserializer.Deserialize(xmlTextReader);

            // The dates are strings, so they only get the string checks: non-blank and at most
            // 1024 characters. The booleans are not checked at all.
            EnsureLegalValue(licenseInfo.ProductName, "ProductName");
            EnsureLegalValue(licenseInfo.LicenseId, "LicenseId");
            EnsureLegalValue(licenseInfo.IssueDate, "IssueDate");
            EnsureLegalValue(licenseInfo.ExpiryDate, "ExpiryDate");
            EnsureLegalValue(licenseInfo.LicenseeName, "LicenseeName");
            EnsureLegalValue(licenseInfo.LicenseeContact, "LicenseeContact");
            EnsureLegalValue(licenseInfo.LiveDataPoints, "LiveDataPoints");
            EnsureLegalValue(licenseInfo.HistoricalDataPoints, "HistoricalDataPoints");
            EnsureLegalValue(licenseInfo.Alarms, "Alarms");
            EnsureLegalValue(licenseInfo.WebClients, "WebClients");

            return licenseInfo;
        }

        /// <summary>
        /// Dispatches on the runtime type of the boxed value. A null string matches no branch and
        /// ends in the final throw, not in the blank-string check.
        /// </summary>
        private static void EnsureLegalValue(object value, string propertyName)
        {
            if (value is string)
            {
                // Length is measured after trimming, so whitespace-only text is rejected and
                // surrounding spaces do not count toward the limit.
                if ((value as string).Trim().Length == 0)
                {
                    throw new ArgumentException(string.Format("{0} value cannot be {1}", propertyName, value));
                }
                if ((value as string).Trim().Length > 1024)
                {
                    throw new ArgumentException(string.Format("{0} value cannot be {1}", propertyName, value));
                }
            }
            else if (value is int)
            {
                // Zero and negative limits are rejected, so a license with WebClients 0 fails to
                // load.
                if (0 >= (int)value)
                {
                    throw new ArgumentException(string.Format("{0} value cannot be {1}", propertyName, value));
                }
            }
            else if (value is DateTime)
            {
                if ((DateTime)value < new DateTime(2013, 1, 1) || (DateTime)value > new DateTime(2100, 1, 1))
                {
                    throw new ArgumentException(string.Format("{0} value cannot be {1}", propertyName, value));
                }
            }
            else if (value is Guid)
            {
                // Guid.Empty is rejected, so only licenses that went through IssueLicense, which
                // assigns a fresh GUID, can pass.
                if ((Guid)value == Guid.Empty)
                {
                    throw new ArgumentException(string.Format("{0} value cannot be {1}", propertyName, value));
                }
            }
            else
            {
                throw new ArgumentException("Unexpected type to EnsureLegalValue " + value);
            }
        }
    }
}
