namespace Torritix.SupportAssist.Client.Plugin.Controller
{
    /// <summary>
    /// Interface to decrypt the data.
    /// </summary>
    public interface IDeploymentDecryption
    {
        /// <summary>
        /// Method to decrypt the data.
        /// </summary>
        /// <param name="mstContent">Content which is encrypted.</param>
        /// <returns></returns>
        string DecryptData(string mstContent);
    }
}
