// Stand-in for Revit's API (RevitAPI.dll): command attributes.
using System;

namespace Autodesk.Revit.Attributes
{
    /// <summary>
    /// Only Manual here; Revit also has a ReadOnly mode.
    /// </summary>
    public enum TransactionMode { Manual }
    public enum RegenerationOption { Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { Option = option; }
        public RegenerationOption Option { get; }
    }

}
