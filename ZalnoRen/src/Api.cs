/*
 * Static entry point that apps call to record analytics. Every call forwards to
 * SessionManager.Current, mostly to its ActiveSession, or to ReportManager.Current, and Api keeps
 * no state beyond its singleton. StartSession must come first so the API key is saved and a
 * session exists, and the setters and logging calls then change that session. The phone's
 * Deactivated and Closing events pause or end the session through handlers that the constructor
 * attaches, and starting or pausing a session also triggers report sending.
 */
using System;
using System.IO.IsolatedStorage;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Net.NetworkInformation;

using ZalnoRen.Common;
using ZalnoRen.Models;
using ZalnoRen.Services;

namespace ZalnoRen
{
    public sealed class Api
    {
        /// <summary>
        /// This is the only instance; creating it runs the constructor, which attaches the phone
        /// lifecycle handlers.
        /// </summary>
        private static readonly Api _instance = new Api();
        static Api() { }

        private Api()
        {
            Debugger.Log("Initialize API.");
            RegisterEvents();
            Debugger.Log("End Initialize API.");
        }

        ///
        /// Session Management APIs.
        /// StartSession: When the app launches, this should be called before any others.
        /// EndSession: When the app closes, this should be called after any others.
        ///

        public static void StartSession(string apiKey)
        {
            try
            {
                Debugger.Log("Call StartSession.");
                PersistedSettings.APIKey = apiKey;

                SessionManager.Current.StartSession();

                Debugger.Log("Call SendReports.");
                // Reports are sent on a new thread, so StartSession returns without waiting for
                // SendReportsWithDelay.
                Thread thread = new Thread(ReportManager.Current.SendReportsWithDelay);
                thread.Start();
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, so a failure inside StartSession does not
                // propagate to the host app.
                Debugger.Log(Debugger.LogLevel.Error, "Suppress error." + ex.StackTrace);
            }
        }

        public static void EndSession()
        {		
            try
            {
                Debugger.Log("Call EndSession.");
                SessionManager.Current.EndSession();
            }
            catch (Exception ex)
            {
                Debugger.Log(Debugger.LogLevel.Error, "Suppress error." + ex.StackTrace);
            }
        }

        ///
        /// API Feature setting APIs
        ///

        public static void SetVersion(string version)
        {
            Debugger.Log("SetVersion. New Value:" + version);
            // Unlike the session calls, this method and the setters below have no try/catch, so
            // any exception they raise reaches the app.
            SessionManager.Current.ActiveSession.AppVersion = version;
        }

        public static void SetSessionContinueSeconds(int seconds)
        {
            Debugger.Log("SetSessionContinueSeconds. New Value:" + seconds);
            // Kept in PersistedSettings, not on the active session like the user details below.
            PersistedSettings.SessionContinueSeconds = seconds;
        }

        ///
        /// Internal event listener methods.
        ///

        private static void PauseSession()
        {
            try
            {
                Debugger.Log("Call PauseSession.");
                // On deactivation the session is paused first, and then reports are sent on the
                // calling thread, unlike the background send at start.
                SessionManager.Current.PauseSession();

                Debugger.Log("Call SendReports().");
                ReportManager.Current.SendReports();
            }
            catch (Exception ex)
            {
                Debugger.Log(Debugger.LogLevel.Error, "Suppress error." + ex.StackTrace);                
            }
        }

        public static void SetSecureTransportEnabled()
        {
            // Takes no argument, so it can only switch secure transport on.
            ReportManager.Current.SetSecureTransport();
        }

        public static void SetUserId(string userId)
        {
            Debugger.Log("SetUserId. New Value:" + userId);
            SessionManager.Current.ActiveSession.UserId = userId;
        }

        public static void SetAge(int age)
        {
            Debugger.Log("SetAge. New Value:" + age);
            SessionManager.Current.ActiveSession.SetAge(age);
        }

