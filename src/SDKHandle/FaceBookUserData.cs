/*
 * Holds plain data for Facebook users and app requests. FaceBookUserData stores an id and a name,
 * both starting as empty strings. FaceBookMessage stores a request's id, its sender's id and name,
 * its text and its data payload, all starting as null. FaceBookHandler fills both types from Graph
 * responses and keys its caches by the stored ids.
 */
using UnityEngine;

namespace SDKHandle{
	public class FaceBookUserData {
		private string name = string.Empty;

		private string mUserId = string.Empty;

		public string MUserID {
			get {return mUserId;}
			set {mUserId = value;}
		}

		public string Name {
			get {return name;}
			set {name = value;}
		}

	}

    public class FaceBookMessage
    {
        private string mMessageId;
        private string mFrom;
        private string mFromName;
        private string mMessage;
        private string mData;

        public string messageId
        {
            get { return mMessageId; }
            set { mMessageId = value; }
        }

        public string from
        {
            get { return mFrom; }
            set { mFrom = value; }
        }

        public string fromName
        {
            get { return mFromName; }
            set { mFromName = value; }
        }

        public string message
        {
            get { return mMessage; }
            set { mMessage = value; }
        }

        public string data
        {
            get { return mData; }
            set { mData = value; }
        }
    }

}
