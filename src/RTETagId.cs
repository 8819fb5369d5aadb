// Stands in for the game's missing build-stamp tagging attribute (GameManager.buildTimeStamp); it only marks the field.
using System;

public enum RTETagCategory
{
    Version
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class RTETagIdAttribute : Attribute
{
    public readonly RTETagCategory category;

    public RTETagIdAttribute(RTETagCategory category)
    {
        this.category = category;
    }
}
