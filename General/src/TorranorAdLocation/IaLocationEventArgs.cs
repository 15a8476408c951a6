/*
 * Event arguments that carry a single location string, set once by the constructor.
 */
using System;

namespace TorranorAdLocation
{
    public class IaLocationEventArgs : EventArgs
    {
        public string location;
        public IaLocationEventArgs(string location)
        {
            this.location = location;
        }
    }
}
