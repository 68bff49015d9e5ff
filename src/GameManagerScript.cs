/*
 * Runs game-wide state. At start it colors every cable and gives each one its own physics layer.
 * Each frame it handles pause, time-scale keys, a two-press reset and the scene change after Win.
 * Reset and win both fade out through the main camera's CameraControler and load a scene
 * asynchronously.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManagerScript : MonoBehaviour {

	GameObject canvas;
	public bool gamePaused = false;
	public GameObject foreGround;

	bool resetPressed = false;
	public float gameTime = 1;
	bool buttonWasUp = true;
	bool won;
	string changeToScene;
	bool resetNow;
	bool load = false;
	bool hasFaded = false;

	[Header("Global Cable Settings")]
	public List<Color> cableOff = new List<Color>(10);
	public Color cableOn;

	TextMesh screenText;

	void Init() {
		if(!GameObject.Find("AllElectroCables")) return;

		Transform electroCables = GameObject.Find("AllElectroCables").transform;

		for (int i = 0; i < electroCables.childCount; i++)
		{
			Transform cable = electroCables.GetChild(i);

			// Colors are matched to cables by child order, so cableOff needs one entry per cable;
			// the 10 passed to the constructor sets only capacity.
			cable.GetComponent<ElectroCable>().cableColorOff = cableOff[i];
			cable.GetComponent<ElectroCable>().cableColorOn = cableOn;
		}
	}

	// Use this for initialization
	void Start () {

		Init();

		gamePaused = false;

		GameObject[] gameLayer = GameObject.FindGameObjectsWithTag("GameLayer");
		foreach (GameObject go in gameLayer) {
			go.SetActive(true);
		}

		SortCableLayer();
	}
	
	// Update is called once per frame
	void Update () {

		// The load flag limits this to one load request; FadeOut here runs once and so lowers
		// alpha by only one step.
		if(won && !load) {
			print("LOAD");
			Camera.main.GetComponent<CameraControler>().FadeOut();
			SceneManager.LoadSceneAsync(changeToScene);
			load = true;
		}

		if(resetNow) {
			Camera.main.GetComponent<CameraControler>().FadeOut();
			SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().buildIndex);

			resetNow = false;
		}
	
		// Written every frame; while paused it stays at the 0 that TogglePause set.
		Time.timeScale = gamePaused ? 0 : gameTime;

		// Pause toggles only once per press, until Start is released again.
		if(Input.GetButtonUp("Start")) buttonWasUp = true;

		if(Input.GetButtonDown("Start") && buttonWasUp)
		{
			buttonWasUp = false;
			TogglePause ();
		}
		else if(Input.anyKeyDown && resetPressed && !Input.GetButtonDown("Reset")) {
			resetPressed = false;
			Camera.main.transform.Find("Reset").GetComponent<SpriteRenderer>().enabled = false;
		}

		if(Input.GetButtonDown("Reset"))
		{
			Reset();
		}

		if(Input.GetKeyDown(KeyCode.KeypadPlus)) {
			// Doubles or halves the speed, 1 to 2 to 4, and the timeScale line above applies it
			// every frame unless paused.
			gameTime *= 2;
		}
		else if(Input.GetKeyDown(KeyCode.KeypadMinus)) {
			gameTime *= 0.5f;
		}
		else if(Input.GetKeyDown(KeyCode.KeypadEnter)) {
			gameTime = 1;
		}
	}

	private void Reset()
	{
		// The first press shows the prompt and the second sets resetNow, which Update acts on in
		// the next frame, since its check runs before this call.
		if(!resetPressed) {
		resetPressed = true;
		Camera.main.transform.Find("Reset").GetComponent<SpriteRenderer>().enabled = true;
		} else if(resetPressed) {
			resetPressed = false;
			resetNow = true;
		}
	}

	public void Win(string nextScene)
	{
		// Only the first Win counts, so the target scene cannot change once chosen.
		if(!won) {
			won = true;
			changeToScene = nextScene;
		}
	}

	private void TogglePause()
	{
		gamePaused = !gamePaused;
		if (gamePaused) 
		{
			Time.timeScale = 0;
		}
		else
		{
			Time.timeScale = gameTime;
		}
	}

	public void SortCableLayer()
	{
		int sortingLayerPlay = LayerMask.NameToLayer("Prop_Play");

		if(!GameObject.Find("AllElectroCables")) return;
		Transform allCables = GameObject.Find("AllElectroCables").transform;

		// Counts from 1 to match layer names "Cable1", "Cable2" and so on, while the child index
		// is i-1.
		for (int i = 1; i <= allCables.childCount; i++)
		{
			int sortingLayerCable = LayerMask.NameToLayer("Cable" + i);

			Transform currCable = allCables.GetChild(i-1);

			currCable.gameObject.layer = sortingLayerCable;
			currCable.Find("Cable").gameObject.layer = sortingLayerCable;
			// Plugs go on the shared Prop_Play layer instead of their cable's own layer.
			currCable.Find("PlugA").gameObject.layer = sortingLayerPlay;
			currCable.Find("PlugB").gameObject.layer = sortingLayerPlay;
			foreach (Transform subCableElem in currCable.Find("Cable"))
			{
				subCableElem.gameObject.layer = sortingLayerCable;
			}
		}
	}

	/// <summary>
	/// Sockets reach this by SendMessage when they refuse a connection.
	/// </summary>
	public void BadCable(GameObject socket) {
		print("BUZZ BUZZ");
	}
	
}
