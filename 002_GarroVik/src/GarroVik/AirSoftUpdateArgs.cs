/*
 * Holds an available update's details for event handlers: version strings, download, log and
 * navigation URLs, a hash, an inner version number, and skip and force flags.
 */
using System;

namespace GarroVik
{
    public class AirSoftUpdateArgs : EventArgs
    {
        public string CurrentVersion { get; set; }
        public string NewVersion { get; set; }
        public string FileDownloadUrl { get; set; }
        public string UpdateLogUrl { get; set; }
        public string NavigateUrl { get; set; }
        public string HashCode { get; set; }
        public int InnerVersion { get; set; }
        public bool CanIgnore { get; set; }
        public bool IsForce { get; set; }

        public AirSoftUpdateArgs():base()
        {

        }
    }
}
