// Stand-in for the maker's security library, on System.Security.Cryptography in the formats the README gives;
// the deployment private key is read from a file in the data folder.
using System.Security.Cryptography;
using System.Text;
using Torritix.SupportAssist.Client.Stubs;

namespace Torritix.SupportAssist.Client.SecurityHelper;

public static class AsymmetricValidation
{
    public static string DecryptDataInString(string data, string serverHash) =>
        Aes256.Decrypt(SHA256.HashData(Encoding.UTF8.GetBytes(serverHash)), data);

    public static byte[] SignData(string token, string data)
    {
        using var rsa = RSA.Create();
        rsa.ImportFromPem(token);
        return rsa.SignData(Encoding.UTF8.GetBytes(data), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    }
}

public interface IEncryptionDecryption
{
    string DecryptString(string? cipherText, string privateKey, string deploymentKey);
}

public class EncryptionDecryption : IEncryptionDecryption
{
    public string DecryptString(string? cipherText, string privateKey, string deploymentKey)
    {
        try
        {
            using var rsa = RSA.Create();
            rsa.ImportFromPem(privateKey);
            return Aes256.Decrypt(rsa.Decrypt(Convert.FromBase64String(deploymentKey), RSAEncryptionPadding.OaepSHA256), cipherText!);
        }
        catch (Exception)
        {
            return "";
        }
    }
}

internal static class Aes256
{
    public static string Decrypt(byte[] key, string ivAndCipher)
    {
        var data = Convert.FromBase64String(ivAndCipher);
        using var aes = Aes.Create();
        aes.Key = key;
        return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
    }
}

public static class KeyCodeConverters
{
    public static class DeploymentPackageManagerKeyProvider
    {
        public static string DeploymentProviderKey => StubData.ReadText("DeploymentPrivateKey.pem");
    }
}

public interface ICertificateUtility { }

public class CertificateUtility : ICertificateUtility { }
