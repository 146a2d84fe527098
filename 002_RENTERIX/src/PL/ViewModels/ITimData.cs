/*
 * Declares a single read-write Title for types that expose one.
 */
namespace RENTERIX.PL.ViewModels
{
  public interface ITIMData
  {
    string Title { get; set; }
  }
}
