using System.Collections.Generic;
using System.Linq;
using Core.AsyncTasks;
using gs;
using gs.data;
using Talrora.Social.Contacts;
using Talrora.Social.Identity.Ops;

namespace Talrora.Social.Identity
{
    /// <summary>
    /// Fetches friend suggestions through GetFriendsOp and turns each one into a Contact.
    /// </summary>
    public class RecommendedFriendsRequest : AsyncTask, IFriendListRequest
    {
        public ICollection<Contact> Friends { get; private set; }
        public APIError ErrorResult { get; private set; }

        /// <summary>   Construct a new RecommendedFriendsRequest instance. </summary>
        public RecommendedFriendsRequest() : base(null) {}

        /// <summary>   async task startTask. </summary>
        public override void StartTask()
        {
            var op = new GetFriendsOp();
            op.OperationSucceeded += result =>
            {
                // Friends is filled before Complete and ErrorResult before Error, so listeners can
                // read either result.
                Friends = Data.Get<IList<object>>(result, "friends").Select(ContactFromJson).ToArray();
                Complete();
            };
            op.OperationFailed += error =>
            {
                ErrorResult = error;
                Error();
            };
            op.StartTask();
        }

        /// <summary>   Contact from JSON. </summary>
        /// <param name="json"> The JSON. </param>
        /// <returns>   A Contact. </returns>
        private static Contact ContactFromJson(object json)
        {
            // Each entry's "id" becomes a contact on the LANVANIA network.
            return new Contact(Data.Get<string>(json, "id"), BackingNetwork.LANVANIA);
        }
    }
}
