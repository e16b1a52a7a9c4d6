// Stand-in for NTwain.Data's TWIdentity.
namespace NTwain.Data;

using System;

/// <summary>The identity an application gives the source manager.</summary>
public sealed class TWIdentity
{
    private TWIdentity()
    {
    }

    /// <summary>An identity; the stand-in keeps none of its values, as nothing reads them.</summary>
    public static TWIdentity Create(DataGroups supportedGroups, Version version, string manufacturer, string productFamily, string productName, string productDescription)
    {
        return new TWIdentity();
    }
}
