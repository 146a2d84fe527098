/*
 * Assigns catalog elements to rooms by asking each room whether it holds an element's id and, on
 * the first match, appending the ids of that element's LowLevel items to the room's id collection.
 * Elements are read through dynamic binding, and the shared instance comes from a locked lazy
 * singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Microsoft.Extensions.DependencyInjection;
using TCADCATCOM.DL.Models;
using TCADCATCOM.SL;

namespace RENTERIX.SL
{
    public partial class CatalogCalculationSrv : ICatalogCalculationSrv
    {
        #region Signleton

        private static volatile CatalogCalculationSrv _instance;
        private readonly ILogSrv _log;
        private static Object _lock = new Object();
        public static CatalogCalculationSrv GetInstance(ILogSrv _log)
        {
            // Every call takes the lock, so only the first call builds the instance; later
            // arguments are ignored.
            lock (_lock)
            {
                if (_instance == null)
                {
                    _instance = new CatalogCalculationSrv( _log);

                }
            }

            return _instance;
        }

        #endregion

        #region Constractor
        public CatalogCalculationSrv()
        {
            _log = HostApp.IHstApp.GetService<ILogSrv>();
        }
        public CatalogCalculationSrv(ILogSrv _log)
        {
            this._log = _log;
        }
        #endregion

        #region

        public List<RoomRvt> FindRoomElements(List<RoomRvt> roomColl, List<object> elements2calculate)
        {
            // The loop runs over a copy, not the caller's list.
            var teklaElments = elements2calculate.ToList();

            foreach (var element in teklaElments)
            {
                // Late-bound: an element without LowLevel or Id throws at run time.
                var leveLille = ((dynamic)element).LowLevel;

                var xxxx = (int)((dynamic)element).Id;

                // Only the first matching room receives ids; with no match the element is skipped.
                var room = FindContainingRoom(roomColl, xxxx);
                if (room != null)
                {
                    foreach (dynamic yyy in (System.Collections.IEnumerable)leveLille)
                    {
                        // Ids are appended without a duplicate check.
                        room.CatElmntIdColl.Add(yyy.Id);
                    }
                }
            }

            // Returns the same list it was given, with its rooms changed in place.
            return roomColl;
        }


        private RoomRvt FindContainingRoom(List<RoomRvt> rooms, int elementId)
        {
            foreach (var fam in rooms)
            {
                if (fam.IsRoomContainElmnt(elementId))
                {
                    return fam;
                }
            }
            return null;
        }
        #endregion
    }
}
