// Plays Unity's part on the stand-in: loads a scene, runs one frame, prints the pooled flare parts.
using SyleLia.Effects.Flares;
using UnityEngine;

// Builds a small scene by hand, then sends Start and LateUpdate once and prints each child of the
// canvas and the camera with its state, position and scale. The scene holds a camera with a unit
// collider at its own position, a canvas holding a FlareRenderer with two styles, a wall and three
// flares. The canvas and each flare are filled in while inactive and then activated, so Awake and
// OnEnable run after their fields are set.
var camera = new GameObject("Main Camera").AddComponent<Camera>();
var target = new GameObject("Flare Target");
target.AddComponent<MeshCollider>();
// With worldPositionStays false the target keeps local position zero, so its unit box surrounds
// the camera.
target.transform.SetParent(camera.transform, false);

FlareStyle Style(string name, bool beam) => new FlareStyle {
  flareCorePrefab = new GameObject(name + " Core"), flareBeamPrefab = beam ? new GameObject(name + " Beam") : null,
  distanceSizeMinMax = new Vector2(1f, 0.5f), coreSizeMinMax = new Vector2(0.5f, 1f), beamSizeMinMax = new Vector2(1f, 3f),
  distanceFunction = AnimationCurve.Linear(0f, 0f, 100f, 1f), coreSizeFunction = AnimationCurve.Linear(0f, 0f, 1f, 1f), beamSizeFunction = AnimationCurve.Linear(0f, 0f, 1f, 1f)
};

var canvas = new GameObject("Canvas");
canvas.SetActive(false);
canvas.AddComponent<Canvas>();
var renderer = canvas.AddComponent<FlareRenderer>();
renderer.supportedStyles = new[] { Style("Sun", true), Style("Spark", false) };
canvas.SetActive(true);

var wall = new GameObject("Wall");
wall.AddComponent<MeshCollider>();
// At depth 20 the line from the camera to the flare at (10, 0, 40) is at x 5, which falls inside
// this box.
wall.transform.localPosition = new Vector3(5f, 0f, 20f);
wall.transform.localScale = new Vector3(2f, 2f, 1f);

void AddFlare(FlareStyle style, Vector3 position, bool screenSpace) {
  var gameObject = new GameObject("Flare");
  gameObject.SetActive(false);
  var flare = gameObject.AddComponent<Flare>();
  flare.style = style;
  flare.screenSpace = screenSpace;
  gameObject.transform.localPosition = position;
  gameObject.transform.forward = new Vector3(0f, 0f, -1f);
  gameObject.SetActive(true);
}

AddFlare(renderer.supportedStyles[0], new Vector3(2f, 1f, 30f), true);
AddFlare(renderer.supportedStyles[1], new Vector3(-3f, -1f, 15f), false);
AddFlare(renderer.supportedStyles[0], new Vector3(10f, 0f, 40f), true);

canvas.SendMessage("Start");
canvas.SendMessage("LateUpdate");

foreach (Transform parent in new[] { canvas.transform, camera.transform }) {
  foreach (Transform part in parent) {
    if (part != target.transform) {
      System.Console.WriteLine($"{parent.gameObject.name}/{part.gameObject.name}: {(part.gameObject.activeSelf ? "shown" : "hidden")}, position {part.localPosition}, scale {part.localScale}");
    }
  }
}
