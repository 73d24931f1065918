/*
 * Decrypts a Base64 string with AES and returns the plaintext decoded as UTF-8. The key and
 * initialization vector are read from the registry as Base64 text. ControllerDependencyResolver's
 * container supplies the registry utility and maps IDeploymentDecryption to this class. Every
 * failure is logged and turned into a null result instead of an exception.
 */
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.Utilities.Contracts;
using Torritix.SupportAssist.Client.Logger;
using System;
using System.Security.Cryptography;
using System.Text;

namespace Torritix.SupportAssist.Client.Plugin.Controller
{
    /// <summary>
    /// Class to decrypt the data using Rijndael Managed decryption.
    /// </summary>
    public class RijndaelManagedDecryption : IDeploymentDecryption
    {
        private readonly IRegistryUtility _registryUtility;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(RijndaelManagedDecryption));

        /// <summary>
        /// Initializes a new instance of the <see cref="RijndaelManagedDecryption"/>
        /// </summary>
        /// <param name="registryUtility">Object of <see cref="IRegistryUtility"/></param>
        public RijndaelManagedDecryption(IRegistryUtility registryUtility)
        {
            _registryUtility = registryUtility;
        }

        /// <summary>
        /// Method to decrypt the data using Rijndael Managed decryption.
        /// </summary>
        /// <param name="mstContent">mstContent which is encrypted.</param>
        /// <returns></returns>
        public string DecryptData(string mstContent)
        {
            try
            {
                string encryptionKey = _registryUtility.GetPropertyValue(ERegistryKey.SARMKey.ToString());
                string encryptionInitializationVector = _registryUtility.GetPropertyValue(ERegistryKey.SARMIv.ToString());
                byte[] cipherText = Convert.FromBase64String(mstContent);
                // Aes.Create defaults to CBC mode with PKCS7 padding, so the ciphertext must have
                // been produced with those settings and the same key and IV.
                using (var aes = Aes.Create())
                {
                    // The decoded key must be 16, 24 or 32 bytes and the IV 16 bytes, or the
                    // setters throw and the catch below returns null.
                    aes.Key = Convert.FromBase64String(encryptionKey);
                    aes.IV = Convert.FromBase64String(encryptionInitializationVector);
                    using (ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
                    using (var cipherStream = new System.IO.MemoryStream(cipherText))
                    using (var csDecrypt = new CryptoStream(cipherStream, decryptor, CryptoStreamMode.Read))
                    using (var streamReader = new System.IO.StreamReader(csDecrypt, Encoding.UTF8))
                        return streamReader.ReadToEnd();
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error occurred while decrypting the deployment content " + e.Message);
                // Callers must check for null: missing registry values, invalid Base64 (including
                // a null input), a wrong key and bad padding all end here.
                return null;
            }
        }
    }
}
