/*
 * Folds a collection of exceptions into the message of a single APIError.
 */
using System.Collections.Generic;
using System.Linq;

using gs;

namespace Core.Exceptions {
    public class MultiAPIError : APIError {

        public MultiAPIError(ICollection<System.Exception> errors)
            : base(GetErrorString(errors))
        {
        }

        /// <summary>
        /// A null collection gives "Unknown Error", and a single error keeps its own message;
        /// otherwise the messages are joined by newlines under a count header, so an empty
        /// collection yields "(0) errors occured:" with nothing after it.
        /// </summary>
        private static string GetErrorString(ICollection<System.Exception> errors)
        {
            if (errors == null)
            {
                return "Unknown Error";
            }
            else if (errors.Count == 1)
            {
                return errors.First().Message;
            }
            else
            {
                string errorStr = (string.Join("\n", errors.Select(e => e.Message).ToArray()));                
                return string.Format("({0}) errors occured:\n{1}", errors.Count, errorStr);
            }
        }
    }
}
