/*
 * SocialMediaJob is a Job over social media accounts that also keeps its kind, the id of the
 * published tweet and its own lists of successful and failed accounts. AddSuccessfulItems updates
 * both the base job and this class's list, while failed accounts reach FailedItems only through
 * AddFailedItems.
 */
using System.Collections.Generic;
using Cylerio.ASE.DataModel.DataObject;
using System.Runtime.InteropServices;


namespace Cylerio.ASE.DataModel.SocialMedia
{
    [ComVisible(false)]
    public class SocialMediaJob : Job<SocialMediaAccount>
    {
        private readonly List<SocialMediaAccount> _successfulItems = new List<SocialMediaAccount>();

        /// <summary>
        /// The base receives id, accounts and retry limit; Kind is set afterwards.
        /// </summary>
        public SocialMediaJob(int id, IEnumerable<SocialMediaAccount> list, int maxNumOfTries, SocialMediaKind kind) : base(id, list, maxNumOfTries)
        {
            Kind = kind;
        }

        /// <summary>
        /// The new modifier hides the base member: code holding a Job&lt;SocialMediaAccount&gt;
        /// reference reads the base SuccessfulItems, and code holding a SocialMediaJob reads this
        /// list.
        /// </summary>
        public new List<SocialMediaAccount> SuccessfulItems { get { return _successfulItems; } }

        private readonly List<SocialMediaAccount> _failedItems = new List<SocialMediaAccount>();

        /// <summary>
        /// Hides the base FailedItems in the same way; AddFailedItems fills only this list.
        /// </summary>
        public new List<SocialMediaAccount> FailedItems { get { return _failedItems; } }

        public override void AddSuccessfulItems(IList<SocialMediaAccount> items)
        {
            // The base is updated first, then the same items are added to this class's list, so
            // they appear in both.
            base.AddSuccessfulItems(items);
            _successfulItems.AddRange(items);
        }


        public void AddFailedItems(IList<SocialMediaAccount> items)
        {
            _failedItems.AddRange(items);
        }

        /// <summary>
        /// id of the published tweet
        /// </summary>
        public string TweetId { get; set; }

        public SocialMediaKind Kind { get; set; }
    }
}
