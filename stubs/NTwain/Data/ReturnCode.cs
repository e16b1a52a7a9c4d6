// Stand-in for NTwain.Data's ReturnCode.
namespace NTwain.Data;

/// <summary>The outcome of a TWAIN operation.</summary>
public enum ReturnCode
{
    /// <summary>The operation succeeded.</summary>
    Success,

    /// <summary>The operation failed.</summary>
    Failure
}
