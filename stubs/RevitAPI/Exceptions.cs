// Stand-in for Revit's API (RevitAPI.dll): exceptions.
namespace Autodesk.Revit.Exceptions
{
    public partial class ApplicationException : System.ApplicationException
    {
        public ApplicationException() { }
        public ApplicationException(string message) : base(message) { }
    }
    public partial class InvalidOperationException : ApplicationException
    {
        public InvalidOperationException() { }
        public InvalidOperationException(string message) : base(message) { }
    }
    public partial class ArgumentException : System.ArgumentException
    {
        public ArgumentException() { }
        public ArgumentException(string message) : base(message) { }
    }
    public partial class ArgumentNullException : ArgumentException
    {
        public ArgumentNullException() { }
        public ArgumentNullException(string message) : base(message) { }
    }
    public partial class ArgumentsInconsistentException : ArgumentException
    {
        public ArgumentsInconsistentException() { }
        public ArgumentsInconsistentException(string message) : base(message) { }
    }
    public partial class OperationCanceledException : ApplicationException
    {
        public OperationCanceledException() { }
        public OperationCanceledException(string message) : base(message) { }
    }
    public partial class ModificationForbiddenException : InvalidOperationException
    {
        public ModificationForbiddenException() { }
        public ModificationForbiddenException(string message) : base(message) { }
    }
}
