using System.Windows.Controls;
using System.Windows.Media;

namespace FENLARIA.PL.ControlsBehavior
{
    /// <summary>
    /// Zoom and pan of a preview canvas, held in its render transform.
    /// </summary>
    public static class AreaCanvasBehavior
    {
        /// <summary>
        /// Drops any zoom and pan, so the next drawing fits the canvas as drawn.
        /// </summary>
        public static void Reset(Canvas canvas)
        {
            if (canvas is null) return;
            canvas.RenderTransform = Transform.Identity;
        }
    }
}
