/*
 * Reads the application version from the WMAppManifest.xml app manifest by loading it, moving to
 * its first App element and returning one attribute of that element.
 */
using System;
using System.Xml.Linq;

namespace ZalnoRen.Common
{
    internal class AppAttributeUtils
    {
        public static string GetAppVersion()
        {
            return GetAppAttribute("Version");
        }

        #region Private Utilities

        private static readonly bool ExceptionAtReadFailure;

        private static string GetAppAttribute(string attributeName)
        {
            var myXDocument = XDocument.Load("WMAppManifest.xml");
            if (myXDocument != null)
                using (var reader = myXDocument.CreateReader(ReaderOptions.None))
                {
                    reader.ReadToDescendant("App");
                    // When no App element exists, ReadToDescendant leaves the reader off a start
                    // element. The method then throws only if ExceptionAtReadFailure is set, and
                    // otherwise returns null.
                    if (!reader.IsStartElement())
                    {
                        if (ExceptionAtReadFailure)
                            throw new FormatException("WMAppManifest.xml is missing.");
                        else
                            return null;
                    }
                    return reader.GetAttribute(attributeName);
                }
            return null;
        }

        #endregion
    }
}
