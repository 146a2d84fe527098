/*
 * Declares a member-less attribute that can only be applied to an assembly.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class SuppressIldasmAttribute : Attribute
    {
    }
}
