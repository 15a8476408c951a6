/*
 * A popup whose buttons each log an analytics event through Flurry and then open a fixed web page
 * in the phone's browser; tapping the dimmed backdrop hides it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ZalnoRen.Models;
using Microsoft.Phone.Controls;
using System.Windows.Resources;
using System.IO.IsolatedStorage;

namespace General.UI
{
	public partial class SocialNetWindow : UserControl
	{

		public SocialNetWindow()
		{
			InitializeComponent();
		}

		private void FacebookIm_Click(object sender, RoutedEventArgs e)
		{
			// The logging is wrapped so that an analytics failure never stops the browser from
			// opening; every handler below repeats this pattern.
			try
			{
				ZalnoRen.Api.LogEvent("ToFacebook");
			}
			catch
			{

			}
			// Show launches the system browser with this address.
			Microsoft.Phone.Tasks.WebBrowserTask wbt = new Microsoft.Phone.Tasks.WebBrowserTask();
			wbt.Uri = new Uri("https://www.facebook.com/examplestudio.game");
			wbt.Show();
		}

		private void TwitterIm_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				ZalnoRen.Api.LogEvent("ToTwitter");
			}
			catch
			{

			}
			Microsoft.Phone.Tasks.WebBrowserTask wbt = new Microsoft.Phone.Tasks.WebBrowserTask();
			wbt.Uri = new Uri("https://twitter.com/#!/examplestudio");
			wbt.Show();
		}




		private void GalvitraIm_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				ZalnoRen.Api.LogEvent("ToWebsite");
			}
			catch
			{

			}
			Microsoft.Phone.Tasks.WebBrowserTask wbt = new Microsoft.Phone.Tasks.WebBrowserTask();
			wbt.Uri = new Uri("http://www.examplestudio.example/");
			wbt.Show();
		}

		private void youtubeIm_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				ZalnoRen.Api.LogEvent("ToYoutube");
			}
			catch
			{

			}
			Microsoft.Phone.Tasks.WebBrowserTask wbt = new Microsoft.Phone.Tasks.WebBrowserTask();
			wbt.Uri = new Uri("http://m.youtube.com/user/examplestudio");
			wbt.Show();
		}

		private void Grid_Tap(object sender, System.Windows.Input.GestureEventArgs e)
		{
			// The control is collapsed rather than removed, so its owner can show it again by
			// setting Visibility.
			this.Visibility = System.Windows.Visibility.Collapsed;
		}


	}
}
