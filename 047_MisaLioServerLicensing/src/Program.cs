/*
 * Runs a console tool that parses command-line switches into a dictionary, picks an action from
 * the command entry, and returns that action's exit code from Main. The actions write a default
 * trial license file, sign a license file with a PFX key and reload it through signature
 * verification, or verify an existing license and print its fields in color. All reading, writing
 * and signing goes through LicenseManager; this class chooses file names, calls it in order and
 * formats console output.
 */
using System;
using System.Collections.Generic;

namespace MisaLio.Server.Licensing
{
    class Program
    {
        /// <summary>
        /// Dictionary key under which getParams stores the single argument that does not start with
        /// a dash.
        /// </summary>
        private const string COMMAND = "command";

        /// <summary>
        /// Print banner message at the top
        /// </summary>
        private static void printBanner()
        {
            System.Console.WriteLine("MisaLio Server License Tool Version 1.0\r\n");
        }

        /// <summary>
        /// Print usage instructions
        /// </summary>
        private static void printUsage()
        {
            System.Console.WriteLine("Usage: License.exe\r\n" +
                "   -command:(e)ncrypt|(g)generate|(u)update|(v)erify|(s)tatus\r\n\r\n" +
                "For /encrypt <inputfile> and /outputfile\r\n"
                + "For /generate /inputfile:<Input File>\r\n"
                + "For /update /inputfile:<Input File>  /publickeyfile:<Public Key File> /privatekeyfile:<Private Key File>\r\n"
                + "For /verify /licensefile:<License File>\r\n"
                + "For /status\r\n");
        }


        /// <summary>
        /// Parse arguments into dictionary
        /// </summary>
        /// <param name="args">command line arguments</param>
        /// <returns>Validated and parsed arguments in a dictionary</returns>
        private static Dictionary<string, string> getParams(string[] args)
        {
            Dictionary<string, string> parsed = new Dictionary<string, string>();

            for (int i = 0; i < args.Length; i++)
            {
                // An argument without a leading dash becomes the command. A second one stops
                // parsing, prints a name built from its index (index 2 prints a2) and returns
                // null.
                if (!args[i].StartsWith("-"))
                {
                    if (parsed.ContainsKey(COMMAND))
                    {
                        string fileName = string.Format("a{0}", i);
                        System.Console.WriteLine(fileName);
                        return null;
                    }

                    parsed.Add(COMMAND, args[i]);
                    continue;

                }

                // Switches have the form -name:value. Splitting at every colon and rejoining the
                // tail keeps colons inside the value: -inputfile:C:\x.xml splits into -inputfile,
                // C and \x.xml, giving key inputfile and value C:\x.xml.
                string[] splits = args[i].Split(new char[] { ':' });
                string value = splits.Length >= 2 ? splits[1] : string.Empty;

                if (splits.Length > 2)
                    for (int j = 2; j < splits.Length; j++)
                    {
                        value += ":" + splits[j];
                    }

                // One pair of surrounding double quotes is removed, so "a b" becomes a b.
                if (value.StartsWith("\"") && value.EndsWith("\""))
                    value = value.Substring(1, value.Length - 2);

                string key = splits[0];
                if (!key.StartsWith("-"))
                {
                    System.Console.WriteLine(string.Format("Invalid argument: {0}", key));
                    return null;
                }

                // Keys lose the dash and are lowercased, so -InputFile and -inputfile count as the
                // same switch and a repeat of either returns null.
                key = key.Substring(1).ToLower();

                if (parsed.ContainsKey(key))
                {
                    System.Console.WriteLine(string.Format("Duplicate argument: {0}", key));
                    return null;
                }

                parsed.Add(key, value);
            }

            return parsed;
        }


        /// <summary>
        /// generate default license file
        /// </summary>
        /// <param name="param">dictionary that contains all the command line arguments</param>
        /// <returns>0 for success, !0 otherwise</returns>
        private static int GenerateLicenseFile(Dictionary<string, string> param)
        {
            // Writes an unsigned default trial license to the inputfile path, or to
            // LicenseFileName in the working directory when no path is given.
            MisaLio.Server.Licensing.LicenseInfo info = Licensing.LicenseManager.CreateDefaultLicense();

            string inputFileName;

            if (param.ContainsKey("inputfile"))
            {
                string input_file = param["inputfile"];
                // Double quotes left at either end of the path are trimmed.
                inputFileName = input_file.Trim(new char[] { '"' });
            }
            else
            {
                inputFileName = Licensing.LicenseManager.LicenseFileName;
            }



            // IssueDate gets DateTime.MinValue as text so the written file has the field;
            // SignLicenseFile later overwrites it with the signing time.
            info.IssueDate = DateTime.MinValue.ToString(Licensing.LicenseManager.DateTimeFormat);

            Licensing.LicenseManager.WriteLicenseFile(info, inputFileName);

            System.Console.WriteLine("License file generated: " + inputFileName);
            return 0;
        }


