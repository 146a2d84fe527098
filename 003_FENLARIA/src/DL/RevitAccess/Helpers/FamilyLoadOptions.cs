/*
 * Answers Revit's family-load prompts by always continuing the load while keeping the project's
 * existing parameter values. A shared family found during loading is taken from the project copy.
 */
using Autodesk.Revit.DB;

namespace FENLARIA.DL.RevitAccess.Helpers
{
    public class FamilyLoadOptions : IFamilyLoadOptions
    {
        public bool OnFamilyFound(bool familyInUse, out bool overwriteParameterValues)
        {
            overwriteParameterValues = false;
            return true;
        }

        public bool OnSharedFamilyFound(
            Family sharedFamily,
            bool familyInUse,
            out FamilySource source,
            out bool overwriteParameterValues)
        {
            source = FamilySource.Project;
            overwriteParameterValues = false;
            return true;
        }
    }
}
