/*
 * Handles a drop onto the active sheet: it asks the user for a point and places the dropped floor
 * plan there as a viewport.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using FENLARIA.SL;

namespace FENLARIA.DL.RevitAccess
{
    public class InsertViewOnSheetDropHandler : IDropHandler
    {
        /// <summary>
        /// Holds the exception from a failed viewport creation, because Execute catches that
        /// exception instead of throwing it.
        /// </summary>
        public Exception Exception { get; private set; }

        public void Execute(UIDocument document, object data)
        {
            Document doc = document.Document;
            var currentViewSheet = doc.ActiveView as ViewSheet;
            if (currentViewSheet == null) return;
            // A drop that is not on a sheet, does not carry an id string, or does not name a
            // ViewPlan ends silently.
            if (data is not string viewElementId)
                return;
            Element element = doc.GetElement(viewElementId);
            if (element == null)
                return;
            if (element is not ViewPlan viewPlan)
                return;
            XYZ xw = new XYZ();
            try
            {
                xw = document.Selection.PickPoint();
            }
            catch
            {
                return;
            }

            try
            {
                using (Transaction transaction = new Transaction(doc))
                {
                    transaction.Start(ResourceEmbeddedSrv.Instance.GetResource("InsertViewOnSheet"));
                    Viewport.Create(doc, currentViewSheet.Id, viewPlan.Id, xw);
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                this.Exception = ex;
            }
        }
    }
}
