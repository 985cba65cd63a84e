/*
 * Declares a settable logging flag and an event that reports changes to it.
 */
using System;
using FenvaVo;

namespace InsiderServer.Common
{
    public interface ILogController
    {
        bool IsLoggingActive { get; set; }

        event EventHandler<FlagChangedEventArgs> IsLoggingActiveChanged;
    }
}
