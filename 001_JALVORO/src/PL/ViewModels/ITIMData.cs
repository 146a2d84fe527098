/*
 * Declares view-model data that exposes one read-write Title.
 */
namespace RENTERIX.PL.ViewModels
{
    public interface ITIMData
    {
        string Title { get; set; }
    }
}
