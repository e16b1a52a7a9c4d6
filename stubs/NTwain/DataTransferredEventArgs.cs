// Stand-in for NTwain's DataTransferredEventArgs: the bytes of one scanned page.
namespace NTwain;

using System;
using System.IO;

/// <summary>One image transferred by a source.</summary>
public sealed class DataTransferredEventArgs : EventArgs
{
    private readonly byte[] image;

    internal DataTransferredEventArgs(byte[] image)
    {
        this.image = image;
    }

    /// <summary>The image's bytes, as the source gave them.</summary>
    public Stream? GetNativeImageStream()
    {
        return new MemoryStream(image, false);
    }
}
