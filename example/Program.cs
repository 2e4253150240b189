// Host: stands in for Unity's scene and player loop. It builds the scene in code, runs the frame loop of
// the engine stand-in and turns typed commands into what the menu and the car's driver would send.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using com.ootii.Messages;
using UnityEngine;

// Registers printing listeners for the UI messages, builds the player, coin, car, sign, terrain
// and level objects, and loads every level*.txt layout, then reads commands until input ends. Each
// command sends one dispatcher message followed by a frame, or moves the car and runs frames.
// After every line, even an unknown one, a status line is printed. The invariant culture is set
// first so that float parsing and printing use a dot, which the status format depends on.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
Transform nearest = null;
foreach (var type in new[] { "OnProfileLoaded", "OnSoundUpdateUI", "OnCoinPickUpUI", "OnLevelTimeUpdateUI", "OnLevelCompleteUI" })
{
    // Prints the type and the data, spreading int arrays into space-separated numbers; that is how
    // profile lines such as "OnProfileLoaded 0 -1 ..." come out.
    MessageDispatcher.AddListener(type, m => Console.WriteLine(type + " " + (m.Data is int[] numbers ? string.Join(" ", numbers) : m.Data)));
}
// Keeps the latest transform sent, so data that is not a Transform gives null; the status line
// shows that object's name.
MessageDispatcher.AddListener("OnCloseCoinDetected", m => nearest = m.Data as Transform);

new GameObject("Player").AddComponent<PlayerController>();

// The coin is made as a prefab, so it stays out of the scene and out of the coin count, and only
// copies made from it are counted. Its trigger sphere of radius 1.5 is what the car's box must
// reach to touch a copy.
var coin = new GameObject("coin", true) { tag = "Coin" };
var pickUp = coin.AddComponent<SphereCollider>();
pickUp.isTrigger = true;
pickUp.radius = 1.5f;
coin.AddComponent<Renderer>();
coin.AddComponent<ItemCoin>();

// Tagged Player so that the terrain's OnCollisionEnter reports it; it is kept inactive, and shown
// as hidden in the status, until something activates it.
var car = new GameObject("car") { tag = "Player" };
car.SetActive(false);
// The box is 1 high and centred on the car, so the car controller's FixedUpdate rests the car's
// position 0.5 above whatever its ray hits: a road top at y 0 gives y 0.5.
car.AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 4f);
var controller = car.AddComponent<RCCCarControllerV2>();
// Adds a wheel collider at a corner offset; the four calls below put the wheels at x ±1 and z ±2,
// inside the 2 by 4 body.
WheelCollider Wheel(float x, float z)
{
    var wheel = car.AddComponent<WheelCollider>();
    wheel.center = new Vector3(x, 0f, z);
    return wheel;
}
controller.FrontLeftWheelCollider = Wheel(-1f, 2f);
controller.FrontRightWheelCollider = Wheel(1f, 2f);
controller.RearLeftWheelCollider = Wheel(-1f, -2f);
controller.RearRightWheelCollider = Wheel(1f, -2f);
var camera = new GameObject("camera").AddComponent<RCCCarCamera>();
camera.playerCar = car.transform;
// Disabled so its Update does not follow the car; it stays at (0, 30, -60) until something enables
// it.
camera.enabled = false;
camera.transform.position = new Vector3(0f, 30f, -60f);

var sign = new GameObject("sign").AddComponent<ItemDetector>();
sign.Transform = sign.SignTransform = sign.transform;
// Parenting comes first, so the position set next is stored as an offset from the car and the sign
// rides 2 above the car wherever it is driven.
sign.transform.parent = car.transform;
sign.transform.position = new Vector3(0f, 2f, 0f);

var terrain = new GameObject("terrain");
var ground = terrain.AddComponent<BoxCollider>();
// The ground slab spans y -3 to -2, so a car resting on it has y -1.5.
ground.center = new Vector3(0f, -2.5f, 0f);
ground.size = new Vector3(2000f, 1f, 2000f);
var enviroment = terrain.AddComponent<TerrainPrefabController>();
// The environment prefab is kept out of the scene, and each copy made from it counts under the
// Environment tag.
enviroment.prefab = new GameObject("enviroment", true) { tag = "Environment" };

