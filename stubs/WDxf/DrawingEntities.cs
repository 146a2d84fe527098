// Stand-in for the WDxf DXF library (ENTITIES section): the drawing's entities, in order, with
// typed views.
using System.Collections.Generic;
using System.Linq;
using WDxf.Entities;

namespace WDxf.Sections
{
    public class DrawingEntities
    {
        private readonly List<EntityObject> _all = new List<EntityObject>();

        public IEnumerable<EntityObject> All => _all;
        public IEnumerable<Polyline2D> Polylines2D => _all.OfType<Polyline2D>();
        public IEnumerable<Insert> Inserts => _all.OfType<Insert>();
        public IEnumerable<Text> Texts => _all.OfType<Text>();
        public IEnumerable<Underlay> Underlays => _all.OfType<Underlay>();

        /// <summary>False when the entity is already in the drawing.</summary>
        public bool Add(EntityObject entity)
        {
            if (entity == null || _all.Contains(entity)) return false;
            _all.Add(entity);
            return true;
        }

        public bool Remove(EntityObject entity) => _all.Remove(entity);

        public void Remove(IEnumerable<EntityObject> entities)
        {
            foreach (EntityObject e in entities.ToList()) _all.Remove(e);
        }
    }
}
