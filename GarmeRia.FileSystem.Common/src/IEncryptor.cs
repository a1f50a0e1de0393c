/*
 * Contract for reversible encryption of bytes, with string input and output overloads.
 */
namespace GarmeRia.FileSystem.Common
{
    public interface IEncryptor
    {
        byte[] Encrypt(byte[] source);

        byte[] Encrypt(string source);

        byte[] Decrypt(byte[] source);

        string DecryptToString(byte[] source);
    }
}
