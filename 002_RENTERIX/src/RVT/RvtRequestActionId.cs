/*
 * Lists the kinds of requests for Revit actions. NONE comes first, so it is the default value 0 of
 * an unset field of this type.
 */
namespace RENTERIX.RVT
{
  public enum RvtRequestActionId
  {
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
    COPY_ELEMENTS,
  }
}
