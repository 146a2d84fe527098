/*
 * Defines a sealed attribute that holds four plain settings, three flags and a feature string,
 * each backed by a private field with a default and readable and writable through its property
 * with no checks.
 */
using System;

/// <summary>
/// AllowMultiple permits several instances on one target, and Inherited = false means derived
/// classes do not pick the attribute up from a base.
/// </summary>
[AttributeUsage(
    AttributeTargets.Class |
    AttributeTargets.Delegate |
    AttributeTargets.Enum |
    AttributeTargets.Field |
    AttributeTargets.Event |
    AttributeTargets.Interface |
    AttributeTargets.Method |
    AttributeTargets.Parameter |
    AttributeTargets.Property |
    AttributeTargets.Struct |
    AttributeTargets.Assembly,
    Inherited = false, AllowMultiple = true)]

public sealed class ObfuscationAttribute : Attribute
{
    private bool m_applyToMembers = true;
    private bool m_exclude = true;
    private string m_feature = "all";
    private bool m_strip = true;

    public bool ApplyToMembers
    {
        get { return m_applyToMembers; }
        set { m_applyToMembers = value; }
    }

    public bool Exclude
    {
        get { return m_exclude; }
        set { m_exclude = value; }
    }

    public string Feature
    {
        get { return m_feature; }
        set { m_feature = value; }
    }

    public bool StripAfterObfuscation
    {
        get { return m_strip; }
        set { m_strip = value; }
    }
}
