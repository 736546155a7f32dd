/*
 * Runs the licence tool as a separate mono process in a temporary folder and checks its exit codes
 * and console output. It generates an unsigned template and has the status command refuse it. It
 * then has the tool refuse a copy that carries a signature no key made.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace MisaLio.Tests
{
    // The licence tool (047) run as a user runs it; no key and no signed licence is made here.
    public class LicensingToolTests
    {
        /// <summary>
        /// Standard output is read to the end before WaitForExit, so a child that fills the pipe
        /// cannot block both processes.
        /// </summary>
        static int Run(string folder, string args, out string output)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MisaLio.Server.Licensing.exe");
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = folder
            };
            using (var p = Process.Start(info))
            {
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // The exit code is cast to sbyte so that an exit status of 255, which is how -1
                // leaves a process on Unix, reads as -1.
                return (sbyte)p.ExitCode;
            }
        }

        [Fact]
        public void GenerateWritesAnUnsignedTemplateThatStatusRefusesAndATamperedSignatureIsInvalid()
        {
            var folder = Path.Combine(Path.GetTempPath(), "licensetool-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // The generate command writes its template under the given input file name in the
                // working folder.
                Assert.Equal(0, Run(folder, "-command:-generate -inputfile:template.xml", out var output));
                var template = File.ReadAllText(Path.Combine(folder, "template.xml"));
                // A freshly generated template is a trial licence.
                Assert.Contains("<IsTrial>true</IsTrial>", template);

                Assert.Equal(-1, Run(folder, "-status -inputfile:template.xml", out output));
                Assert.Contains("Missing Signature Node", output);

                // A signed-looking copy whose signature belongs to no key, then tampered.
                var signature = "<Signature xmlns=\"http://www.w3.org/2000/09/xmldsig#\"><SignedInfo>"
                    + "<CanonicalizationMethod Algorithm=\"http://www.w3.org/TR/2001/REC-xml-c14n-20010315\" />"
                    + "<SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\" />"
                    + "<Reference URI=\"\"><Transforms><Transform Algorithm=\"http://www.w3.org/2000/09/xmldsig#enveloped-signature\" /></Transforms>"
                    + "<DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\" /><DigestValue>" + Convert.ToBase64String(new byte[20])
                    + "</DigestValue></Reference></SignedInfo><SignatureValue>" + Convert.ToBase64String(new byte[256]) + "</SignatureValue></Signature>";
                // The signature goes in just before the closing tag, and IsTrial is flipped to
                // false so the content differs from the generated one.
                var tampered = template.Replace("</LicenseInfo>", signature + "</LicenseInfo>").Replace("<IsTrial>true", "<IsTrial>false");
                File.WriteAllText(Path.Combine(folder, "tampered.xml"), tampered);

                Assert.Equal(-1, Run(folder, "-command:-status -inputfile:tampered.xml", out output));
                Assert.Contains("Invalid License Signature", output);
            }
            finally
            {
                // Removes the folder together with the template and the tampered copy.
                Directory.Delete(folder, true);
            }
        }
    }
}
