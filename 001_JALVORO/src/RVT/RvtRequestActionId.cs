/*
 * Enumerates the request actions, covering selection and element exports and catalog data add,
 * update, unlink, import and removal.
 */
namespace RENTERIX.RVT
{
    public enum RvtRequestActionId
    {
        /// <summary>
        /// As the first member, NONE is the default value zero, so an unset action reads as NONE.
        /// </summary>
        NONE,
        TEST,
        EXPORT_RVT_DOC_ELEMENTS,
        EXPORT_SELECTED_ELEMENTS,
        GET_ACTIVE_RVT_DOC_SELECTION,
        ADD_CATALOG_DATA,
        ADD_CATALOG_DATA_BY_ID,
        DELETE_CATALOG_DATA,
        GET_RVT_SELECTED_ITEMS_PROPS,
        UPDATE_CAT_DATA,
        UNLINK_CAT_DATA,
        IMPORT_CAT_DATA,
        REMOVE_CAT_DATA,
    }
}
