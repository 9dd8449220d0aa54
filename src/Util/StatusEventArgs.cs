/*
 * Event payload carrying one NProxyStatus value, fixed at construction and exposed read-only
 * through Status.
 */
using System;
using System.IO.MemoryMappedFiles;
using PeaRoxy.Windows;

namespace GallaZa.Util
{
    public class StatusEventArgs : EventArgs
    {
        NProxyStatus status;

        public StatusEventArgs(
            NProxyStatus status)
        {
            this.status = status;
        }

        public NProxyStatus Status { get { return this.status; } }
    }
}
