/*
 * Profile summary returned by GetUserProfile; Json.NET fills its public fields, including the
 * user's memes.
 */
using System.Collections.Generic;

namespace ModernMemeMaker.Classes
{
    public class UserProfileWrapper
    {
        public int UserId, Points, Rank, TotalUpvotes, TotalDownvotes;
        public string UserName;
        public List<CommunityMeme> communityMemes;

        public UserProfileWrapper() {}
    }
}
