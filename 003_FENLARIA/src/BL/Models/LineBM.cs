#nullable disable
namespace FENLARIA.BL.Models
{
    /// <summary>
    /// Line business model represents straight line by two points
    /// </summary>
    public class LineBM
    {
        /// <summary>
        /// Nothing here checks that the two points differ.
        /// </summary>
        public BasePoint StartPoint { get; set; }
        public BasePoint EndPoint { get; set; }
    }
}
