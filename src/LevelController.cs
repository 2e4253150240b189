/*
 * Builds a level's race tracks from XML text assets, places coins along them, runs the level clock
 * and returns the car to solid ground. All of it is driven by ootii MessageDispatcher messages
 * registered in Awake. OnLevelStart creates one track per layout for the chosen level, places
 * coins on each and starts the clock. OnLevelEnd either tears everything down to the menu camera
 * pose captured in Start, or rebuilds the coins for a restart on the same tracks. While the clock
 * runs, FixedUpdate sends one-second ticks, records grounded car positions and reports the nearest
 * coin, and counting down the last coin sends OnLevelComplete.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using com.ootii.Messages;
using Random = UnityEngine.Random;

public class LevelController : MonoBehaviour {

	/// <summary>
	/// Settings for the track template that every layout is copied from, plus coin spacing and the
	/// target time summed per level.
	/// </summary>
	[Serializable]
	public class TrackContainer
	{
		public TrackBuildR LevelTrack;

		public Transform PrizePrefab = null;

		/// <summary>
		/// Seconds of target time per unit of track length, multiplied by trackLength and floored
		/// for each track.
		/// </summary>
		public float TargetTimeStepPerLength = 0.075f;

		public int TargetTime = 0;

		/// <summary>
		/// Spacing of coin attempts in the track's 0 to 1 parameter range; it must be above zero or
		/// the coin loop never ends.
		/// </summary>
		public float trackCoinStep = 0.075f;
		/// <summary>
		/// Chance from 0 to 1 that each coin attempt is skipped; 0 places a coin at every step.
		/// </summary>
		public float trackCoinSkipProb = 0.0f;
	}

	/// <summary>
	/// Maps one level number to the XML layouts it loads; several entries with the same number all
	/// add tracks.
	/// </summary>
	[Serializable]
	public class TrackPrefabsContainer
	{
		public int levelNumber;

		public TextAsset [] LevelTrack;
	}

	[Serializable]
	public class CarContainer
	{
		public RCCCarControllerV2 playerCar = null;

		public RCCCarCamera playerCarCamera = null;
	} 

	public int levelNumber = 0;

	public TrackContainer ThisLevelTrack;

	public TrackPrefabsContainer[] ThisLevelXMLTracks;

	public CarContainer ThisLevelPlayerCar;

	public TerrainPrefabController TerrainPrefabController;

	public AudioSource ThisLevelMusic;

	/// <summary>
	/// Reused as the out target for the wheel ground checks; only the returned booleans are used.
	/// </summary>
	private WheelHit wheelHit = new WheelHit();

	/// <summary>
	/// Car positions from fixed steps where all four wheels touched ground, oldest first, holding
	/// up to 21 entries.
	/// </summary>
	private Queue<Vector3> lastGoodPositions = null;

	/// <summary>
	/// Set by SetPlayerCarStartPosition and read every fixed step, so the car must have been placed
	/// before the clock starts.
	/// </summary>
	private Transform carTransform = null;

	/// <summary>
	/// prevourTime is reset to the current fixed time whenever the clock starts, so the first tick
	/// comes about a second after the start.
	/// </summary>
	private float ourTime = 0.0f;
	private float prevourTime = 0.0f;

	private bool isStartedTrack = false;

	/// <summary>
	/// Coins still to collect; raised by ProcessTrackWithCoins and counted down by OnCoinPickUp.
	/// </summary>
	private int coinsAmountOnLevel = 0;

	/// <summary>
	/// Every coin spawned for the level; entries can turn null once destroyed, so readers skip
	/// them.
	/// </summary>
	private List<Transform> coinsOnLevel = null;

	/// <summary>
	/// Kept between steps, so if no active coin is left, the previous nearest one is sent again.
	/// </summary>
	private Transform mostCloseCoin = null;

	private List<TrackBuildR> tracksOnLevel = null;

	/// <summary>
	/// Menu pose of the camera, captured in Start and restored when the level is left without a
	/// restart.
	/// </summary>
	private Vector3 cameraMenuPos;
	private Vector3 cameraRotPos;

	private Vector3 worldPosTrack;

	void Awake()
	{
		isStartedTrack = false;

		lastGoodPositions = new Queue<Vector3>();

		ourTime = prevourTime = 0.0f;

		coinsOnLevel = new List<Transform>();

		MessageDispatcher.AddListener("OnCoinPickUp", OnCoinPickUp, true );	
		MessageDispatcher.AddListener("OnTerrainTouch", OnTerrainTouch, true );

		MessageDispatcher.AddListener("OnLevelStart", OnLevelStart, true );
		MessageDispatcher.AddListener("OnLevelEnd", OnLevelEnd, true );

		MessageDispatcher.AddListener("OnSoundUpdate", OnSoundUpdate, true );
		MessageDispatcher.AddListener("OnMusicUpdate", OnMusicUpdate, true );	
	}

	void Start()
	{
		cameraMenuPos = ThisLevelPlayerCar.playerCarCamera.transform.position;

		cameraRotPos = ThisLevelPlayerCar.playerCarCamera.transform.localEulerAngles;
	}

	void FixedUpdate()
	{
		if(!isStartedTrack)
		{
			return;
		}

		ourTime = Time.fixedTime;

		// The test is strictly greater than one second, so a tick can take one fixed step longer
		// than a second, and each tick still reports exactly 1.
		if(ourTime - prevourTime > 1.0f)
		{
			MessageDispatcher.SendMessage(this, "OnLevelTimeUpdate", 1, 0 );
			prevourTime = ourTime;
		}

		CheckForCarPosition();
	}

	void LoadTrackByLevel()
	{
		GenerateTracksByLevelNumber(levelNumber);
	}

	/// <summary>
	/// Both paths stop the clock and remove the coins; only a full unload destroys the tracks and
	/// environment, while a restart keeps tracksOnLevel and rebuilds coins on it.
	/// </summary>
	void UnloadTrack(bool isRestart)
	{
		isStartedTrack = false;
		lastGoodPositions.Clear();

		ThisLevelPlayerCar.playerCar.gameObject.SetActive(false);
		ThisLevelPlayerCar.playerCarCamera.enabled = false;

		List<Transform> temp = new List<Transform>(coinsOnLevel);

		foreach(Transform t in temp)
		{
			// Coins may already be destroyed, so null entries are skipped.
			if(t!=null)
			{
				Destroy(t.gameObject);
			}
		}

		if(!isRestart)
		{
			var trackObjects = GameObject.FindGameObjectsWithTag("Track");

			foreach(GameObject go in trackObjects)
			{
				GameObject.Destroy(go);
			}

			TerrainPrefabController.ClearEnviroment();

			ThisLevelPlayerCar.playerCarCamera.transform.position = cameraMenuPos;
			ThisLevelPlayerCar.playerCarCamera.transform.localEulerAngles = cameraRotPos;
		}
		else
		{
			RestartTrack();
		}
	}

	/// <summary>
	/// Needs at least one track in tracksOnLevel; the car goes to the first point of the last
	/// track, as in GenerateTracksByLevelNumber, and coins and target time are rebuilt from zero
	/// before the clock restarts.
	/// </summary>
	void RestartTrack()
	{
		ThisLevelPlayerCar.playerCar.gameObject.SetActive(true);
		ThisLevelPlayerCar.playerCarCamera.enabled = true;

		SetPlayerCarStartPosition(new Vector3(0.0f,5.0f,-150.0f),Vector3.zero);

		SetPlayerCarStartPosition(tracksOnLevel[(tracksOnLevel.Count-1)].track.points[0].worldPosition + new Vector3(0f,5f,0f), tracksOnLevel[tracksOnLevel.Count-1].track.GetTrackDirection(0));

		coinsOnLevel.Clear();

		coinsAmountOnLevel = 0;
		ThisLevelTrack.TargetTime = 0;

		foreach(var v in tracksOnLevel)
		{
			ProcessTrackWithCoins (v);
		}

		prevourTime = Time.fixedTime;
		isStartedTrack = true;
	}

	/// <summary>
	/// If no container matches, no track is built and the car is not moved, but the environment is
	/// still generated and the clock started.
	/// </summary>
	void GenerateTracksByLevelNumber(int lvl)
	{
		if(tracksOnLevel == null)
		{
			tracksOnLevel = new List<TrackBuildR>();
		}
		else
		{
			tracksOnLevel.Clear();
		}

		coinsOnLevel.Clear();
		coinsAmountOnLevel = 0;
		ThisLevelTrack.TargetTime = 0;

		TrackBuildR track = null;

		foreach(var v in ThisLevelXMLTracks)
		{
			if(v.levelNumber == lvl)
			{
				foreach(var layout in v.LevelTrack)
				{
					// Each layout gets its own copy of the template, so the template is not
					// changed here.
					track = Instantiate(ThisLevelTrack.LevelTrack);

					track.FromXML(string.Empty,layout.text);

					// Roof, walls and point boundaries are flattened before ForceFullRecalculation
					// so the rebuild uses these settings.
					track.track.includeColliderRoof = false;
					track.track.trackColliderWallHeight = 0.0f;


					for(int i =0; i < track.track.points.Length; i++)
					{
						track.track.points[i].boundaryHeight = 0.0f;
					}

					track.gameObject.SetActive(true);

					track.ForceFullRecalculation();

					// The coin raycasts look for the Track layer, and UnloadTrack finds tracks to
					// destroy by the Track tag.
					track.gameObject.layer = LayerMask.NameToLayer("Track");
					track.gameObject.tag = "Track";

					tracksOnLevel.Add(track);
					ProcessTrackWithCoins (track);
				}
			}
		}

		// track holds the last layout built, so the car starts 5 units above that track's first
		// point, facing along it.
		if(track != null)
		{
			SetPlayerCarStartPosition(track.track.points[0].worldPosition + new Vector3(0f,5f,0f), track.track.GetTrackDirection(0));		
		}
		GenerateEnviroment();
	}


	void LoadTrackByLevelNumber(int levelnumber)
	{
		ThisLevelTrack.LevelTrack.Clear();

		string levelstring = "level"+levelnumber.ToString();

		// For example, level 3 loads "Levels/level3" into the template itself rather than into a
		// copy.
		TextAsset fileInfo = (TextAsset)Resources.Load("Levels/"+levelstring.Replace(".txt",string.Empty), typeof(TextAsset));

		string xmlInput = fileInfo.text;

		if(xmlInput != string.Empty)
		{
			ThisLevelTrack.LevelTrack.FromXML(string.Empty,xmlInput);
			ThisLevelTrack.LevelTrack.gameObject.layer = LayerMask.NameToLayer("Track");

			ThisLevelTrack.LevelTrack.ForceFullRecalculation();
		}
	}

	/// <summary>
	/// Last step of a build: enables the car and camera, then starts the clock from the current
	/// fixed time.
	/// </summary>
	void GenerateEnviroment()
	{
		TerrainPrefabController.GenerateEnviromentObject();
		ThisLevelPlayerCar.playerCar.gameObject.SetActive(true);

		ThisLevelPlayerCar.playerCarCamera.enabled = true;

		prevourTime = Time.fixedTime;
		isStartedTrack = true;
	}


	/// <summary>
	/// Walks the track from 0.2 to 0.8 of its parameter and casts short rays on the Track layer
	/// from 1.25 above the centreline to choose each coin's spot, adding every coin to the count
	/// and the list.
	/// </summary>
	void ProcessTrackWithCoins(TrackBuildR track)
	{
		worldPosTrack = track.transform.position;

		// With a step of 0.075 coins are tried at 0.2, 0.275 ... 0.8, giving 9 positions.
		float current = 0.2f;
		float step = ThisLevelTrack.trackCoinStep;
		Vector3 worldPos = Vector3.zero;

		float rndchance = 0.0f;
		// Seeding with the frame count makes skips and random offsets repeat for builds on the
		// same frame number, and it reseeds Unity's global generator.
		Random.seed = Time.frameCount;

		while(current <= 0.8f)
		{
			rndchance = Random.Range(0.0f,1.0f);

			if(rndchance < ThisLevelTrack.trackCoinSkipProb)
			{
				current+=step;

				continue;
			}
			worldPos = worldPosTrack + track.track.GetTrackPosition(current) + new Vector3(0f,1.25f,0f);

			// Track within 2 below: the coin sits on the surface if track lies within 4 to the
			// left or right, otherwise 2 above the centreline point.
			if(Physics.Raycast(worldPos,Vector3.down, 2.0f, 1<<LayerMask.NameToLayer("Track")))
			{
				Transform temp = null;

				// Left is tested before right, so hits on both sides give a LeftDown coin.
				if(Physics.Raycast(worldPos,Vector3.left, 4.0f, 1<<LayerMask.NameToLayer("Track")))
				{
					temp = Instantiate(ThisLevelTrack.PrizePrefab,worldPos + new Vector3(0f,-1.25f,0f), ThisLevelTrack.PrizePrefab.rotation) as Transform;

					temp.gameObject.name = "coin_LeftDown" + worldPos.ToString();
					coinsAmountOnLevel++;
					coinsOnLevel.Add(temp);
					// Surface coins and coin_UP coins get a doubled collider radius.
					temp.GetComponent<SphereCollider>().radius *= 2;
				}
				else if(Physics.Raycast(worldPos,Vector3.right, 4.0f, 1<<LayerMask.NameToLayer("Track")))
				{
					temp = Instantiate(ThisLevelTrack.PrizePrefab,worldPos + new Vector3(0f,-1.25f,0f), ThisLevelTrack.PrizePrefab.rotation) as Transform;

					temp.gameObject.name = "coin_RightDown" + worldPos.ToString();
					coinsAmountOnLevel++;
					coinsOnLevel.Add(temp);
					temp.GetComponent<SphereCollider>().radius *= 2;
				}
				else
				{
					temp = Instantiate(ThisLevelTrack.PrizePrefab,worldPos + new Vector3(0f,0.75f,0f), ThisLevelTrack.PrizePrefab.rotation) as Transform;
					temp.gameObject.name = "coin_" + worldPos.ToString();
					coinsAmountOnLevel++;
					coinsOnLevel.Add(temp);
				}
			}
			else if(Physics.Raycast(worldPos,Vector3.left, 4.0f,  1<<LayerMask.NameToLayer("Track")))
			{
				Transform temp = Instantiate(ThisLevelTrack.PrizePrefab,worldPos + new Vector3(-5f,0f,0f), ThisLevelTrack.PrizePrefab.rotation) as Transform;
				temp.gameObject.name = "coin_Left" + worldPos.ToString();
				coinsAmountOnLevel++;
				coinsOnLevel.Add(temp);
			}
			else if(Physics.Raycast(worldPos,Vector3.right, 4.0f, 1<<LayerMask.NameToLayer("Track")))
			{
				Transform temp = Instantiate(ThisLevelTrack.PrizePrefab,worldPos + new Vector3(5f,0f,0f), ThisLevelTrack.PrizePrefab.rotation) as Transform;
				temp.gameObject.name = "coin_Right" + worldPos.ToString();
				coinsAmountOnLevel++;
				coinsOnLevel.Add(temp);
			}
			else if(!Physics.Raycast(worldPos,Vector3.down, 4.0f,  1<<LayerMask.NameToLayer("Track")) && !Physics.Raycast(worldPos,Vector3.left, 4.0f, 1<<LayerMask.NameToLayer("Track")) && !Physics.Raycast(worldPos,Vector3.right, 4.0f, 1<<LayerMask.NameToLayer("Track")))
			{
				Transform temp = Instantiate(ThisLevelTrack.PrizePrefab,worldPos+ new Vector3(0f,-2f,0f), ThisLevelTrack.PrizePrefab.rotation) as Transform;
				temp.gameObject.name = "coin_UP" + worldPos.ToString();
				temp.GetComponent<SphereCollider>().radius *= 2;
				coinsAmountOnLevel++;
				coinsOnLevel.Add(temp);
			}
			else
			{
				// Remaining case, with track between 2 and 4 below: the coin keeps its height and
				// moves a random -6.5 to 6.5 along world x, keeping the prefab's name.
				worldPos += new Vector3(Random.Range(-0.65f,0.65f) * 10f,0f,0f);
				coinsOnLevel.Add(Instantiate(ThisLevelTrack.PrizePrefab,worldPos, ThisLevelTrack.PrizePrefab.rotation) as Transform);
				coinsAmountOnLevel++;
			}

			current += step;
		}

		// TargetTime is reset with the coin count when a level is built or restarted, so it sums
		// the shares of this level's tracks; for example 0.075 × 800 length adds 60.
		ThisLevelTrack.TargetTime += Mathf.FloorToInt(ThisLevelTrack.TargetTimeStepPerLength * track.track.trackLength );
	}

	/// <summary>
	/// The car's motion state is reset and its speed zeroed before it moves; rot is a direction,
	/// turned into a rotation facing along it.
	/// </summary>
	void SetPlayerCarStartPosition(Vector3 v, Vector3 rot)
	{
		ThisLevelPlayerCar.playerCar.ResetAll();

		ThisLevelPlayerCar.playerCar.speed = 0.0f;

		carTransform = ThisLevelPlayerCar.playerCar.transform;

		carTransform.localRotation = Quaternion.LookRotation(rot) ;

		carTransform.position = v;
	}

	void CheckForCarPosition()
	{
		if(ThisLevelPlayerCar.playerCar.FrontLeftWheelCollider.GetGroundHit(out wheelHit) && ThisLevelPlayerCar.playerCar.FrontRightWheelCollider.GetGroundHit(out wheelHit) && ThisLevelPlayerCar.playerCar.RearLeftWheelCollider.GetGroundHit(out wheelHit) && ThisLevelPlayerCar.playerCar.RearRightWheelCollider.GetGroundHit(out wheelHit))
		{
			// Dequeuing only above 20 lets the queue hold up to 21 positions.
			if(lastGoodPositions.Count > 20)
			{
				lastGoodPositions.Dequeue();
			}

			lastGoodPositions.Enqueue(carTransform.position);
		}

		// Scans every active coin for the one nearest the car.
		float dist = float.MaxValue;

		foreach(var v in coinsOnLevel)
		{
			if(v == null)
			{
				continue;
			}

			if(v.gameObject.activeSelf)
			{
				if(Vector3.Distance(v.position,carTransform.position)<dist)
				{
					mostCloseCoin = v;

					dist = Vector3.Distance(v.position, carTransform.position);
				}
			}
		}

		MessageDispatcher.SendMessage(this,"OnCloseCoinDetected",mostCloseCoin,0);
	}


	#region Signals

	void OnCoinPickUp(IMessage rMessage )
	{
		// The message data is not used here; PlayerController reads the same message as points.
		coinsAmountOnLevel--;
		if(coinsAmountOnLevel == 0)
		{
			//LEVEL COMPLETE

			Debug.Log("LEVEL COMPLETE EVENT!");
			isStartedTrack = false;
			// The payload {levelNumber, TargetTime} is read by PlayerController as level and
			// target seconds, with Time.deltaTime passed as the delay.
			MessageDispatcher.SendMessage(this,"OnLevelComplete",new int[] {levelNumber,ThisLevelTrack.TargetTime}, Time.deltaTime);
		}
	}

	void OnTerrainTouch(IMessage rMessage)
	{
		if(lastGoodPositions == null)
		{
			return;
		}
		if(lastGoodPositions.Count == 0)
		{
			return;
		}

		// Peek takes the oldest stored position, so the car goes back up to 21 grounded steps, not
		// to the latest one.
		Vector3 stablePos = lastGoodPositions.Peek();

		Debug.Log(stablePos);

		// Direction is taken from the instantiated track in tracksOnLevel nearest to that position.
		TrackBuildR goodtrack = ThisLevelTrack.LevelTrack;
		float dist = float.MaxValue;

		foreach(var v in tracksOnLevel)
		{
			// Track positions are offset by the track's transform, as in ProcessTrackWithCoins,
			// before comparing distances.
			float d = Vector3.Distance(v.transform.position + v.track.GetTrackPosition(v.track.GetNearestPoint(stablePos)), stablePos);

			if(d < dist)
			{
				goodtrack = v;
				dist = d;
			}
		}

		float goodtime = goodtrack.track.GetNearestPoint(stablePos);

		Debug.Log(goodtime);

		// The car is set 1 unit above the saved position, facing along the track direction at the
		// nearest point.
		SetPlayerCarStartPosition(stablePos + Vector3.up, goodtrack.track.GetTrackDirection(goodtime)) ;
	}

	void OnLevelStart(IMessage rMessage)
	{
		// The data must be an int level number, or the cast throws.
		levelNumber = (int)rMessage.Data;
		LoadTrackByLevel();
	}

	void OnLevelEnd(IMessage rMessage)
	{
		// true restarts on the same tracks; false returns to the menu.
		bool isRestart = (bool)rMessage.Data;

		UnloadTrack(isRestart);
	}

	void OnSoundUpdate(IMessage rMessage)
	{
		// Sound switches the global listener volume fully on or off, while music only mutes its
		// own source.
		if(!(bool)rMessage.Data)
		{
			AudioListener.volume = 0.0f;
		}
		else
		{
			AudioListener.volume = 1.0f;
		}
	}

	void OnMusicUpdate(IMessage rMessage)
	{
		ThisLevelMusic.mute = !(bool)rMessage.Data;
	}

	#endregion
}
