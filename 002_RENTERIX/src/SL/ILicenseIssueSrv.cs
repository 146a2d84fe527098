/*
 * Declares one call that shows a license problem with a given message and title.
 */
namespace RENTERIX.SL
{
  public interface ILicenseIssueSrv
  {
    void ShowLicenseIssueView(string message, string title);
  }
}
