// Stand-in for NTwain's SourceEnableMode.
namespace NTwain;

/// <summary>How a source is enabled.</summary>
public enum SourceEnableMode
{
    /// <summary>With the driver's own user interface.</summary>
    ShowUI
}
