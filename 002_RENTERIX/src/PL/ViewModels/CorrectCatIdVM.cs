namespace RENTERIX.PL.ViewModels
{
    /// <summary>
    /// View model of CorrectCatIdView.
    /// </summary>
    public class CorrectCatIdVM : BaseVM
    {
    }
}
