/*
 * Saves each session as its own file, named by its StoreName, under BaseDir. It lists and loads
 * session files by Session.FilePrefix and keeps their count at MaxSessionsStored. Save stamps the
 * end time, writes the file and then trims the set. GetLatest picks the last name in the listing
 * that IsolatedStorageUtils returns, and SessionManager uses it to decide whether a paused session
 * can be revived.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using ZalnoRen.Common;
using ZalnoRen.Models;

namespace ZalnoRen.Services
{
    internal class SessionPersistenceManager
    {
        #region Public Static Constants

        public const string BaseDir = "Flurry";
        #endregion


        #region Private Constructor

        /// <summary>
        /// Only the singleton field below calls this constructor; it makes sure the base directory
        /// exists.
        /// </summary>
        private SessionPersistenceManager()
        {
            IsolatedStorageUtils.CreateDirectoryIfNotFound(BaseDir);
        }

        #endregion

        #region Public Static Methods

        public static List<Session> GetAll()
        {
            return IsolatedStorageUtils.GetAll<Session>(BaseDir, Session.FilePrefix);
        }


        public static Session GetLatest()
        {
            string[] files = IsolatedStorageUtils.GetAllFileNames(BaseDir, Session.FilePrefix);
            // With no saved files this returns null, which SessionManager treats as nothing to
            // revive.
            if (files.Count() > 0)
            {
                Debugger.Log("Latest:" + files[files.Count() - 1]);
                return IsolatedStorageUtils.Get<Session>(BaseDir, files[files.Count() - 1]);
            }
            else
                return null;
        }

        public static void Save(Session session)
        {
            // Overwrites any end time the caller set with the moment of saving.
            session.EndTime = DateTime.Now;
            IsolatedStorageUtils.Save(BaseDir, session.StoreName, session);
            EnforceMaxSessionsStored();
        }

        public static void Delete(string storeName)
        {
            Debugger.Log("Delete StoreName:" + storeName);
            IsolatedStorageUtils.Delete(BaseDir, storeName);
        }

        public static List<Session> GetSessionsFromBinary()
        {
            List<Session> sessions = new List<Session>();
            string[] saveFiles = IsolatedStorageUtils.GetAllFileNames(BaseDir, Session.FilePrefix);
            foreach (string fileName in saveFiles)
            {
                byte[] sessionData = IsolatedStorageUtils.GetBinaryData(SessionPersistenceManager.BaseDir, fileName);
                sessions.Add(IsolatedStorageUtils.ConvertBinaryData<Session>(sessionData));
            }
            return sessions;
            
        }
        #endregion

        #region Private Static Methods

        private static void EnforceMaxSessionsStored()
        {
            // Locking on the type serializes trims, so two callers never delete from the same
            // listing at once.
            lock (typeof(SessionPersistenceManager))
            {
                string[] files = IsolatedStorageUtils.GetAllFileNames(BaseDir, Session.FilePrefix);
                if (files.Length > PersistedSettings.MaxSessionsStored)
                {
                    // Files are deleted from the front of the listing: with 12 files and a limit
                    // of 10, files[0] and files[1] are removed.
                    for (int i = 0; i < files.Length - PersistedSettings.MaxSessionsStored; i++)
                    {
                        Debugger.Log("EnforceMaxSessionsStored. Remove:" + files[i]);
                        IsolatedStorageUtils.Delete(BaseDir, files[i]);
                    }
                }
            }
        }

        #endregion

        #region Singleton Instance

        private static readonly SessionPersistenceManager _instance = new SessionPersistenceManager();
        static SessionPersistenceManager() { }

        #endregion
    }
}
