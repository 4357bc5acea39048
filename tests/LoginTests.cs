/*
 * Starts the game at its login scene and checks both sign-in paths: the guest path straight to the
 * map, and the Facebook path. For Facebook it checks the loading UI, the friends, scores, avatars
 * and requests read on login, and that logout clears them. It also checks that the session
 * survives a restart. Game.Start takes the Facebook data to serve, either Game.Friends or an
 * inline JSON flag, and keepPrefs keeps PlayerPrefs from the previous start.
 */
using System.Linq;
using SDKHandle;
using UnityEngine;
using UnityStandIn;
using Xunit;

public class LoginTests
{
	[Fact]
	public void StartShowsLoginWithFacebookButton()
	{
		var s = Game.Start();
		Assert.Contains("scene LoginScene", s.Changes());
		Assert.True(Game.Find("Canvas/fbLoginBtnGameObject").activeSelf);
	}

	[Fact]
	public void GuestLoginOpensMap()
	{
		var s = Game.Start();
		Assert.Contains("scene SelectLevelScene", s.Execute("call OnGuestBtnClicked"));
	}

	[Fact]
	public void FacebookLoginReadsFriendsScoresAvatarsAndMessages()
	{
		var s = Game.Start(Game.Friends);
		s.Changes();
		var listener = new GameObject("listener").AddComponent<Listener>();
		// The listener must outlive the load of SelectLevelScene, or it would miss the avatar
		// notifications posted after it.
		Object.DontDestroyOnLoad(listener.gameObject);
		NotificationCenter.defaultCenter.AddObserver(listener, "OnAvatarNotifictation");

		Game.Script<LoginSceneScript>().OnFbBtnClicked();
		Assert.True(Game.Find("Canvas/loadingUIRectTransform").activeSelf);
		// The loading UI shows at once, and the map scene loads within 0.2 seconds.
		Assert.Contains("scene SelectLevelScene", s.Execute("wait 0.2"));

		var fb = FaceBookHandler.instance;
		Assert.True(fb.IsLogin());
		Assert.Equal("1000", fb.mUser.MUserID);
		Assert.Equal(new[] { "2001", "2002" }, fb.friends.Keys.OrderBy(k => k));
		Assert.Equal(new[] { 3200, 4100 }, SynDataHandler.instance.friendScores["2001"]);
		// Scores are keyed by friend id, and the player's own id, 1000, is not among them.
		Assert.False(SynDataHandler.instance.friendScores.ContainsKey("1000"));
		Assert.Equal(3, fb.avatars.Count);
		Assert.True(listener.count >= 3);
		// Only the heart request is kept.
		Assert.Equal(new[] { "r1" }, fb.message.Keys);
	}

	[Fact]
	public void CancelledLoginStaysOnLogin()
	{
		var s = Game.Start(@"{""cancelLogin"": true}");
		s.Changes();
		string changes = s.Execute("call OnFbBtnClicked");
		// A cancelled login loads no scene, hides the loading UI again and leaves no session.
		Assert.DoesNotContain("scene", changes);
		Assert.False(Game.Find("Canvas/loadingUIRectTransform").activeSelf);
		Assert.False(FaceBookHandler.instance.IsLogin());
	}

	[Fact]
	public void LogoutClearsDataAndPosts()
	{
		var s = Game.Start(Game.Friends);
		s.Execute("call OnFbBtnClicked");
		var listener = new GameObject("listener").AddComponent<Listener>();
		NotificationCenter.defaultCenter.AddObserver(listener, "OnFBLogoutNotifictation");

		FaceBookHandler.instance.LogoutFaceBook();

		// Logout posts its notification exactly once, then clears the user id, the friends and the
		// synced scores.
		Assert.Equal(1, listener.count);
		Assert.False(FaceBookHandler.instance.IsLogin());
		Assert.Empty(FaceBookHandler.instance.friends);
		Assert.Empty(SynDataHandler.instance.friendScores);
		Assert.Null(FaceBookHandler.instance.mUser.MUserID);
	}

	[Fact]
	public void FacebookSessionIsKeptAcrossStartsUntilLogout()
	{
		var s = Game.Start(Game.Friends);
		s.Execute("call OnFbBtnClicked");

		// keepPrefs carries the saved session into the next start, which hides the login button.
		// After logout, the next start shows the button again.
		Game.Start(Game.Friends, keepPrefs: true);
		Assert.True(FaceBookHandler.instance.IsLogin());
		Assert.False(Game.Find("Canvas/fbLoginBtnGameObject").activeSelf);

		FaceBookHandler.instance.LogoutFaceBook();
		Game.Start(Game.Friends, keepPrefs: true);
		Assert.True(Game.Find("Canvas/fbLoginBtnGameObject").activeSelf);
	}
}
