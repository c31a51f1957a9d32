/*
 * Record of one user's action on a community meme; GetUserActionsFromMemesIdList returns lists of
 * these.
 */
using System;

namespace ModernMemeMaker.Classes
{
    public class UserAction
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string ActionText { get; set; }
        public int CommunityMemeId { get; set; }
        public DateTime DateAction { get; set; }

        public UserAction(int id, int userId, string actionText, int communityMemeId, DateTime dateAction)
        {
            Id = id;
            UserId = userId;
            ActionText = actionText;
            CommunityMemeId = communityMemeId;
            DateAction = dateAction;
        }

        /// <summary>
        /// Leaves Id at 0 and DateAction at DateTime.MinValue.
        /// </summary>
        public UserAction(int userId, string actionText, int communityMemeId)
        {
            UserId = userId;
            ActionText = actionText;
            CommunityMemeId = communityMemeId;
        }

        public UserAction() { }
    }
}
