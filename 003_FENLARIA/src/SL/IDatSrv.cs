/*
 * Declares one operation that saves string content to a path.
 */
namespace FENLARIA.SL;

public interface IDatSrv
{
    public void Save(string path, string content);
}
