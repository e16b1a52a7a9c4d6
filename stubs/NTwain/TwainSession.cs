// Stand-in for NTwain's TwainSession: opens the folder source manager and raises the transfer events.
namespace NTwain;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NTwain.Data;

/// <summary>
/// A session with the stand-in source manager: one <see cref="DataSource"/> per file of the
/// folder that <see cref="PlatformInfo.ExpectedDsmPath"/> names.
/// </summary>
public sealed class TwainSession
{
    private bool isOpen;

    /// <summary>Creates a session for the application <paramref name="appId"/>.</summary>
    public TwainSession(TWIdentity appId)
    {
    }

    /// <summary>Raised when a source has transferred one image.</summary>
    public event EventHandler<DataTransferredEventArgs>? DataTransferred;

    /// <summary>Raised when reading the image failed.</summary>
    public event EventHandler<TransferErrorEventArgs>? TransferError;

    /// <summary>Raised when the user closed the driver's dialog without scanning.</summary>
    public event EventHandler? TransferCanceled;

    /// <summary>Raised last, when the source is done with the scan, whatever its outcome.</summary>
    public event EventHandler? SourceDisabled;

    /// <summary>Success when the source manager's folder exists, else Failure.</summary>
    public ReturnCode Open()
    {
        isOpen = PlatformInfo.Current.DsmExists;

        return isOpen ? ReturnCode.Success : ReturnCode.Failure;
    }

    /// <summary>Closes the session.</summary>
    public ReturnCode Close()
    {
        isOpen = false;

        return ReturnCode.Success;
    }

    /// <summary>The sources of an open session, in ordinal order of file name.</summary>
    public IEnumerable<DataSource> GetSources()
    {
        if (!isOpen)
        {
            return Enumerable.Empty<DataSource>();
        }

        return Directory.GetFiles(PlatformInfo.Current.ExpectedDsmPath)
            .OrderBy(Path.GetFileName, StringComparer.Ordinal)
            .Select(file => new DataSource(this, file))
            .ToList();
    }

    /// <summary>
    /// Scans <paramref name="file"/> as one page: its bytes are the image, an empty file is a
    /// cancel, a read failure a transfer error; <see cref="SourceDisabled"/> comes last.
    /// </summary>
    internal void Transfer(string file)
    {
        byte[]? image;

        try
        {
            image = File.ReadAllBytes(file);
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
        {
            image = null;
        }

        if (image == null)
        {
            TransferError?.Invoke(this, new TransferErrorEventArgs(ReturnCode.Failure));
        }
        else if (image.Length == 0)
        {
            TransferCanceled?.Invoke(this, EventArgs.Empty);
        }
        else
        {
            DataTransferred?.Invoke(this, new DataTransferredEventArgs(image));
        }

        SourceDisabled?.Invoke(this, EventArgs.Empty);
    }
}
