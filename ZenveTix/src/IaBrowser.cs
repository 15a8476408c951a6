/*
 * Opens the given address in the phone's external web browser through the platform's
 * WebBrowserTask.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Tasks;

namespace ZenveTix
{
    public class IaBrowser
    {
        public static void OpenBrowser(Uri uri)
        {
            WebBrowserTask task = new WebBrowserTask();
            task.Uri = uri;
            task.Show();
        }
    }
}
