using Autodesk.Revit.DB;

namespace FENLARIA.BL.Extensions
{
  public static class RvtVersionsExt
  {
    public static object GetRevitId(this ElementId id)
    {

#if R21 || R22 || R23 || R24
      return id.IntegerValue;
#endif
#if R25
      return id.Value;
#endif
#if R26
      return id.Value;
#endif
    }
  }
}
