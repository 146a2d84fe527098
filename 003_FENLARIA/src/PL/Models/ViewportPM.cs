/*
 * Represents a viewport node under a sheet in the tree. It exposes localized texts and its scale,
 * activates its view by Id on double-click or show, and hands data-filled validation to its
 * parent.
 */
using System;
using System.Windows.Controls;
using FENLARIA.SL;

namespace FENLARIA.PL.Models
{
    public class ViewportPM : BasePM
    {
        #region Page UI strings.
        /// <summary>
        /// Texts are read from embedded resources keyed by each property's own name.
        /// </summary>
        public string TREE_VIEW_PAGE_MENU_ITEM_HEADER_OPEN_AREA_PLAN =>
            ResourceEmbeddedSrv.Instance.GetResource(
                nameof(TREE_VIEW_PAGE_MENU_ITEM_HEADER_OPEN_AREA_PLAN));
        public string TREE_VIEW_PAGE_IMG_VIEWPORT =>
            ResourceEmbeddedSrv.Instance.GetResource(nameof(TREE_VIEW_PAGE_IMG_VIEWPORT));
        public string TREE_VIEW_PAGE_IMG_DBL_CLICK_PLAN =>
            ResourceEmbeddedSrv.Instance.GetResource(nameof(TREE_VIEW_PAGE_IMG_DBL_CLICK_PLAN));
        public string TREE_VIEW_PAGE_TEXT_TOOLTIP_PLAN_NAME =>
            ResourceEmbeddedSrv.Instance.GetResource(nameof(TREE_VIEW_PAGE_TEXT_TOOLTIP_PLAN_NAME));
        #endregion

        private int _scale;
        public int Scale
        {
            get { return _scale; }
            set
            {
                SetProperty(ref _scale, value);
                OnPropertyChanged(nameof(Scale));
            }
        }

        public override async void DoubleClick(object obj)
        {
            // Double-click acts only when the parameter is a Page; errors are reported through
            // WriteError without touching the loading flag.
            if (obj is not Page) { return; }
            try
            {
                await ViewsManager.SetActiveView(Id);
            }
            catch (Exception ex)
            {
                WriteError(ex);
            }
        }

        public override async void ShowItem(object obj)
        {
            try
            {
                await ViewsManager.SetActiveView(Id);
            }
            catch (Exception ex)
            {
                WriteError(ex);
            }
        }

        public override void DataFilledValidation()
        {
            // No check runs on the viewport itself; validation is delegated to the parent, and a
            // viewport without a parent is skipped.
            if (Parent == null)
            {
                return;
            }
            Parent.DataFilledValidation();
        }
    }
}