        public static void SetGender(Gender gender)
        {
            Debugger.Log("SetGender. New Value:" + gender.ToString());
            SessionManager.Current.ActiveSession.UserGender = gender;
        }

        public static void SetLocation(double latitude, double longitude, float accuracy)
        {
            Debugger.Log("SetLocation. New Value: Latitude:" + latitude + ". Longitude:" + longitude + ". Accuracy:" + accuracy);            
            SessionManager.Current.ActiveSession.Location = new ZalnoRen.Models.Location(latitude, longitude, accuracy);
        }

        ///
        /// Event Management APIs.
        /// LogEvent: Must have a session active, in order to track.
        ///

        public static void LogEvent(string eventName)
        {
            // Every overload builds an EventLog with a non-null parameter list, so the shared
            // LogEvent can read Parameters.Count without a null check.
            LogEvent(new EventLog(eventName, false, new List<EventParameter>()));
        }

        public static void LogEvent(string eventName, List<Parameter> parameters)
        {
            LogEvent(new EventLog(eventName, false, ToEventParameters(parameters)));
        }

        public static void LogEvent(string eventName, bool timed)
        {
            LogEvent(new EventLog(eventName, timed, new List<EventParameter>()));
        }

        public static void LogEvent(string eventName, List<Parameter> parameters, bool timed)
        {
            LogEvent(new EventLog(eventName, timed, ToEventParameters(parameters)));
        }

        public static void EndTimedEvent(string eventName)
        {
            EndTimedEvent(eventName, new List<Parameter>());
        }

        public static void EndTimedEvent(string eventName, List<Parameter> parameters)
        {
            Debugger.Log("EndTimedEvent. Name:" + eventName + ". NumParams:" + parameters.Count);
            SessionManager.Current.ActiveSession.EndTimedEvent(eventName, ToEventParameters(parameters));
        }

        public static void LogError(string message, Exception exception)
        {
            Debugger.Log("LogError. Message:" + message);

            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();            
            // Frame 0 is LogError itself, so frame 1 is its caller, and that caller's declaring
            // type name is stored as the error's class. The message fills both text fields of the
            // ErrorLog, and the entry is stamped with local time.
            string className = st.GetFrame(1).GetMethod().DeclaringType.FullName;
            SessionManager.Current.ActiveSession.AddErrorLog(new ErrorLog(message, message, className, DateTime.Now));
        }

        public static void LogPageView()
        {
            Debugger.Log("LogPageView.");
            // Page views are only counted and are not recorded one by one.
            SessionManager.Current.ActiveSession.PageViewCount += 1;
        }

        private static void LogEvent(EventLog eventLog)
        {
            Debugger.Log("LogEvent. Name:" + eventLog.Name + ". Timed:" + eventLog.Timed + ". NumParameters:" + eventLog.Parameters.Count);
            SessionManager.Current.ActiveSession.AddEventLog(eventLog);
        }

        private static List<EventParameter> ToEventParameters(List<Parameter> parameters)
        {
            // Null input gives an empty list; otherwise each Parameter is wrapped in an
            // EventParameter in the same order.
            List<EventParameter> eventParameters = new List<EventParameter>();
            if (parameters != null)
            {
                foreach (Parameter parameter in parameters)
                {
                    eventParameters.Add(new EventParameter(parameter));
                }
            }
            return eventParameters;
        }

        private void RegisterEvents()
        {
            // Deactivated pauses the session and Closing ends it, so both happen even if the app
            // makes no call.
            PhoneApplicationService.Current.Deactivated += new EventHandler<DeactivatedEventArgs>(OnDeactivated);
            PhoneApplicationService.Current.Closing += new EventHandler<ClosingEventArgs>(OnClosing);
        }

        void OnDeactivated(object s, DeactivatedEventArgs e)
        {
            PauseSession();
        }

        void OnClosing(object s, ClosingEventArgs e)
        {
            EndSession();
        }
    }
}
