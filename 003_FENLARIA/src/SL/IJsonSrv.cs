/*
 * Declares JSON writing and reading for files, strings and URLs, with Enc and Decr variants. Only
 * the URL reads are asynchronous.
 */
namespace FENLARIA.SL;

public interface IJsonSrv
{
    public void Write<T>(T instance, string filePath);
    public void WriteEnc<T>(T instance, string filePath);
    public string WriteStr<T>(T model);

    public T Read<T>(string filePath);
    public T ReadDecr<T>(string filePath);
    public T ReadStr<T>(string str);
    
    public Task<T> ReadUrl<T>(string url);
    public Task<T> ReadUrlDecr<T>(string url);
}
