/*
 * Pairs an AutomaticDestination with a DateTime in an immutable holder that sets both values once
 * in the constructor and only reads them back through getters.
 */
using JumpList.Automatic;
using System;

namespace Plugins.CustomTitle
{
    public class AutomaticDestinationWithTimestamp
    {
        readonly AutomaticDestination automaticDestination;
        readonly DateTime timestamp;

        public AutomaticDestination AutomaticDestination
        {
            get { return this.automaticDestination; }
        }

        public DateTime Timestamp
        {
            get { return this.timestamp; }
        }

        /// <summary>
        /// No null check is made, so the caller's values are stored as given.
        /// </summary>
        public AutomaticDestinationWithTimestamp(AutomaticDestination automaticDestination, DateTime timestamp)
        {
            this.automaticDestination = automaticDestination;
            this.timestamp = timestamp;
        }
    }
}
