/*
 * Hosts a banner ad, but only in trial mode. Providers sit in an ordered list, and when one
 * reports an error, has no ad or fails to display, it is removed and the next is tried. Once the
 * list is empty an AdDuplex banner is shown. Loaded starts with the provider named by FirstBanner,
 * or falls back to ShowRandomAd. A location lookup adds the device location to the Torranor
 * parameters when it arrives.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using General.Utils;
using MobFox.Ads;
using General.GameClasses;
using ZenveTix;
using Microsoft.Advertising.Mobile.UI;
using System.Net.NetworkInformation;
using System.Threading;


namespace General.UI
{
    public partial class AdHell : UserControl
    {

        /// <summary>
        /// This property hides the base Visibility rather than overriding it, so the trial check
        /// applies only when the property is set through an AdHell reference.
        /// </summary>
        public Visibility Visibility
        {
            get
            {
                return base.Visibility;
            }
            set
            {
                if (!App.IsTrial)
                {
                    base.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    base.Visibility = value;
                }
            }
        }
        
        MobFox.Ads.AdControl MFoxAd;       
        Dictionary<TorranorAd.IaOptionalParams, string> optionalParams = new Dictionary<TorranorAd.IaOptionalParams, string>();        
        Random Rand = new Random();
        List<ShowAdDelegate> AdsList = new List<ShowAdDelegate>();

        System.Threading.Timer TurnTimer;
        Microsoft.Advertising.Mobile.UI.AdControl Ms_Ad;
        public string FirstBanner { get; set; }
        
        public AdHell()
        {
            InitializeComponent();
            // Outside trial mode the control is collapsed before any location watch or provider
            // list is set up.
            if (!App.IsTrial)
            {
                base.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }
            TorranorAdLocation.IaLocationClass iaLocation = new TorranorAdLocation.IaLocationClass();
            iaLocation.Done += new EventHandler<TorranorAdLocation.IaLocationEventArgs>(iaLocation_Done);
            iaLocation.StartWatchLocation();
           
            // The list order is the fallback order: MS, then MobFox, then Torranor.
            AdsList.Add(new ShowAdDelegate(ShowMSad));
            AdsList.Add(new ShowAdDelegate(ShowMobFoxad));
            AdsList.Add(new ShowAdDelegate(ShowTorranorAd));
        }

        void iaLocation_Done(object sender, TorranorAdLocation.IaLocationEventArgs e)
        {
            // The location arrives asynchronously, so a Torranor request made before this runs
            // goes out without it.
            if (e != null && e.location != null)
                optionalParams.Add(TorranorAd.IaOptionalParams.Key_Location, e.location);
        }


        void ShowMSad()
        {
            Ms_Ad = new Microsoft.Advertising.Mobile.UI.AdControl("00000000-0000-0000-0000-000000000000", "YOUR_AD_UNIT_ID", true);
            Ms_Ad.IsAutoCollapseEnabled = true;
            Ms_Ad.Width = 480;
            Ms_Ad.Height = 80;
            Ms_Ad.ErrorOccurred += new EventHandler<Microsoft.Advertising.AdErrorEventArgs>(Ms_Ad_ErrorOccurred);

            LayoutRoot.Children.Add(Ms_Ad);
            
        }

        void Ms_Ad_ErrorOccurred(object sender, Microsoft.Advertising.AdErrorEventArgs e)
        {
            Ms_Ad.ErrorOccurred -= new EventHandler<Microsoft.Advertising.AdErrorEventArgs>(Ms_Ad_ErrorOccurred);
            // Delegates compare equal when they have the same target and method, so this new
            // delegate removes the existing list entry.
            AdsList.Remove(new ShowAdDelegate(ShowMSad));
            
            ShowRandomAd();
        }

        void ShowMobFoxad()
        {
            MFoxAd = new MobFox.Ads.AdControl();
            MFoxAd.PublisherID = "YOUR_MOBFOX_PUBLISHER_ID";
            MFoxAd.NoAd += new NoAdEventHandler(Ad_NoAd);

           
            LayoutRoot.Children.Add(MFoxAd);
            
        }

        void Ad_NoAd(object sender, NoAdEventArgs args)
        {
            // The handler is unsubscribed so that this control cannot start the fallback a second
            // time.
            MFoxAd.NoAd -= new NoAdEventHandler(Ad_NoAd);
            AdsList.Remove(new ShowAdDelegate(ShowMobFoxad));
            
            ShowRandomAd();
        }


        void ShowTorranorAd()
        {
            // A false result means no banner was placed, and it is handled the same way as a
            // provider error.
            if (!TorranorAd.DisplayAd("YOUR_TORRANOR_APP_ID", TorranorAd.IaAdType.IaAdType_Banner, LayoutRoot, 30, optionalParams))
            {
                AdsList.Remove(new ShowAdDelegate(ShowTorranorAd));
                ShowRandomAd();
            }
            
        }

        void ShowAdduplexAd()
        {
            AdDuplex.AdControl ad = new AdDuplex.AdControl()
            {
                AppId = "YOUR_ADDUPLEX_APP_ID",
                RefreshInterval = 30
            }; 
            LayoutRoot.Children.Add(ad);
        }

        /// <summary>
        /// Despite its name, this always calls the first provider still in the list.
        /// </summary>
        void ShowRandomAd()
        {
            // The work is queued on the UI dispatcher so that controls are created on the UI
            // thread after the calling handler returns.
            Dispatcher.BeginInvoke(() =>
            {
               try
                {
                    if (AdsList.Count == 0)
                        ShowAdduplexAd();
                    else
                      AdsList[0]();
                }
               catch (Exception ex)
               { if (AdsList.Count == 0) return;
                   // If the current provider throws, it is dropped and the next one is tried. Each
                   // retry shortens the list, and the empty-list branch ends the chain.
                   AdsList.RemoveAt(0);
                   ShowRandomAd(); 
               }
            });
            
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
            // A null or unrecognised FirstBanner falls to the default fallback chain. A named
            // provider that fails also drops out of the list and hands over to that chain.
            switch (FirstBanner)
            {
                case "MS":
                    ShowMSad();
                    break;
                case "AdDuplex":
                    ShowAdduplexAd();
                    break;
                case "MobFox":
                    ShowMobFoxad();
                    break;
                case "Torranor":
                    ShowTorranorAd();
                    break;
                default:
                    ShowRandomAd();
                    break;
            }
        }
    }


}
