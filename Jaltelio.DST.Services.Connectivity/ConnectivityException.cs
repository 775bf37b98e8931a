/*
 * Exception the connectivity services throw for missing profiles, elements and ports, and for
 * duplicate element names.
 */
namespace Jaltelio.DST.Services.Connectivity
{
    using System;

    public class ConnectivityException : Exception
    {
        public ConnectivityException(string message)
            : base(message)
        {
        }
    }
}
