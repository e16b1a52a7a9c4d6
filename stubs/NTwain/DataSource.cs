// Stand-in for NTwain's DataSource: a scanner is one file of the source manager's folder.
namespace NTwain;

using System;
using System.IO;
using System.Threading;
using NTwain.Data;

/// <summary>One scanner of the stand-in: a file whose bytes are the page it scans.</summary>
public sealed class DataSource
{
    private readonly TwainSession session;

    private readonly string file;

    internal DataSource(TwainSession session, string file)
    {
        this.session = session;
        this.file = file;
        Name = Path.GetFileNameWithoutExtension(file);
    }

    /// <summary>The file name without its extension.</summary>
    public string Name { get; }

    /// <summary>Whether the source is open.</summary>
    public bool IsOpen { get; private set; }

    /// <summary>Failure when the source's file is gone, else opens the source.</summary>
    public ReturnCode Open()
    {
        if (!File.Exists(file))
        {
            return ReturnCode.Failure;
        }

        IsOpen = true;

        return ReturnCode.Success;
    }

    /// <summary>
    /// On an open source, answers Success and scans on another thread, as a driver's message loop
    /// would; no dialog is shown.
    /// </summary>
    public ReturnCode Enable(SourceEnableMode mode, bool modal, IntPtr windowHandle)
    {
        if (!IsOpen)
        {
            return ReturnCode.Failure;
        }

        new Thread(() => session.Transfer(file)) { IsBackground = true }.Start();

        return ReturnCode.Success;
    }

    /// <summary>Closes the source.</summary>
    public ReturnCode Close()
    {
        IsOpen = false;

        return ReturnCode.Success;
    }
}
