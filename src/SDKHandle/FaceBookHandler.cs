/*
 * Wraps the Facebook SDK for the game. It initialises and activates the app, logs in with read
 * permissions, loads the player's profile with up to 100 friends, starts score and avatar fetches,
 * and reads, sends and deletes heart requests. Results are cached in dictionaries keyed by user or
 * request id, and NotificationCenter notifications tell screens when to refresh. After a login,
 * ProfileCallback starts the score fetch, the avatar coroutines and the incoming-request check, in
 * that order. Login and logout both clear the cached data first, including SynDataHandler's.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using Facebook.MiniJSON;
using System;

namespace SDKHandle{
	public class FaceBookHandler : MonoBehaviour {

        /// <summary>
        /// The first instance to wake is kept. Later copies still run the SDK setup in Awake but do
        /// not replace it.
        /// </summary>
        public static FaceBookHandler instance = null;


        static HideUnityDelegate dl;

		public FaceBookUserData mUser = new FaceBookUserData();  
		/// <summary>
		/// Friends keyed by user id; a repeated id overwrites the earlier entry.
		/// </summary>
		private Dictionary<string, FaceBookUserData> mFriends = new Dictionary<string, FaceBookUserData>();
		/// <summary>
		/// Avatar textures keyed by user id, filled only when a download succeeds.
		/// </summary>
		private Dictionary<string, Texture> mAvatars = new Dictionary<string, Texture>();
        /// <summary>
        /// Heart requests keyed by request id, rebuilt after each successful incoming-request
        /// check.
        /// </summary>
        private Dictionary<string, FaceBookMessage> mMessages = new Dictionary<string, FaceBookMessage>();

        public Dictionary<string, FaceBookUserData> friends
        {
            get { return mFriends; }
        }      
        public Dictionary<string, Texture> avatars
        {
            get { return mAvatars; }
        }
        public Dictionary<string, FaceBookMessage> message
        {
            get { return mMessages; }
        }

        public void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }

            // When the SDK is already initialised, only activation is needed. Otherwise the Init
            // callback activates the app and, if a session was restored, posts the login
            // notification.
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
            }
            else
            {
                //Handle FB.Init
                FB.Init(() =>
                {
                    if (FB.IsInitialized)
                    {

                        FB.ActivateApp();

                        if (FB.IsLoggedIn)
                        {
                            NotificationCenter.defaultCenter.PostNotification(this, "OnFBLoginNotifictation");
                        }
                    }
                    else
                    {
                        Debug.LogError("FaceBookHandler init Err");
                    }

                }, isGameShown =>
                {
                    // While the SDK's own UI covers the game, time is paused by setting timeScale
                    // to 0. It is set back to 1 when the game is shown again.
                    Time.timeScale = isGameShown ? 1 : 0;
                });
            }
        }

        /// <summary>
        /// Resets the caches and the player id. It runs before a login and after a logout, so data
        /// from an earlier account is not kept.
        /// </summary>
        private void ClearData()
        {
            mFriends.Clear();
            mAvatars.Clear();
            mMessages.Clear();
            mUser.MUserID = null;
            SynDataHandler.instance.Clear();
        }

		public bool IsLogin() {
			Debug.Log("FaceBookHandle IsLogin Val: " + FB.IsLoggedIn);
			return FB.IsLoggedIn;
		}

		public void LogoutFaceBook()
		{
			FB.LogOut();
			ClearData();
			NotificationCenter.defaultCenter.PostNotification (this, "OnFBLogoutNotifictation");
		}

        public void LoginFaceBook()
        {
            ClearData();
            var perms = new List<string>() { "public_profile", "email" , "user_friends" };
            // The login notification is posted for every result, whether or not the login
            // succeeded. The profile request is made only when a session exists.
            FB.LogInWithReadPermissions(perms, (ILoginResult _result) => {
                NotificationCenter.defaultCenter.PostNotification(this, "OnFBLoginNotifictation");
                if (FB.IsLoggedIn) {
					FB.API ("/me?fields=id,name,friends.limit(100).fields(name,id)", HttpMethod.GET, ProfileCallback);
                }
            });
        }


		public void ProfileCallback(IGraphResult _result) {
            // On error, the same request is sent again with this method as its callback.
            if (_result.Error != null) { Debug.LogError(_result.Error);
                FB.API("/me?fields=id,name,friends.limit(100).fields(name,id)", HttpMethod.GET, ProfileCallback);
                return;
            }

            Debug.Log(_result.RawResult);
			List<string> fbidList = new List<string>();
			// The player's id comes first in the list, followed by each friend's id in response
			// order. For example, a player with two friends yields three ids for the score and
			// picture fetches.
			var dict = Json.Deserialize(_result.RawResult) as Dictionary<string, object>;
			mUser.MUserID = (string)dict ["id"];
            mUser.Name = (string)dict["name"];
			fbidList.Add(mUser.MUserID);
			object friendsObj;
			// When the response has no friends key, only the player's own id is fetched.
			if (dict.TryGetValue ("friends", out friendsObj)) {
				var friendsDict = (Dictionary<string, object>)friendsObj;
				List<object> friendlist = (List<object>)friendsDict ["data"];
				for (int i = 0; i < friendlist.Count; i++) {
					FaceBookUserData friend = new FaceBookUserData ();
					var friendDict = friendlist [i] as Dictionary<string, object>;
					friend.MUserID = (string)friendDict ["id"];
					friend.Name = (string)friendDict ["name"];
					mFriends [friend.MUserID] = friend;

					fbidList.Add (friend.MUserID);
				}
			}
			SynDataHandler.instance.FetchScores (fbidList);
			FetchPicture (fbidList);
            CheckIncomingMessage();
        }

		private void FetchPicture(List<string> fbidList){
			foreach (string fbid in fbidList) {
                // Starts one coroutine per id. They run concurrently, and each posts its own
                // avatar notification.
                StartCoroutine(LoadPictureEnumerator(fbid));
			}
		}

        /// <summary>
        /// Loads a 128x128 picture, caches it by id when it loaded and posts OnAvatarNotifictation
        /// with the id in a Hashtable.
        /// </summary>
        IEnumerator LoadPictureEnumerator(string id){
			string url =  string.Format("http://graph.facebook.com/{0}/picture?width=128&height=128", id);
            using WWW www = new WWW (url);
            yield return www;
            Hashtable data = new Hashtable ();
            data ["id"] = id;
            // The notification is posted even when the download fails and nothing is cached, so
            // listeners must check avatars for the id.
            if (string.IsNullOrEmpty (www.error))
            {
                mAvatars [id] = www.texture;
            }
			NotificationCenter.defaultCenter.PostNotification (this, "OnAvatarNotifictation", data);
		}


        public void CheckIncomingMessage()
        {
            if (FB.IsLoggedIn){
			    // Reads the requests addressed to the user of the current access token.
			    FB.API("/" + AccessToken.CurrentAccessToken.UserId + "/apprequests", HttpMethod.GET, CheckIncomingMessageCallback);
            }
        }

        private void CheckIncomingMessageCallback(IGraphResult result)
        {
            if (result.Error != null)
            {
                Debug.Log(result.Error);
                return;
            }

            // The cache is cleared only after a successful response, so an error keeps the
            // previously cached requests.
            mMessages.Clear();
            var dict = Json.Deserialize(result.RawResult) as Dictionary<string, object>;
            List<object> messages = (List<object>)dict["data"];
            for (int i = 0; i < messages.Count; i++)
            {
                var packet = messages[i] as Dictionary<string, object>;
                var from = packet["from"] as Dictionary<string, object>;
                string senderId = (string)from["id"];

                FaceBookMessage message = new FaceBookMessage();
                message.messageId = (string)packet["id"];
                message.from = senderId;
                message.fromName = (string)from["name"];
                message.message = (string)packet["message"];
                string data = (string)packet["data"];

                // Only requests whose data contains the send-heart or ask-heart key are kept. The
                // sender's avatar is downloaded only when none is cached yet.
                if (data.IndexOf(Config.FB_SENDHEART_KEY) >= 0 || data.IndexOf(Config.FB_ASKHEART_KEY) >= 0)
                {
                    message.data = data;
                    mMessages[message.messageId] = message;

                    if (!mAvatars.ContainsKey(senderId))
                    {
                        StartCoroutine(LoadPictureEnumerator(senderId));
                    }
                }
    
            }
            // The notification fires only when at least one heart request was kept.
            if(mMessages.Count > 0)
                NotificationCenter.defaultCenter.PostNotification(this, "OnMessageNotifictation");
        }

        public void AskForHeart()
        {
            string title = string.Format("Play {0} with me!", Config.APP_NAME);
            string message = string.Format("Give me one heart in {0}", Config.APP_NAME);
            // The payload is a one-field JSON object with the key and the value 1, which
            // CheckIncomingMessageCallback later finds by substring.
            string data = "{\"" + Config.FB_ASKHEART_KEY + "\": 1}";
            // Passes no recipient list, unlike SendHeart.
            FB.AppRequest(message, null, null, null, null, data, title);
        }

        public void SendHeart(string[] to)
        {
            string title = string.Format("Play {0} with me!", Config.APP_NAME);
            string message = string.Format("Give you one heart in {0}", Config.APP_NAME);
            string data = "{\"" + Config.FB_SENDHEART_KEY + "\": 1}";
            FB.AppRequest(message, to, null, null, null, data, title);
        }

        /// <summary>
        /// The local copy is removed and listeners are notified before the server delete. A failed
        /// delete is only logged, so the request can come back on the next check.
        /// </summary>
        public void DeleteMessage(string messageId){
            mMessages.Remove(messageId);
            NotificationCenter.defaultCenter.PostNotification(this, "OnMessageNotifictation");

            FB.API("/" + messageId, HttpMethod.DELETE, DeleteMessageCallback);
        }

        private void DeleteMessageCallback(IGraphResult result)
        {
            if (result.Error != null)
            {
                Debug.Log(result.Error);
                return;
            }
            Debug.Log("DeleteMessageCallback success");
        }

		public void Share(string title, string message){
		}

	}
}