var template = new GameObject("track");
// Kept inactive so that the template's TrackBuildR gets no Awake, Start or updates; only its
// copies run.
template.SetActive(false);

var level = new GameObject("Level").AddComponent<LevelController>();
level.ThisLevelMusic = level.gameObject.AddComponent<AudioSource>();
level.ThisLevelTrack = new LevelController.TrackContainer { LevelTrack = template.AddComponent<TrackBuildR>(), PrizePrefab = coin.transform };
// Each level*.txt name is grouped by its first run of digits, so level1 and level1b would both
// become layouts of level 1, and ordinal sorting fixes the order within a group. A name with no
// digits gives an empty match, and int.Parse then throws.
level.ThisLevelXMLTracks = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", "Levels"), "level*.txt")
    .Select(Path.GetFileNameWithoutExtension).OrderBy(f => f, StringComparer.Ordinal).GroupBy(f => int.Parse(Regex.Match(f, @"\d+").Value))
    .Select(g => new LevelController.TrackPrefabsContainer { levelNumber = g.Key, LevelTrack = g.Select(f => (TextAsset)Resources.Load("Levels/" + f, typeof(TextAsset))).ToArray() })
    .ToArray();
level.ThisLevelPlayerCar = new LevelController.CarContainer { playerCar = controller, playerCarCamera = camera };
level.TerrainPrefabController = enviroment;
// One frame before reading input, so that every component has had Start.
Time.Step();

for (string line; (line = Console.ReadLine()) != null;)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // An empty or unknown line sends nothing but still prints a status. A command missing its
    // argument throws when words[1] is read, which ends the program.
    switch (words.FirstOrDefault())
    {
        case "start": Send("OnLevelStart", int.Parse(words[1])); break;
        case "drive":
            car.transform.position = new Vector3(float.Parse(words[1]), float.Parse(words[2]), float.Parse(words[3]));
            // Half a second is 25 frames, enough for the car to settle and for contacts at the new
            // position to be reported.
            Run(0.5f);
            break;
        case "wait": Run(float.Parse(words[1])); break;
        case "restart": Send("OnLevelEnd", true); break;
        case "menu": Send("OnLevelEnd", false); break;
        case "sound": Send("OnSoundUpdate", words[1] == "on"); break;
        case "music": Send("OnMusicUpdate", words[1] == "on"); break;
        case "stars": Send("OnStarsUpdate", null); break;
    }
    // The tests match the exact wording of this line, including the one-decimal vector format and
    // the rounded sign angle.
    Console.WriteLine($"car {(car.activeSelf ? car.transform.position.ToString() : "hidden")} camera {camera.transform.position} coins {Count("Coin")}"
        + $" tracks {Count("Track")} environment {Count("Environment")} nearest {nearest?.gameObject.name} sign {sign.transform.rotation.eulerAngles.y:F0}"
        + $" volume {AudioListener.volume} music {(level.ThisLevelMusic.mute ? "muted" : "on")}");
}

// Only active objects in the scene are counted, so prefabs and inactive objects are left out.
int Count(string tag) => GameObject.FindGameObjectsWithTag(tag).Length;

void Send(string type, object data)
{
    // With a zero delay the dispatcher runs the listeners at once; the frame that follows lets any
    // objects they created get Start.
    MessageDispatcher.SendMessage(null, type, data, 0f);
    Time.Step();
}

void Run(float seconds)
{
    // The frame count is rounded to the nearest number of 0.02 s steps: wait 1.5 gives floor(75.5)
    // = 75 frames, and a wait under 0.01 s gives none.
    for (int i = Mathf.FloorToInt(seconds / Time.deltaTime + 0.5f); i > 0; i--) Time.Step();
}
