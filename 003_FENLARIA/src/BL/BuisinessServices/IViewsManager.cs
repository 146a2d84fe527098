/*
 * Declares asynchronous view actions keyed by string ids: show one or several elements on a view,
 * show warning points and area boundaries, make a view active, and select elements.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FENLARIA.BL.Models;

namespace FENLARIA.BL.BuisinessServices
{
    public interface IViewsManager
    {
        Task ShowElementOnView(string viewId, string elementId);


        Task ShowElementsOnView(string viewId, ICollection<string> elementIds);

        Task ShowWarningOnView(string viewId, List<BasePoint> points, List<string> areaBoundaryIds);

        Task SetActiveView(string viewId);

        Task SelectElements(ICollection<string> ids);
    }
}
