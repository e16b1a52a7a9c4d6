// Stand-in for NTwain's TransferErrorEventArgs.
namespace NTwain;

using System;
using NTwain.Data;

/// <summary>A transfer that failed.</summary>
public sealed class TransferErrorEventArgs : EventArgs
{
    internal TransferErrorEventArgs(ReturnCode returnCode)
    {
        ReturnCode = returnCode;
    }

    /// <summary>Why the transfer failed.</summary>
    public ReturnCode ReturnCode { get; }
}
