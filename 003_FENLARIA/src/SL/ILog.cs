/*
 * Declares four log levels, each taking one message string.
 */
namespace FENLARIA.SL;

public interface ILog
{
    public void Error(string msg);
    public void Debug(string msg);

    public void Info(string msg);
    
    public void Warn(string msg);
    
}
