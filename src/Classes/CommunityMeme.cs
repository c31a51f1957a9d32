/*
 * Data record for a meme shared with the community. The REST calls serialize it to and from JSON,
 * and it is passed to the meme fragment as a JSON string.
 */
using System;

namespace ModernMemeMaker.Classes
{
    public class CommunityMeme
    {
        public int Id { get; set; }
        public int OwnerId { get; set; }
        public string OwnerUsername { get; set; }
        public string FileName { get; set; }
        public DateTime DateUploaded { get; set; }
        public int Visualizations { get; set; }
        public int Upvotes { get; set; }
        public int Downvotes { get; set; }
        public int Status { get; set; }

        public CommunityMeme() { }        

        public CommunityMeme(int id, int ownerId, string ownerUsername, string fileName, DateTime dateUploaded, int visualizations, int upvotes, int downvotes, int status)
        {
            Id = id;
            OwnerId = ownerId;
            OwnerUsername = ownerUsername;
            FileName = fileName;
            DateUploaded = dateUploaded;
            Visualizations = visualizations;
            Upvotes = upvotes;
            Downvotes = downvotes;
            Status = status;
        }

        /// <summary>
        /// Used for a new meme: Id, the counters and Status stay 0 and DateUploaded stays
        /// DateTime.MinValue.
        /// </summary>
        public CommunityMeme(int ownerId, string ownerUsername, string fileName)
        {
            OwnerId = ownerId;
            OwnerUsername = ownerUsername;
            FileName = fileName;
        }
    }
}
