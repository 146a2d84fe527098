/*
 * Captures a plan view's crop box flags, display style and the template parameters it leaves
 * uncontrolled, keyed by the view's unique ID.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace FENLARIA.DL.Models
{
    public class ViewState
    {
        /// <summary>
        /// ビュー Unique ID
        /// </summary>
        public string ViewId { get; set; }

        /// <summary>
        /// トリミング領域を有効にする
        /// </summary>
        public bool CropBoxActive { get; set; }

        /// <summary>
        /// トリミング領域を表示する
        /// </summary>
        public bool CropBoxVisible { get; set; }

        /// <summary>
        /// 表示スタイルの指定
        /// </summary>
        public DisplayStyle DisplayStyle { set; get; }

        /// <summary>
        /// 制御を外したパラメータ（ビューテンプレート適用対象外パラメータ）
        /// </summary>
        public List<ElementId> NonControlledParameters { get; set; }

        /// <summary>
        /// All values are read once, here; later edits to the view do not update this object.
        /// </summary>
        public ViewState(ViewPlan view)
        {
            // The string UniqueId lets this snapshot be matched back to its view by ID.
            this.ViewId = view.UniqueId;
            this.CropBoxActive = view.CropBoxActive;
            this.CropBoxVisible = view.CropBoxVisible;
            this.DisplayStyle = view.DisplayStyle;
            // ToList copies the returned IDs into a new list owned by this object.
            this.NonControlledParameters = view.GetNonControlledTemplateParameterIds().ToList();

        }
    }
}
