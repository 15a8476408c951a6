/*
 * Keeps XNA framework events flowing inside a Silverlight application service. It calls
 * FrameworkDispatcher.Update once on construction, then on every tick of a DispatcherTimer. The
 * timer runs at the interval given to the constructor, between StartService and StopService.
 */
using System;
using Microsoft.Xna.Framework;
using System.Windows.Threading;
using System.Windows;

namespace General.Utils{
    public class XNAAsyncDispatcher : IApplicationService
    {
        DispatcherTimer _frameworkDispatcherTimer;

        public XNAAsyncDispatcher(TimeSpan dispatchInterval)
        {
            FrameworkDispatcher.Update();

            _frameworkDispatcherTimer = new DispatcherTimer();
            _frameworkDispatcherTimer.Tick += frameworkDispatcherTimer_Tick;
            _frameworkDispatcherTimer.Interval = dispatchInterval;
        }

        void IApplicationService.StartService(ApplicationServiceContext context)
        {
            _frameworkDispatcherTimer.Start();
        }

        void IApplicationService.StopService()
        {
            _frameworkDispatcherTimer.Stop();
        }

        private void frameworkDispatcherTimer_Tick(object sender, EventArgs e)
        {
            FrameworkDispatcher.Update();
        }
    }
}
