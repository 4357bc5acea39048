using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;

/// <summary>
/// The host's part of the game: the objects kept across scenes, the scene list (each scene's root objects and the
/// scripts on them, as the scene file holds them), and the first scene.
/// </summary>
public static class Boot
{
	public static void Start()
	{
		Engine.Reset();
		Facebook.Unity.FacebookStandIn.Reset();

		Engine.RegisterScene("LoginScene", () =>
		{
			Engine.CreateSceneRoot("Canvas").AddComponent<LoginSceneScript>();
		});
		Engine.RegisterScene("SelectLevelScene", () =>
		{
			var canvas = Engine.CreateSceneRoot("Canvas");
			canvas.AddComponent<MultiScreenScript>();
			canvas.AddComponent<GraphicRaycaster>();
			canvas.AddComponent<SelectLevelScript>();
		});
		Engine.RegisterScene("GameScene", () =>
		{
			var ui = Engine.CreateSceneRoot("Canvas").AddComponent<GameSceneUIScript>();
			// The target preview object carries its script in the scene.
			ui.targetPreview.AddComponent<TargetPreviewScript>();
			Engine.CreateSceneRoot("Level").AddComponent<LevelDataMapUtil>();
			var camera = Engine.CreateSceneRoot("Main Camera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
		});

		// The guide panel's effects carry the script their animation clips call, wired to the panel.
		GameObject guidePanel = Resources.Load<GameObject>("prefabs/Panel/GuidInfoPanel");
		foreach (string effect in new[] { "guide_tap", "guide_rabbit", "guide_bottle", "guide_jam", "guide_bear", "guide_booster1", "guide_booster2", "guide_booster3" })
			guidePanel.transform.Find("guideEffects/" + effect).gameObject.AddComponent<GuidEffectScript>().m_guidInfoPanelGameObj = guidePanel;

		var keep = new GameObject("DontDestroy");
		Object.DontDestroyOnLoad(keep);
		keep.AddComponent<SDKHandle.FaceBookHandler>();
		keep.AddComponent<AudioManager>();
		keep.AddComponent<SynDataHandler>();
		keep.AddComponent<IabScript>();

		Application.LoadLevel("LoginScene");
		Engine.Run(0.1f, Session.FrameTime);
	}
}
