using System;

/// <summary>
/// The value a field shows before a script sets it (an editor preview aid); nothing reads it at
/// run time.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class DefaultPropertyValueAttribute : Attribute
{
    public DefaultPropertyValueAttribute(object value)
    {
    }
}
