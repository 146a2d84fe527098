/*
 * Declares a pair of string operations for encrypting and decrypting text.
 */
namespace FENLARIA.SL;

public interface IEncryptionSrv
{
    string EncryptString(string strEncryptData);
    string DecryptString(string strDecryptData);
}
