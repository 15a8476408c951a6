/*
 * Sends stored sessions, other than the one being recorded, to a report endpoint as one binary
 * report, and deletes them once the server answers OK. A single shared instance guards its state
 * with a lock: _activeReportSubmissionTime marks a post in flight and _reportedStoreNames
 * remembers which sessions it carried. SendReports builds a ReportHeader from the sessions, API
 * key and device properties, serializes it into memory and posts it asynchronously.
 * AsyncPostResponseCallBack clears the in-flight mark and, on HTTP 200, deletes those sessions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using ZalnoRen.Common;
using ZalnoRen.Models;

namespace ZalnoRen.Services
{
    internal class ReportManager
    {
        #region Constants

        private const string secureUri = "https://data.talvivik.com/aar.do";
        private static readonly ReportManager _instance = new ReportManager();
        /// <summary>
        /// Plain HTTP by default; SetSecureTransport switches every later post to the HTTPS
        /// address.
        /// </summary>
        private string uri = "http://data.talvivik.com/aar.do";
        /// <summary>
        /// After three minutes without a callback, a pending post no longer blocks new sends.
        /// </summary>
        private readonly TimeSpan MaxWaitTime = new TimeSpan(0, 0, 3, 0); //3 minutes
        #endregion

        #region Properties

        /// <summary>
        /// MinValue means no post is awaiting its callback.
        /// </summary>
        private DateTime _activeReportSubmissionTime = DateTime.MinValue;
        /// <summary>
        /// A deferred Select over the sent session list, enumerated in the callback to delete
        /// exactly the sessions that were posted.
        /// </summary>
        private IEnumerable<string> _reportedStoreNames;

        #endregion
        #region Static Members

        private ReportManager()
        {
        }
        public static ReportManager Current
        {
            get { return _instance; }
        }

        #endregion

        public void SetSecureTransport()
        {
            uri = secureUri;
        }

        public void SendReportsWithDelay()
        {
            if (PersistedSettings.ReportDelay > 0)
            {
                Debugger.Log("Enforce Report Delay: " + PersistedSettings.ReportDelay);
                // Blocks the calling thread for ReportDelay seconds before sending.
                Thread.Sleep(PersistedSettings.ReportDelay * 1000); //Delay in seconds
            }
            
            SendReports();
        }

        public void SendReports()
        {
            Debugger.Log("SendReports: Start.");
            // Taking this lock orders sending against the callback, which changes the same two
            // fields.
            lock (this)
            {
                if (_activeReportSubmissionTime == DateTime.MinValue || DateTime.Now.Subtract(_activeReportSubmissionTime) > MaxWaitTime)
                {
                    try
                    {
                        var sessions = GetSessionsToReport();
                        if (sessions != null && sessions.Count > 0)
                        {
                            Debugger.Log("Sessions to send:" + sessions.Count);

                            _reportedStoreNames = sessions.Select(s => s.StoreName);
                            var lastSession = sessions[sessions.Count - 1];
                            // Uses the active session's StartTime when it is the persisted current
                            // session, otherwise the last reported session's StartTime.
                            var sessionTimeStamp = SessionManager.Current.ActiveSession.StoreName.Equals(PersistedSettings.CurrentSessionStoreName)
                                                       ? SessionManager.Current.ActiveSession.StartTime 
                                                       : lastSession.StartTime;
                            var properties = GetAllProperties();
                            var report = new ReportHeader(PersistedSettings.APIKey, lastSession.AppVersion, sessionTimeStamp, properties, sessions);
                            Debugger.Log("LastSession:" + lastSession.StoreName);
                            var postUtils = new AsyncPostUtils();
                            var memstream = new System.IO.MemoryStream();
                            report.Write(new CustomBinaryWriter(memstream));
                            Debugger.Log("Post. URI:" + uri + ". DataSize:" + memstream.Length + ". Sessions:" + string.Join(",", _reportedStoreNames.ToArray()));
                            // Set just before posting. If Post throws, the catch leaves it set, so
                            // sends are skipped until MaxWaitTime passes.
                            _activeReportSubmissionTime = DateTime.Now;
                            postUtils.Post(new Uri(uri, UriKind.Absolute), memstream.ToArray(), AsyncPostResponseCallBack);
                        }
                        Debugger.Log("SendReports: End.");
                    }
                    catch (Exception e)
                    {
                        // Failures are only logged, and the sessions stay stored for a later
                        // attempt.
                        Debugger.Log(Debugger.LogLevel.Error, "Failed to post session report. Exception:" + e.StackTrace);
                    }
                }
                else
                {
                    Debugger.Log("SendReports: Skipped while waiting previous request call back.");
                }
            }
        }

        private List<Session> GetSessionsToReport()
        {
            var sessions = SessionPersistenceManager.GetAll();
            if (sessions != null && sessions.Count > 0 && !string.IsNullOrEmpty(PersistedSettings.CurrentSessionStoreName))
                sessions = sessions.Where(s => !s.StoreName.Equals(PersistedSettings.CurrentSessionStoreName)).ToList();
            return sessions;
        }

        public void AsyncPostResponseCallBack(HttpWebResponse response)
        {
            lock (this)
            {
                // Cleared on any response, including a null or failed one, so the next SendReports
                // may post again.
                _activeReportSubmissionTime = DateTime.MinValue;
                Debugger.Log(response == null ? "Response is null." : "Response StatusCode:" + response.StatusCode);
                // Only a 200 response deletes sessions; any other outcome keeps them for
                // resending.
                if (response != null && response.StatusCode == HttpStatusCode.OK)
                {
                    if (_reportedStoreNames != null)
                    {
                        Debugger.Log("Delete Reported Sessions.");
                        foreach (var storeName in _reportedStoreNames)
                            SessionPersistenceManager.Delete(storeName);
                    }
                }
            }
            
        }

        #region Private Utilities

        private static List<Property> GetAllProperties()
        {
            var properties = new List<Property>();
            var osVersion = Environment.OSVersion;
            // The Version object is turned into its string form through Convert.ToString.
            var osProperty = PropertyUtils.ToProperty("device.os.version", osVersion.Version);
            Property deviceManufacturerProperty;
            PropertyUtils.TryGetDeviceProperty("DeviceManufacturer", out deviceManufacturerProperty);
            Property deviceNameProperty;
            PropertyUtils.TryGetDeviceProperty("DeviceName", out deviceNameProperty);
            // Joins manufacturer and device name with a dot; e.g. "A" and "B" give "A.B", and with
            // both missing the value is ".".
            var modelProperty = PropertyUtils.ToProperty("device.model", (deviceManufacturerProperty != null ? deviceManufacturerProperty.Value : "") + "." + (deviceNameProperty != null ? deviceNameProperty.Value : ""));
            properties.Add(osProperty);
            properties.Add(modelProperty);
            return properties;
        }

        private static void TryInsertDeviceProperty(List<Property> properties, string propertyName)
        {
            Property property;
            // Adds the property only when it is found; a miss leaves the list unchanged.
            if (PropertyUtils.TryGetDeviceProperty(propertyName, out property))
                properties.Add(property);
        }

        private static void TryInsertUserProperty(List<Property> properties, string propertyName)
        {
            Property property;
            if (PropertyUtils.TryGetUserProperty(propertyName, out property))
                properties.Add(property);
        }

        #endregion
    }
}
