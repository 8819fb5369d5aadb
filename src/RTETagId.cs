// Tags a field with a category (GameManager.buildTimeStamp as the version); it only marks the field.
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
