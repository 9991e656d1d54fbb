/*
 * Runs app components that need no server through Player's frame loop. Each test builds a
 * GameObject with the component, then drives frames, keys or clicks and checks transforms, scroll
 * positions or static results. Tests share static state (Player, Input, MobileKit,
 * Manager.Instance), so parallel running is turned off for the assembly, and the constructor
 * resets Player before each test.
 */
using System.IO;
using System.Reflection;
using CornFlex;
using DorleRen.FileBrowser.Example;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UTNotifications;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The components that need no server, run by the frame loop.</summary>
public class ComponentTests
{
	public ComponentTests() { Player.Reset(); }

	private static T Make<T>(bool active = true) where T : Component
	{
		// The object is named after the component type, and it is made inactive when asked, so
		// fields can be set before it is enabled.
		var go = new GameObject(typeof(T).Name);
		go.SetActive(active);
		return go.AddComponent<T>();
	}

	[Theory]
	[InlineData(typeof(StargazerAlpha))]
	[InlineData(typeof(StargazerBeta))]
	[InlineData(typeof(StargazerGamma))]
	public void StargazerTurnsItsTransformUntilStopped(System.Type type)
	{
		var star = (MonoBehaviour)new GameObject("star").AddComponent(type);
		Player.RunFrames(20);
		Quaternion turned = star.transform.localRotation;
		Assert.True(Quaternion.Angle(Quaternion.identity, turned) > 1f);

		// isActive is set by reflection because each tested type has its own public field.
		type.GetField("isActive").SetValue(star, false);
		Player.RunFrames(20);
		// Once stopped, the rotation stays within three decimal places of an angle.
		Assert.Equal(0f, Quaternion.Angle(turned, star.transform.localRotation), 3);
	}

	[Fact]
	public void StargazerDeltaGrowsThenShrinks()
	{
		var delta = Make<StargazerDelta>();
		var rt = (RectTransform)delta.transform;
		rt.sizeDelta = new Vector2(100f, 0f);
		// The width grows over the first 41 frames and shrinks over the next 41.
		Player.RunFrames(41);
		float grown = rt.sizeDelta.x;
		Assert.True(grown > 110f);
		Player.RunFrames(41);
		Assert.True(rt.sizeDelta.x < grown - 10f);
	}

	[Fact]
	public void StargazerDeltaGrowsForItsWholePeriodAfterASlowFirstFrame()
	{
		var delta = Make<StargazerDelta>();
		var rt = (RectTransform)delta.transform;
		rt.sizeDelta = new Vector2(100f, 0f);
		float paso = Player.FrameStep;
		try
		{
			// One slow 0.5 s frame comes first; then, at the normal step, the width must grow each
			// frame until 0.1 s before TimePeriod.
			Player.FrameStep = 0.5f;
			Player.RunFrames(1);
			Player.FrameStep = paso;
			for (float t = 0.5f; t < delta.TimePeriod - 0.1f; t += paso)
			{
				float antes = rt.sizeDelta.x;
				Player.RunFrames(1);
				Assert.True(rt.sizeDelta.x > antes, "shrank at " + t + " s");
			}
			Assert.True(rt.sizeDelta.x > 115f);
		}
		finally { Player.FrameStep = paso; }
	}

	[Fact]
	public void HasieratuScrollaPutsItsViewAtTheTopWhenEnabled()
	{
		// It is made inactive so that enabling it after the scroll is moved to the bottom runs its
		// OnEnable.
		var scroll = Make<hasieratuScrolla>(false);
		var rect = scroll.GetComponent<ScrollRect>();
		rect.verticalNormalizedPosition = 0f;
		scroll.gameObject.SetActive(true);
		Assert.Equal(1f, rect.verticalNormalizedPosition);
	}

	[Theory]
	[InlineData(true, 1f)]
	[InlineData(false, 1.5f)]
	public void ScrollMuguituCopiesItsPositionToTheOthers(bool clamp, float expected)
	{
		var other = new GameObject("other").AddComponent<ScrollRect>();
		var go = new GameObject("main");
		go.SetActive(false);
		var mugitu = go.AddComponent<ScrollMugitu>();
		// The private list is set while the object is inactive, so it is in place when the object
		// is enabled.
		typeof(ScrollMugitu).GetField("controllingScrollRects", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(mugitu, new[] { other });
		mugitu.clamp = clamp;
		go.SetActive(true);

		// With clamp the y of 1.5 is copied as 1; without clamp it is copied as 1.5, while x is
		// always copied as 0.25.
		go.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0.25f, 1.5f);
		Assert.Equal(0.25f, other.normalizedPosition.x);
		Assert.Equal(expected, other.normalizedPosition.y);
	}

	[Fact]
	public void LockOnTurnsThePlayerOffAndOnAtEachReleaseOfE()
	{
		var lockOn = Make<LockOn>();
		FirstPersonController player = lockOn.player;
		Player.Frame();
		// Pressing E changes nothing; the player turns off only when E is released.
		Input.Press(KeyCode.E);
		Player.Frame();
		Assert.True(player.enabled);
		Input.Release(KeyCode.E);
		Player.Frame();
		Assert.False(player.enabled);
		Input.Press(KeyCode.E);
		Input.Release(KeyCode.E);
		Player.Frame();
		Assert.True(player.enabled);
	}

	[Fact]
	public void MobileKitDemoShowsThePickedImageAndSharesAScreenshot()
	{
		Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
		var picture = new Texture2D(3, 2);
		string file = Path.Combine(Application.persistentDataPath, "picked.png");
		File.WriteAllBytes(file, picture.EncodeToPNG());
		MobileKit.GalleryImage = file;
		MobileKit.CameraImage = null;
		var demo = Make<MobileKitDemo>();
		Player.Frame();

		// The picked 3×2 image becomes the cube material's texture.
		Player.Click(demo.galleryButton.gameObject);
		var shown = (Texture2D)demo.cubeMaterial.mainTexture;
		Assert.Equal(3, shown.width);
		Assert.Equal(2, shown.height);

		MobileKit.Shared.Clear();
		Player.Click(demo.shareButton.gameObject);
		Player.Frame();
		// Sharing writes a screenshot file and shares its path with the text "Hello World!".
		var (title, text, path) = Assert.Single(MobileKit.Shared);
		Assert.Equal("Hello World!", text);
		Assert.True(File.Exists(path));
	}

	[Fact]
	public void SydarenNotificationsInitializesTheManager()
	{
		Make<SydarenNotifications>();
		Assert.True(Manager.Instance.Initialized);
	}

	[Fact]
	public void ScrollbarHideTurnsTheScrollbarOffAfterATenthOfASecond()
	{
		var hide = Make<scrollbarHide>();
		var bar = hide.GetComponent<Scrollbar>();
		hide.ScrollEzkutatu();
		Assert.True(bar.interactable);
		// Until 0.1 s of play time the scrollbar stays usable; one frame after that it is turned
		// off.
		Player.RunUntil(() => Time.time >= 0.1f);
		Player.Frame();
		Assert.False(bar.interactable);
	}
}
