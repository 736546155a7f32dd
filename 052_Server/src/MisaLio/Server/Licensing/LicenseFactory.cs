/*
 * Issues, writes, checks and loads XML license files built from LicenseInfo. IssueLicense reads an
 * unsigned file, stamps it with a new id and a UTC issue date, and rewrites it. It then signs the
 * whole document with an enveloped XML signature made with a certificate's RSA private key, saves
 * it over the same file, and writes the matching public key to the current directory. LoadLicense
 * reverses this: it requires exactly one Signature element, verifies it against a public key given
 * as RSAKeyValue XML, and only then deserializes and checks the required fields.
 * CreateTrialLicense builds an unsigned trial license in memory.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace MisaLio.Server.Licensing
{
    /// <summary>
    /// Holds only constants and static methods, so no state is kept between calls.
    /// </summary>
    internal class LicenseFactory
    {
        #region Public Constants

        public const string LicenseFileName = "MisaLio.License.xml";

        /// <summary>
        /// This is the same name IssueLicense writes the public key to, but that method uses its
        /// own literal, so renaming one does not rename the other.
        /// </summary>
        public const string PublicKeyFileName = "MisaLio.PublicKey.xml";

        /// <summary>
        /// Public key in the RSAKeyValue XML form that RSACryptoServiceProvider.FromXmlString
        /// reads. It is the form LoadLicense expects for publicKeyString and the form IssueLicense
        /// produces with ToXmlString(false).
        /// </summary>
        public const string RsaPublicKeyXml =

            "<RSAKeyValue>" +

                "<Modulus>" +
                
                    "yPaafKg/0nqFamEPTb5hO2CwVT7X96F/ZjKBoW6tO9yRdYur06CmHlJVClvVqIuccAKkABdxv71cHGoGFBq7NcKeS6dvzrYZzWsYfYT/dHSThfRiaE8uf8AcR9dfvSlOR8SUWCzk+kqABaTrzeHhh58U8rFJeKdoq849VjItyf42+YgCHo+RCFlwWFz2YpQ3isjPH6" +
                    "zvJ82FK/hAfherROOEorakiXOnr2HeW5jPj2WpmLJaVYzRkh4ly4CSvatIR+SaJLkB1sIm10nqV/do4j1fL7pdbuR56+q/5HD+dmVINRoo+tUZTeh9tDrJjUTS3nHjb6gHPGuuFFXwzlJ9VQ==" +

                "</Modulus>" +
                
                "<Exponent>" +
                    
                    "AQAB" +
                
                "</Exponent>" +
            
            "</RSAKeyValue>";

        public const string DefaultProductName = "MisaLio Framework";

        public const string TrialUsageNote = "For trial and educational use only";

        public const string NoneText = "None";

        /// <summary>
        /// These are the limits CreateTrialLicense writes into a trial license; nothing here checks
        /// them against a loaded license.
        /// </summary>
        public const int MaxLiveDataPoints = 999;

        public const int MaxHistoricalDataPoints = 9;

        public const int MaxAlarms = 9;

        public const int MaxWebClients = 1;

        /// <summary>
        /// Matches the layout hard-coded in LicenseInfo.GetExpiryDate; dates written in any other
        /// layout make that method return DateTime.MinValue.
        /// </summary>
        public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        public const string MaxExpiryDate = "2100-01-01 00:00:00";

        #endregion

        #region Public Methods

        /// <summary>
        /// Serializes the license with XmlSerializer straight into the named file, overwriting it,
        /// as indented UTF-8 without a byte order mark.
        /// </summary>
        public static void WriteLicenseFile(LicenseInfo license, string licenseFilename)
        {
            XmlWriterSettings settings = new XmlWriterSettings()
            {
                Encoding = new UTF8Encoding(false),
                ConformanceLevel = ConformanceLevel.Document,
                Indent = true
            };

            using (XmlWriter writer = XmlWriter.Create(licenseFilename, settings))
            {
                new XmlDocument();
                XmlSerializer serializer = new XmlSerializer(typeof(LicenseInfo));
                serializer.Serialize(writer, license);
            }
        }

        /// <summary>
        /// Sign the license, generates new GUID and issue date
        /// </summary>
        public static void IssueLicense(string unsignedLicenseFilename, string certFilename, string certPassword)
        {
            //Load the unsigned license
            XmlSerializer serializer = new XmlSerializer(typeof(LicenseInfo));
            // The steps run in a fixed order: deserialize, restamp, rewrite, reload, sign, save.
            // The new id and date must be on disk before the reload so that the signature covers
            // them.
            LicenseInfo license;

            using (XmlReader reader = XmlReader.Create(unsignedLicenseFilename))
            {

                license = (LicenseInfo) serializer.Deserialize(reader);
            }

            // XmlSerializer skips elements it has no field for, so reissuing a file that is
            // already signed drops the old Signature here, and the rewrite leaves only the new
            // one. Each call also gives a new id.
            license.LicenseId = Guid.NewGuid();

            // UTC time in DateTimeFormat, the same layout GetExpiryDate parses.
            license.IssueDate = DateTime.UtcNow.ToString(DateTimeFormat);

            //Update with a new GUID id and issue date
            WriteLicenseFile(license, unsignedLicenseFilename);

            //Load the cert with the private key
            X509Certificate2 cert2 = new X509Certificate2(certFilename, certPassword);

            // The certificate file must hold the private key, which certPassword unlocks, and the
            // cast requires that key to be RSA.
            RSACryptoServiceProvider privateKey = (RSACryptoServiceProvider) cert2.PrivateKey;

            //Sign the license XML                        
            XmlDocument doc = new XmlDocument();

            // With no resolver, loading fetches no external DTDs or entities.
            doc.XmlResolver = null;

            doc.Load(unsignedLicenseFilename);

            SignedXml signedXml = new SignedXml(doc);

            signedXml.SigningKey = privateKey;

            // An empty Uri references the whole document, so every license field is covered by the
            // digest.
            Reference reference = new Reference
            {
                Uri = ""
            };

            // The enveloped transform leaves the Signature element out of the digest, which is why
            // it can be appended into the signed document afterwards without breaking
            // verification.
            XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();

            reference.AddTransform(env);

            signedXml.AddReference(reference);
            signedXml.ComputeSignature();

            // Append the computed signature. The signature is empty until the 
            // ComputeSignature method is called on the SignedXml object. 
            XmlElement xmlDigitalSignature = signedXml.GetXml();

            // Append the element to the XML document.
            doc.DocumentElement.AppendChild(doc.ImportNode(xmlDigitalSignature, true));

            //Save with the signature
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Encoding = new UTF8Encoding(false), ConformanceLevel = ConformanceLevel.Document, Indent = true
            };

            // The signed document replaces the unsigned file under the same name. The indentation
            // added when saving is not part of the signed content, because XmlDocument keeps its
            // default of dropping insignificant whitespace on load, both here and in LoadLicense.
            using (XmlWriter writer = XmlWriter.Create(unsignedLicenseFilename, settings))
            {
                doc.WriteTo(writer);
            }

            // ToXmlString(false) exports only the modulus and exponent, giving the same
            // RSAKeyValue form as RsaPublicKeyXml.
            string publicKey = cert2.PublicKey.Key.ToXmlString(false);

            // This is a relative path, so the file lands in the process's current directory and is
            // overwritten on every issue.
            using (StreamWriter outputFile = new StreamWriter(@"MisaLio.PublicKey.xml"))
            {
                outputFile.Write(publicKey);
            }
        }

        /// <summary>
        /// The id is Guid.Empty and IssueDate is left null, so this object would not pass
        /// LoadLicense's field checks as it is. IssueLicense replaces both when a written copy of
        /// it is signed.
        /// </summary>
        public static LicenseInfo CreateTrialLicense()
        {
            LicenseInfo license = new LicenseInfo()
            {
                ProductName = DefaultProductName,
                LicenseId = Guid.Empty,
                LicenseeName = TrialUsageNote,
                LicenseeContact =NoneText,
                ExpiryDate = MaxExpiryDate,

                LiveDataPoints = MaxLiveDataPoints,

                HistoricalDataPoints = MaxHistoricalDataPoints,
                Alarms = MaxAlarms,                           
                WebClients = MaxWebClients,
                AlarmNotification = false,
                IsTrial = true
            };

            return license;
        }

        /// <summary>
        /// Throws CryptographicException for a missing, malformed, unsigned, multiply signed or
        /// badly signed file, and ArgumentException from VerifyField for bad fields. A license is
        /// returned only after every check passes.
        /// </summary>
        public static LicenseInfo LoadLicense(string licenseFileName, string publicKeyString)
        {
            //Create a public key
            RSACryptoServiceProvider key = new RSACryptoServiceProvider();

            // A malformed key string throws here, before the file is looked at.
            key.FromXmlString(publicKeyString);

            //License file is required
            if (!File.Exists(licenseFileName))
            {
                throw new CryptographicException("License key not found");
            }

            XmlDocument licenseDoc = new XmlDocument();

            licenseDoc.XmlResolver = null;

            try
            {
                licenseDoc.Load(licenseFileName);
            }

            catch (XmlException e)
            {
                // XML parse errors are rethrown as CryptographicException, so file problems
                // surface as one exception type.
                throw new CryptographicException("Invalid license key: " + e.Message);
            }

            // This matches every element named Signature anywhere in the document. Requiring
            // exactly one leaves no doubt about which signature gets verified.
            var nodeList1 = licenseDoc.GetElementsByTagName("Signature");

            if (nodeList1.Count <= 0)
            {  
                throw new CryptographicException("License is not signed");
            }

            if (nodeList1.Count >= 2)
            {
                throw new CryptographicException("License file is invalid");
            }

            SignedXml signedXml = new SignedXml(licenseDoc);

            signedXml.LoadXml((XmlElement)nodeList1[0]);

            // Verifies with the supplied key only, checking both the reference digest over the
            // document and the signature value. Any change to a signed field fails here.
            if (!signedXml.CheckSignature(key))
            {
                throw new CryptographicException("Invalid license signature");
            }

            //Deserialize
            XmlSerializer serializer = new XmlSerializer(typeof(LicenseInfo));

            // Reads from the verified in-memory document rather than from the file again, so the
            // fields come from exactly what was checked. The Signature element is skipped as
            // unknown.
            LicenseInfo license = (LicenseInfo) serializer.Deserialize(new XmlTextReader(new StringReader(licenseDoc.OuterXml)) { XmlResolver = null });

            // String fields must be non-blank and at most 1024 characters after trimming, and
            // counts must be above zero. IssueDate and ExpiryDate are checked only as strings. The
            // bool fields are not passed because VerifyField rejects bools.
            VerifyField(license.ProductName, "ProductName");

            VerifyField(license.LicenseId, "LicenseId");

            VerifyField(license.IssueDate, "IssueDate");

            VerifyField(license.ExpiryDate, "ExpiryDate");

            VerifyField(license.LicenseeName, "LicenseeName");

            VerifyField(license.LicenseeContact, "LicenseeContact");

            VerifyField(license.LiveDataPoints, "LiveDataPoints");

            VerifyField(license.HistoricalDataPoints, "HistoricalDataPoints");

            VerifyField(license.Alarms, "Alarms");

            VerifyField(license.WebClients, "WebClients");

            return license;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Picks a check by the runtime type of the boxed value. A null string does not match "is
        /// string", so an absent element reaches the final branch and is reported as an unknown
        /// type.
        /// </summary>
        private static void VerifyField(object val, string fieldName)
        {
            if (val is string)
            {
                // A value of only spaces trims to length 0 and counts as missing.
                if (((string) val).Trim().Length == 0)
                {
                    throw new ArgumentException(string.Format("Required license field {0} is missing.", fieldName, val));
                }

                // An over-long value gets the same message as a missing one.
                if (((string) val).Trim().Length > 1024)
                {
                    throw new ArgumentException(string.Format("Required license field {0} is missing.", fieldName, val));
                }
            }

            else if (val is int)
            {
                // For example, 0 or -5 is rejected and 1 passes.
                if ((int) val <= 0)
                {
                    throw new ArgumentException(string.Format("License field {0} value {1} is zero or less.", fieldName, val));
                }
            }

            else if (val is DateTime)
            {
                // No call in LoadLicense passes a DateTime, so this branch is not reached from
                // there.
                if ((DateTime) val < new DateTime(2013,1,1))
                {
                    throw new ArgumentException(string.Format("Required license field {0} is missing.", fieldName, val));

                }

                else if ((DateTime) val > new DateTime(2100,1,1))
                {
                    throw new ArgumentException(string.Format("Required license field {0} is missing.", fieldName, val));
                }
            }

            else if (val is Guid)
            {
                // Guid.Empty counts as missing, and it is the id CreateTrialLicense sets.
                if ((Guid) val == Guid.Empty)
                {
                    throw new ArgumentException(string.Format("Required license field {0} is missing.", fieldName, val));
                }
            }

            else
            {
                // Reached for bool, null and any other type.
                throw new ArgumentException("Unknown license field type - " + val);
            }
        }

        #endregion
    }
}
