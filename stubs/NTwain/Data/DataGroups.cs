// Stand-in for NTwain.Data's DataGroups.
namespace NTwain.Data;

/// <summary>TWAIN data groups.</summary>
public enum DataGroups
{
    /// <summary>Image data.</summary>
    Image
}
