/*
 * Plain container for wall lines sorted into external, internal and balcony sets, plus area and
 * balcony points. No list is initialized here, so each one stays null until it is assigned.
 */
using System.Collections.Generic;
using FENLARIA.SL;

namespace FENLARIA.BL.AutoBoundary
{
    public class AutoAreaBoundaryResult
    {
        public List<BaseLine> ExternalWallLines { get; set; }
        public List<BaseLine> InternalWallLines { get; set; }

        public List<BaseLine> BalconyWallLines { get; set; }

        public List<Point2D> AreaPoints { get; set; }
        public List<Point2D> BalconyPoints { get; set; }

    }
}
