namespace FENLARIA.BL.Models
{
    /// <summary>
    /// ViewPort business model represents Viewport on modeled sheet
    /// </summary>
    public class ViewportBM : BaseBM
    {
    }
}