        /// <summary>
        /// signs the license file with the specified certificate file,
        /// then loads the signed license and warns about default values
        /// </summary>
        /// <param name="param">dictionary that contains all the command line arguments</param>
        /// <returns>0 for success, !0 otherwise</returns>
        private static int VerifyLicenseFile(Dictionary<string, string> param)
        {
            string xmlFile;

            if (param.ContainsKey("inputfile"))
            {
                xmlFile = param["inputfile"];
            }
            else
            {
                xmlFile = Licensing.LicenseManager.LicenseFileName;
            }

            // A PFX path is required; without one the method returns -1 before touching any file.
            if (!param.ContainsKey("privatekeyfile"))
            {
                System.Console.WriteLine("Missing argument: privatekeyfile");
                return -1;
            }

            string pfxFile = param["privatekeyfile"];

            string publicKeyString;

            // The publickey switch value, or an empty string, is passed as SignLicenseFile's third
            // argument, which that method uses as pfxPassword.
            if (param.ContainsKey("publickey"))
            {
                publicKeyString = param["publickey"];
            }
            else
            {
                publicKeyString = string.Empty;
            }

            Licensing.LicenseManager.SignLicenseFile(xmlFile, pfxFile, publicKeyString);

            // Reloads the file just signed and verifies it against the embedded PublicKeyXml, not
            // the key file written during signing. A PFX whose key differs from the embedded one
            // therefore throws CryptographicException here, and this method does not catch it.
            Licensing.LicenseInfo info = Licensing.LicenseManager.LoadVerifiedLicense(xmlFile, Licensing.LicenseManager.PublicKeyXml);

            // Each CheckResult prints a yellow warning when the signed field still equals its
            // trial value; for example, WebClients of 1 matches MaxWebClients.
            CheckResult("LicenseeName", info.LicenseeName, Licensing.LicenseManager.TrialNotice);
            CheckResult("LicenseeContact", info.LicenseeContact, Licensing.LicenseManager.NoneText);
            CheckResult("LiveDataPoints", info.LiveDataPoints, Licensing.LicenseManager.MaxLiveDataPoints);
            CheckResult("HistoricalDataPoints", info.HistoricalDataPoints, Licensing.LicenseManager.MaxHistoricalDataPoints);
            CheckResult("Alarms", info.Alarms, Licensing.LicenseManager.MaxAlarms);
            CheckResult("WebClients", info.WebClients, Licensing.LicenseManager.MaxWebClients);
            CheckResult("Trial Version", info.IsTrial, true);

            System.Console.WriteLine("License file signed: " + xmlFile);
            return 0;
        }

        /// <summary>
        /// Check the current license file and print the license info
        /// </summary>
        /// <param name="param">dictionary that contains all the command line arguments</param>
        /// <returns>0 for success, !0 otherwise</returns>
        private static int VerifyCurrentLicenseFile(Dictionary<string, string> param)
        {
            // Tries the given or default path, which is relative to the working directory, then
            // LicenseFileName under CommonApplicationData\MisaLio.Server. If both are missing, it
            // prints a red heading and the usage text and returns -1.
            string licenseFile;

            licenseFile = Licensing.LicenseManager.LicenseFileName;
            if (param.ContainsKey("inputfile"))
            {
                licenseFile = param["inputfile"];
            }

            if ((!(System.IO.File.Exists(licenseFile))))
            {
                licenseFile = System.IO.Path.Combine(
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "MisaLio.Server",
                    Licensing.LicenseManager.LicenseFileName);
                if (!System.IO.File.Exists(licenseFile))
                {
                    System.Console.ForegroundColor = System.ConsoleColor.Red;
                    System.Console.WriteLine("License Information");
                    defaultColor();
                    printUsage();
                    return -1;
                }


            }

            Licensing.LicenseInfo info;
            // Both exception types thrown by LoadVerifiedLicense are shown in red and return -1;
            // any other exception propagates to Main.
            try
            { info = Licensing.LicenseManager.LoadVerifiedLicense(licenseFile, Licensing.LicenseManager.PublicKeyXml); }

            catch (System.Security.Cryptography.CryptographicException ex)
            {
                System.Console.ForegroundColor = System.ConsoleColor.Red;
                System.Console.WriteLine(ex.Message);
                defaultColor();
                return -1;

            }
            catch (ArgumentException ex)
            {
                System.Console.ForegroundColor = System.ConsoleColor.Red;
                System.Console.WriteLine(ex.Message);
                defaultColor();
                return -1;
            }


            // IsTrial picks both the header wording and, in printAndColorInfo, the single color
            // used for every field line.
            if (info.IsTrial)
            {
                System.Console.Write("Trial / Evaluation ");
                System.Console.ForegroundColor = System.ConsoleColor.Yellow;
                System.Console.Write("UNLICENSED");
                defaultColor();
                System.Console.WriteLine(" Version");
            }
            else
            {
                System.Console.Write("Production / ");

                System.Console.ForegroundColor = System.ConsoleColor.Green;
                System.Console.Write("LICENSED");
                defaultColor();
                System.Console.Write(" Version");
            }

            printAndColorInfo(info);

            return 0;
        }

