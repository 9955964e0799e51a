/*
 * The small scene scripts: navigation, visibility, motion effects and UI helpers.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HelperTests : EngineTest {

	/// <summary>
	/// The component is added while its object is inactive, so the test can set fields before
	/// OnEnable or Start run. Activation comes last.
	/// </summary>
	static T With<T>(string name, bool active = true) where T : Component {
		GameObject go = Make(name, false);
		T component = go.AddComponent<T>();
		go.SetActive(active);
		return component;
	}

	[Fact]
	public void LoadMapLoadsItsLevelOrQuits() {
		PlayerPrefs.SetInt("AtID", 5);
		CameraShake.startShake = true;
		LoadMap map = With<LoadMap>("Map", false);
		map.MapToLoad = "Map";
		// ClearPrefs wipes saved progress and the static shake flag as the map level loads.
		map.ClearPrefs = true;
		map.gameObject.SetActive(true);
		Host.Tick();
		Assert.Equal("Map", Application.loadedLevelName);
		Assert.False(PlayerPrefs.HasKey("AtID"));
		Assert.False(CameraShake.startShake);

		LoadMap quit = With<LoadMap>("Quit");
		// Quit asks the application to quit and loads nothing, so the loaded level name stays Map.
		quit.MapToLoad = "Quit";
		Host.Tick();
		Assert.True(Application.quitRequested);
		Assert.Equal("Map", Application.loadedLevelName);
	}

	[Fact]
	public void SwitchSceneOnClickPicksTheSceneByProgress() {
		PlayerPrefs.SetInt("AtID", 16);
		SwitchSceneOnClick chooser = With<SwitchSceneOnClick>("Chooser");
		chooser.SceneName = new string[] { "A", "B", "C", "D" };
		// Time alone loads no level here. With AtID 16, the click loads C from the list.
		Ticks(150);
		Assert.Null(Application.loadedLevelName);
		Input.SetMouseButton(true);
		Host.Tick();
		Assert.Equal("C", Application.loadedLevelName);

		Host.Clear();
		SwitchSceneOnClick timed = With<SwitchSceneOnClick>("Timed");
		timed.SceneName = new string[] { "Intro" };
		// DoSwitchOnDelay loads the first name without a click, between 90 and 110 frames after
		// enabling.
		timed.DoSwitchOnDelay = true;
		Ticks(90);
		Assert.Null(Application.loadedLevelName);
		Ticks(20);
		Assert.Equal("Intro", Application.loadedLevelName);
	}

	/// <summary>
	/// Each call adds another object to the scene and reports whether one frame left it active.
	/// </summary>
	static bool Kept(int atID, bool beforeThis, bool preciselyAt) {
		HideAtID hide = With<HideAtID>("Hide");
		hide.AtID = atID;
		hide.BeforeThis = beforeThis;
		hide.PreciselyAt = preciselyAt;
		Host.Tick();
		return hide.gameObject.activeSelf;
	}

	[Fact]
	public void HideAtIDKeepsTheObjectByProgress() {
		Assert.True(Kept(5, false, false));
		Assert.False(Kept(5, true, false));
		Assert.False(Kept(5, false, true));
		// With AtID 5, the plain setting hides at 5 but keeps at 6, BeforeThis keeps at 4 but not
		// 5, and PreciselyAt keeps at 5 but not 6.
		PlayerPrefs.SetInt("AtID", 5);
		Assert.False(Kept(5, false, false));
		Assert.True(Kept(6, false, false));
		Assert.False(Kept(5, true, false));
		Assert.True(Kept(4, true, false));
		Assert.True(Kept(5, false, true));
		Assert.False(Kept(6, false, true));
	}

	[Fact]
	public void AClickHidesAfterAGraceAndEnablingHidesOthers() {
		HideOnClick click = With<HideOnClick>("Click");
		click.OptionalActivate = Make("Next", false);
		Input.SetMouseButton(true);
		// A press held from enabling does not hide the object in these ten frames. A new press
		// after release does, and it shows OptionalActivate.
		Ticks(10);
		Assert.True(click.gameObject.activeSelf);
		Input.SetMouseButton(false);
		Ticks(20);
		Input.SetMouseButton(true);
		Host.Tick();
		Assert.False(click.gameObject.activeSelf);
		Assert.True(click.OptionalActivate.activeSelf);

		HideOnEnable hide = With<HideOnEnable>("Panel", false);
		hide.ToHide = new GameObject[] { click.OptionalActivate };
		// Targets are hidden during SetActive itself, with no frame run.
		hide.gameObject.SetActive(true);
		Assert.False(click.OptionalActivate.activeSelf);
	}

	[Fact]
	public void LazyLoadShowsItsObjectLateAndHidesItWhenDisabled() {
		GameObject late = Make("Late");
		LazyLoad lazy = Make("Lazy", false).AddComponent<LazyLoad>();
		lazy.GO = late;
		lazy.gameObject.SetActive(true);
		Assert.False(late.activeSelf);
		// GO is shown within 20 frames of enabling and hidden on disable. A disable 5 frames in
		// cancels the pending show.
		Ticks(20);
		Assert.True(late.activeSelf);

		lazy.gameObject.SetActive(false);
		Assert.False(late.activeSelf);
		lazy.gameObject.SetActive(true);
		Ticks(5);
		lazy.gameObject.SetActive(false);
		Ticks(20);
		Assert.False(late.activeSelf);
	}

	[Fact]
	public void MoveForwardArrivesOnceAndShakesTheCamera() {
		GameObject cam = Make("Camera");
		cam.transform.position = new Vector3(1, 2, -10);
		cam.AddComponent<CameraShake>();
		MoveForward mover = With<MoveForward>("Arrow", false);
		mover.Speed = 10f;
		mover.Delay = 0.1f;
		mover.DisableAt = 1f;
		mover.ShakeCamWhenDone = true;
		mover.Direction = MoveForward.Dir.Right;
		mover.OnArrive = new UnityEngine.Events.UnityEvent();
		int arrivals = 0;
		mover.OnArrive.AddListener(() => arrivals++);
		GameObject trail = Make("Trail");
		trail.transform.parent = mover.transform;
		ParticleSystem particles = trail.AddComponent<ParticleSystem>();
		mover.gameObject.SetActive(true);

		Ticks(10);
		Assert.Equal(0, arrivals);
		// Frames run until the first arrival. The count must still be 1 twenty frames later, and
		// the arrow must not move past 1.2.
		while(arrivals == 0) {
			Host.Tick();
		}
		Assert.Equal(1.2f, mover.transform.position.x, 4);
		Assert.False(particles.enableEmission);
		Host.Tick();
		// The camera is shaken one frame after arrival and is back at its start 20 frames later.
		Assert.NotEqual(new Vector3(1, 2, -10), cam.transform.position);
		Ticks(20);
		Assert.Equal(1, arrivals);
		Assert.Equal(1.2f, mover.transform.position.x, 4);
		Assert.Equal(new Vector3(1, 2, -10), cam.transform.position);
	}

	[Fact]
	public void LoopingEffectsFollowGameTime() {
		Float bob = With<Float>("Bob", false);
		bob.transform.localPosition = new Vector3(1, 3, 0);
		bob.amplitude = 2f;
		bob.speed = 1f;
		bob.Axis = 1;
		bob.gameObject.SetActive(true);
		Rotate spin = With<Rotate>("Spin");
		spin.RotateSpeed = 90f;
		WindFX wind = With<WindFX>("Wind", false);
		wind.transform.localEulerAngles = new Vector3(0, 0, 10);
		wind.RandomizeSpeed = false;
		wind.gameObject.SetActive(true);
		OffsetAnimator offset = With<OffsetAnimator>("Water", false);
		Material water = new Material();
		offset.gameObject.AddComponent<MeshRenderer>().sharedMaterials = new Material[] { water };
		offset.atSpeed = 2f;
		offset.gameObject.SetActive(true);

		Ticks(50);
		// The effects last updated one frame before the current Time.time, so that earlier time is
		// the one the formulas use.
		float last = Time.time - Time.deltaTime;
		Assert.Equal(new Vector3(1, 3 + 2f * Mathf.Sin(last), 0), bob.transform.localPosition);
		Assert.Equal(90f, spin.transform.localEulerAngles.z, 3);
		// WindFX sways 6.5 * sin(1.5 t) degrees about its starting angle of 10.
		Assert.Equal(10f + 6.5f * Mathf.Sin(1.5f * last), wind.transform.localEulerAngles.z, 3);
		Assert.Equal(2f, water.GetFloat("_DistortionScrollY4"), 3);
		// Only _DistortionScrollY4 scrolls. The X property stays 0.
		Assert.Equal(0f, water.GetFloat("_DistortionScrollX"));
	}

	[Fact]
	public void TextsMirrorTheirSourceAndTheSavedValue() {
		PlayerPrefs.SetInt("AtID", 7);
		Text source = Make("Source").AddComponent<Text>();
		source.text = "Round 2";
		GameObject copy = Make("Copy", false);
		Text copied = copy.AddComponent<Text>();
		copy.AddComponent<MakeEqual>().Source = source;
		copy.SetActive(true);
		GameObject progress = Make("Progress", false);
		Text shown = progress.AddComponent<Text>();
		progress.AddComponent<SetTextToPlayerPrefsValue>().ValueName = "AtID";
		progress.SetActive(true);

		Host.Tick();
		Assert.Equal("Round 2", copied.text);
		// SetTextToPlayerPrefsValue shows the key and its value joined as "AtID: 7".
		Assert.Equal("AtID: 7", shown.text);
	}

	[Fact]
	public void SetBarToWaitsThenEasesWithItsFlare() {
		SetBarTo bar = With<SetBarTo>("Bar", false);
		bar.FlareObj = Make("Flare", false);
		bar.mainCanvas = Make("Canvas").AddComponent<Canvas>();
		bar.mainCanvas.scaleFactor = 2f;
		bar.gameObject.SetActive(true);
		Image image = bar.GetComponent<Image>();
		Host.Tick();
		// The canvas is scaled by 2.
		bar.SetBarTarget(50);

		Ticks(30);
		Assert.Equal(1f, image.fillAmount);
		Assert.False(bar.FlareObj.activeSelf);
		Ticks(10);
		Assert.True(bar.FlareObj.activeSelf);
		// At a fill of 1, the flare's x would be (0 * 145 + 670) * 2 - 12 = 1328. As the fill
		// drops, the flare moves right.
		Assert.Equal(((1 - image.fillAmount) * 145 + 670) * 2f - 12, bar.FlareObj.transform.position.x, 0);
		Ticks(90);
		Assert.Equal(0.5f, image.fillAmount, 2);
		// Once the fill settles at 0.5, the flare is hidden again.
		Assert.False(bar.FlareObj.activeSelf);
	}
}
