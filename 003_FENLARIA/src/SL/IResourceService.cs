/*
 * Declares key lookups: text resources as strings, style resources as plain objects.
 */
namespace FENLARIA.SL;

public interface IResourceService
{
    public string GetResource(string key);
    public object GetStyleResource(string key);

}
