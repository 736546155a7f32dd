/*
 * Gates web requests on the license terms. The constructor loads and verifies the license file
 * from the common application data folder, falls back to the built-in trial license on any
 * failure, and caches the expiry. CheckClient refuses every request after expiry, lets local
 * requests through uncounted, and caps distinct remote IP addresses at the licensed WebClients
 * count, reclaiming slots idle for more than 30 seconds. The license, expiry and client table are
 * static, so each construction reloads them for every instance, and the shared table is guarded by
 * a lock.
 */
using System;
using System.IO;
using System.Collections.Generic;
using MisaLio.Server.Diagnostics;
using MisaLio.Server.Licensing;
using System.Web;

namespace MisaLio.Server.Licensing
{
    class LicenseGate
    {
        public enum AccessResult
        {
            Allowed,
            Expired,
            TooManyClients,
            /// <summary>
            /// Alias with the same underlying value as Allowed, so either name compares equal.
            /// </summary>
            OK = Allowed
        }

        private static LicenseInfo _licenseInfo;
        private static DateTime _licenseExpired;

        // client ip address to DateTime of last connection
        private static Dictionary<string, DateTime> _webClients = new Dictionary<string, DateTime>();

        public LicenseGate()
        {
            // Pre-set so the catch can still log something if building the path itself throws.
            string pathLicenseFile = string.Empty;
            try
            {
                pathLicenseFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                                               , StaticSettings.AppDataFolderName
                                               , LicenseManager.LicenseFileName);
                _licenseInfo = LicenseManager.LoadLicense(pathLicenseFile, LicenseManager.PublicKeyXml);
            }
            catch (Exception ex)
            {
                _licenseInfo = LicenseManager.CreateTrialLicense();
                TraceUtil.Error("Failed to load license from {0}. Falling back to hardcoded trial license. {1}", pathLicenseFile, ex.Message);
            }

            // An unparsable ExpiryDate yields DateTime.MinValue, which makes every later
            // CheckClient return Expired.
            _licenseExpired = _licenseInfo.GetExpiryDate();
        }

        public AccessResult CheckClient(HttpContext httpContext)
        {
            // Checked before the local shortcut, so after expiry even local requests are refused.
            if (_licenseExpired <= DateTime.UtcNow)
            {
                TraceUtil.Error("License has expired just at {0}", _licenseExpired.ToString(LicenseManager.DateTimeFormat));
                return AccessResult.Expired;
            }

            // Local requests return before the table is touched, so they never take up a slot.
            if (httpContext.Request.IsLocal)
            {
                return AccessResult.Allowed;
            }

            var now = DateTime.UtcNow;

            // Serializes concurrent requests, since the shared Dictionary is not safe for parallel
            // writes.
            lock (_webClients)
            {
                // A known address is always allowed and only refreshes its timestamp, even when
                // the table is full.
                if (_webClients.ContainsKey(httpContext.Request.UserHostAddress))
                {
                    // this is an old client
                    _webClients[httpContext.Request.UserHostAddress] = now;
                }
                else
                {
                    // this is a new client
                    if (_webClients.Count < _licenseInfo.WebClients)
                    {
                        // a new slot is available for the new client
                        _webClients.Add(httpContext.Request.UserHostAddress, now);
                    }
                    else
                    {
                        // see if we can release some of the slots
                        List<string> inActiveWebClients = new List<string>();
                        // Example with WebClients 1: client A was last seen 40 s ago and client B
                        // arrives; A exceeds 30 s, is evicted, and B takes the slot. Had A been
                        // seen 10 s ago, B would get TooManyClients.
                        foreach (string hostAddress in _webClients.Keys)
                        {
                            var lastRequestTime = _webClients[hostAddress];
                            var timeSpan = now.Subtract(lastRequestTime);
                            if (timeSpan.TotalSeconds > 30)
                            {
                                // a web page is usualy refreshed every 30 seconds, so the client associated to that IP must have closed the window/tab/browser
                                inActiveWebClients.Add(hostAddress);
                            }
                        }
                        // Removal happens in a second loop because changing a Dictionary while
                        // enumerating its Keys throws.
                        foreach (string hostAddress in inActiveWebClients)
                        {
                            _webClients.Remove(hostAddress);
                        }
                        if (_webClients.Count < _licenseInfo.WebClients)
                        {
                            // a new slot is available for the new client
                            _webClients.Add(httpContext.Request.UserHostAddress, now);
                        }
                        else
                        {
                            TraceUtil.Error("License has been granted to {1} web clients - no spare slot for {0}", httpContext.Request.UserHostAddress, _licenseInfo.WebClients);
                            return AccessResult.TooManyClients;
                        }
                    }
                }
                return AccessResult.Allowed;
            }
        }
    }
}
