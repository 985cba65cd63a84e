/*
 * Event data carrying an error text for error notifications.
 */
using System;

namespace FenvaVo
{
    public class ErrorEventArgs : EventArgs
    {
        public string ErrorMessage { get; set; }
    }
}
