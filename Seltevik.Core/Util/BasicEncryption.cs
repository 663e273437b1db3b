using System.Security.Cryptography;
using System.Text;

namespace Seltevik.Core.Util
{
    // reads text files encrypted with a password: base64 of salt (16 bytes), IV (16 bytes) and the AES cipher text
    public static class BasicEncryption
    {
        public static string ReadAllText(string file, string password)
        {
            byte[] data = Convert.FromBase64String(File.ReadAllText(file));
            // Bytes 0..15 are the salt, 16..31 the IV and the rest the cipher text. The key is 32
            // bytes from PBKDF2-SHA256 with 10000 rounds.
            byte[] salt = data[..16];
            using var aes = Aes.Create();
            aes.Key = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, 10000, HashAlgorithmName.SHA256, 32);
            aes.IV = data[16..32];
            return Encoding.UTF8.GetString(aes.DecryptCbc(data[32..], aes.IV));
        }
    }
}
