using System;
using System.IO;
using System.Net.Http;

namespace BusinessBaseCore.Models
{
    public class WebFileRepository : IWebFileRepository
    {
        private static readonly HttpClient Client = new();

        /// <summary>
        /// Downloads the file at url to localPath; returns "" when it is saved, else the error.
        /// </summary>
        public string WebGetFile(string url, string localPath)
        {
            try
            {
                using var response = Client.GetAsync(url).GetAwaiter().GetResult();
                response.EnsureSuccessStatusCode();
                using var file = File.Create(localPath);
                response.Content.CopyToAsync(file).GetAwaiter().GetResult();
                return "";
            }
            catch (Exception ex)
            {
                return "Can't download " + url + " : " + ex.Message;
            }
        }
    }
}
