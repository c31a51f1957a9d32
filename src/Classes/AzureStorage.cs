/*
 * Keeps one Azure blob container for meme images in shared static state. Initialize resolves it
 * from the connection string in GlobalValues and must run before any upload or download. Uploads
 * are stored under a fresh GUID name that the caller keeps. Downloads fetch a blob by that name
 * into a byte array, which GetBitmapFromBytes decodes into an Android bitmap.
 */
using Android.Graphics;
using Microsoft.WindowsAzure.Storage.Blob;
using System;
using System.IO;
using System.Threading.Tasks;

namespace ModernMemeMaker.Classes
{
    public static class AzureStorage
    {
        private static CloudBlobContainer memesContainer;

        public static void Initialize()
        {
            memesContainer = GetContainer();
        }

        private static CloudBlobContainer GetContainer()
        {
            return Microsoft.WindowsAzure.Storage.CloudStorageAccount.Parse(
                GlobalValues.storageConnectionString).CreateCloudBlobClient().GetContainerReference("communitymemes");
        }

        public static async Task<string> UploadFileAsync(Stream stream)
        {
            // A new GUID for each upload gives distinct uploads distinct blob names, and that name
            // is returned for later lookup.
            string name = Guid.NewGuid().ToString();
            var cloudBlob = memesContainer.GetBlockBlobReference(name);
            await cloudBlob.UploadFromStreamAsync(stream);
            return name;
        }

        public static async Task<byte[]> DownloadFileAsync(string name)
        {
            CloudBlob blob = memesContainer.GetBlobReference(name);
            if (await blob.ExistsAsync())
            {
                // Fetching attributes fills Properties.Length, which sizes the buffer exactly; a
                // missing blob returns null instead.
                await blob.FetchAttributesAsync();
                byte[] blobBytes = new byte[blob.Properties.Length];
                await blob.DownloadToByteArrayAsync(blobBytes, 0);
                return blobBytes;
            }
            return null;
        }

        public static Bitmap GetBitmapFromBytes(byte[] bytes)
        {
            if (bytes == null) return null;
            return BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
        }
    }
}
