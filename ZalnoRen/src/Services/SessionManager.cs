/*
 * Keeps the one active usage session for the app and moves it through start, pause and end.
 * StartSession keeps a session that is already running, revives the last saved one if it was
 * paused less than SessionContinueSeconds ago, or else saves the current one and creates a fresh
 * session. Pause and end save the current session and replace it with a new, unregistered one. The
 * persisted CurrentSessionStoreName ties the in-memory session to its stored file, and each
 * transition runs under a lock on the manager so transitions do not interleave.
 */
using System;
using ZalnoRen.Models;
using ZalnoRen.Common;
using System.Threading;
using System.Net.NetworkInformation;
using Microsoft.Phone.Net.NetworkInformation;

namespace ZalnoRen.Services
{
    internal class SessionManager
    {
        #region Singleton Instance

        /// <summary>
        /// Built together with the type, so Current always returns the same manager; its first
        /// session is not yet registered as current.
        /// </summary>
        private static readonly SessionManager _instance = new SessionManager();

        public static SessionManager Current
        {
            get { return _instance; }
        }

        #endregion

        #region Public Properties

        private Session _session;
        public Session ActiveSession
        {
            get { return _session; }
        }

        #endregion

        #region Constructors

        private SessionManager()
        {
            _session = new Session();
        }

        #endregion

        #region Public Methods

        public void StartSession()
        {
            lock (this)
            {
                if (!string.IsNullOrEmpty(PersistedSettings.CurrentSessionStoreName))
                {
                    // The in-memory session is already the current one, so a repeated start
                    // changes nothing.
                    if (PersistedSettings.CurrentSessionStoreName.Equals(_session.StoreName))
                    {
                        return;
                    }

                    // TryActivateCurrentSession takes the same lock, and a Monitor lock is
                    // reentrant, so the nested lock does not block.
                    if (TryActivateCurrentSession())
                    {
                        return;
                    }
                }

                // Reached when no session is current or revival failed.
                GetNewSessionAfterSaveCurrent(Action.New);
            }

            // Runs only while the stored timestamp is still DateTime.MinValue, so the first
            // session's start is kept for good.
            if (PersistedSettings.InitialTimeStamp == DateTime.MinValue)
            {
                PersistedSettings.InitialTimeStamp = _session.StartTime;
                Debugger.Log("Updated InitialTimeStamp:" + PersistedSettings.InitialTimeStamp);
            }
        }


        public void PauseSession()
        {
            GetNewSessionAfterSaveCurrent(Action.Pause);
        }

        public void EndSession()
        {
            GetNewSessionAfterSaveCurrent(Action.End);
        }

        #endregion

        #region Private Methods

        private bool TryActivateCurrentSession()
        {
            lock (this)
            {
                if (!string.IsNullOrEmpty(PersistedSettings.CurrentSessionStoreName))
                {
                    Session lastSession = SessionPersistenceManager.GetLatest();
                    Debugger.Log("Check last session.");

                    if (lastSession != null)
                    {
                        Debugger.Log("SessionContinueSeconds:" + PersistedSettings.SessionContinueSeconds + ". LastSessionEndTime:" + lastSession.EndTime + ". CurrTime:" + DateTime.Now);
                    }

                    // Revival needs the latest saved file to be the current session, a positive
                    // grace period, and an end less than that many seconds ago. With an EndTime of
                    // 12:00:00, a grace of 10 and a current time of 12:00:07, the session is
                    // revived.
                    if (lastSession != null
                        && PersistedSettings.CurrentSessionStoreName.Equals(lastSession.StoreName)
                        && PersistedSettings.SessionContinueSeconds > 0
                        && DateTime.Now.Subtract(lastSession.EndTime) < new TimeSpan(0, 0, PersistedSettings.SessionContinueSeconds)
                        )
                    {
                        Debugger.Log("Revive last session.");
                        _session = lastSession;
                        // In that example the 7 seconds away add 7000 ms to PauseTime, so the gap
                        // counts as paused time rather than active time.
                        _session.PauseTime += (long)DateTime.Now.Subtract(_session.EndTime).TotalMilliseconds;
                        return true;
                    }
                }
            }

            return false;
        }

        private void GetNewSessionAfterSaveCurrent(Action action)
        {
            lock (this)
            {
                // Only a session recorded as current is saved, so the unregistered session left
                // after a pause or end is never written.
                if (!string.IsNullOrEmpty(PersistedSettings.CurrentSessionStoreName) && PersistedSettings.CurrentSessionStoreName.Equals(_session.StoreName))
                {
                    Debugger.Log("Save active current session:" + _session.StoreName);
                    _session.EndTime = DateTime.Now;
                    SessionPersistenceManager.Save(_session);
                }

                _session = new Session();

                if (action == Action.New)
                {
                    // The network type is looked up on a separate thread and assigned to the new
                    // session, even if another one is active when that thread runs.
                    Thread t = new Thread(SetNetworkStatus);
                    t.Start(_session);

                    PersistedSettings.CurrentSessionStoreName = _session.StoreName;
                    // Each new session resets the grace period to its default of 10 seconds.
                    PersistedSettings.SessionContinueSeconds = PersistedSettings.DefaultSessionContinueSeconds;
                    Debugger.Log("Created new session:" + _session.StoreName);
                }
                else if (action == Action.End)
                {
                    // Clearing the name stops the next StartSession from reviving the ended
                    // session.
                    PersistedSettings.CurrentSessionStoreName = "";
                    Debugger.Log("Ended session.");
                }
                else
                {
                    // After a pause the stored name still points at the saved session, which lets
                    // StartSession revive it within the grace period.
                    Debugger.Log("Paused session.");
                }
            }
        }

        private void SetNetworkStatus(object session)
        {
            ((Session)session).NetworkStatus = NetworkInformationUtils.GetNetworkStatus();
        }

        #endregion

        #region Private Classes

        private enum Action
        {
            New,
            Pause,
            End
        }

        #endregion
    }
}