        /// <summary>
        /// Returns the chosen action's exit code. A null parse result skips the loop and returns
        /// -1. The loop body runs at most once, and break is the exit for an unknown command after
        /// the usage text is printed.
        /// </summary>
        static int Main(string[] args)
        {
            printBanner();

            Dictionary<string, string> param = getParams(args);

            while (param != null)
            {

                // With no command entry the tool runs the status check, so starting it without
                // arguments verifies the installed license.
                if (param.ContainsKey(COMMAND))
                {

                    // Command values are compared exactly and case-sensitively against these
                    // dashed names.
                    if (param[COMMAND].Equals("-generate"))
                    {
                        return GenerateLicenseFile(param);
                    }
                    else if (param[COMMAND].Equals("-update"))
                    {
                        return VerifyLicenseFile(param);
                    }

                    else if (param[COMMAND].Equals("-status"))
                    {
                        return VerifyCurrentLicenseFile(param);
                    }
                    else
                    {
                        System.Console.WriteLine("Invalid Argument");
                    }
                }
                else
                {
                    return VerifyCurrentLicenseFile(param);
                }

                printUsage();
                break;
            }
            return -1;
        }
        /// <summary>
        /// Each colored write is followed by this reset, so later output goes back to the console's
        /// default colors.
        /// </summary>
        static void defaultColor()
        {
            System.Console.ResetColor();
        }

        /// <summary>
        /// Custom console print
        /// </summary>
        /// <param name="name">Label</param>
        /// <param name="value">Value to output</param>
        /// <param name="clr">Console color</param>
        private static void printInfo(string name, object value, ConsoleColor clr)
        {
            // The label is left-aligned in 40 columns: "Alarms" is followed by 34 padding spaces
            // plus the one separator space.
            string s = string.Format("{0, -40} ", name);
            System.Console.Write(s);
            System.Console.ForegroundColor = clr;
            System.Console.WriteLine(value);
            defaultColor();
        }

        /// <summary>
        /// Custom checker for license incorrect value
        /// </summary>
        private static void CheckResult(string name, object value, object _def)
        {
            // Uses object Equals on the boxed values, so an int matches only an int with the same
            // value and a bool only the same bool.
            if (value.Equals(_def))
            {
                System.Console.ForegroundColor = System.ConsoleColor.Yellow;
                System.Console.WriteLine("Warning: {0} not set to default ({1}). Check license file.", name, value);
                defaultColor();
            }
        }

        /// <summary>
        /// Custom printer for license info
        /// </summary>
        /// <param name="info">license to print</param>
        private static void printAndColorInfo(MisaLio.Server.Licensing.LicenseInfo info)
        {
            // Every line shares one color, yellow for trial licenses and green otherwise.
            bool trial = info.IsTrial;
            System.ConsoleColor c = System.ConsoleColor.Green;

            if (trial)
                c = System.ConsoleColor.Yellow;

            string s = "{3, -20} {0, -40} ";

            printInfo(s, info.ProductName, c);
            printInfo("Issue Date", info.IssueDate, c);
            printInfo("Expiry Date", info.ExpiryDate, c);
            printInfo("Licensee Name", info.LicenseeName, c);
            printInfo("Licensee Contact", info.LicenseeContact, c);
            printInfo("Live Data Points", info.LiveDataPoints, c);
            printInfo("Historical Data Points", info.HistoricalDataPoints, c);
            printInfo("Alarms", info.Alarms, c);
            printInfo("Web Clients", info.WebClients, c);
            // AlarmNotification is shown as ENABLED or DISABLED; LicenseId and IsTrial are not
            // printed as field lines.
            printInfo("Alarm Notification", info.AlarmNotification ? "ENABLED" : "DISABLED", c);

        }

    }
}
