namespace SyleLia.Effects.Flares.Tests {
  using System.Collections.Generic;
  using System.Linq;
  using UnityEngine;
  using Xunit;

  // One scene a test, built as Unity loads one: fields set while inactive, then activated.
  // Camera: at the origin looking along z, 90 degrees, 800 x 800 pixels, so a point (x, y, 20) is (20x, 20y) pixels off centre.
  public class FlareRendererTests : System.IDisposable {
    /// <summary>
    /// Every object made through Make, kept for Dispose. The clones the renderer makes are not
    /// listed, but they go with their parents, because destroying an object destroys its children.
    /// </summary>
    private readonly List<GameObject> m_Objects = new List<GameObject>();
    private readonly Camera m_Camera;
    private readonly FlareStyle m_StyleA;
    private readonly FlareStyle m_StyleB;
    private readonly FlareRenderer m_Renderer;

    /// <summary>
    /// AddComponent on an inactive object holds back Awake and OnEnable, so both run at
    /// SetActive(true) with the styles already set.
    /// </summary>
    public FlareRendererTests() {
      m_Camera = Make("Camera").AddComponent<Camera>();
      m_Camera.fieldOfView = 90f;
      m_Camera.pixelHeight = 800;
      // With worldPositionStays false, the target's unit box sits around the camera. The last
      // frame of the occlusion test uses a camera lacking such a child and expects the flares
      // hidden.
      Make("Target").AddComponent<MeshCollider>().transform.SetParent(m_Camera.transform, false);
      m_StyleA = Style("A", true, false);
      m_StyleB = Style("B", false, true);
      GameObject canvas = Make("Canvas");
      canvas.SetActive(false);
      canvas.AddComponent<Canvas>();
      m_Renderer = canvas.AddComponent<FlareRenderer>();
      m_Renderer.supportedStyles = new[] { m_StyleA, m_StyleB };
      canvas.SetActive(true);
    }

    public void Dispose() {
      m_Objects.ForEach(Object.Destroy);
    }

    private GameObject Make(string name) {
      var gameObject = new GameObject(name);
      m_Objects.Add(gameObject);
      return gameObject;
    }

    // Distance 20 gives a scale of 1.8; a flare facing the camera, a core size of 3 and a beam size of 2.
    private FlareStyle Style(string name, bool beam, bool fixedScale) {
      return new FlareStyle {
        flareCorePrefab = Make(name + " Core"), flareBeamPrefab = beam ? Make(name + " Beam") : null, fixedScale = fixedScale,
        distanceSizeMinMax = new Vector2(2f, 1f), coreSizeMinMax = new Vector2(1f, 3f), beamSizeMinMax = new Vector2(2f, 4f),
        distanceFunction = AnimationCurve.Linear(0f, 0f, 100f, 1f), coreSizeFunction = AnimationCurve.Linear(0f, 0f, 1f, 1f), beamSizeFunction = AnimationCurve.Linear(0f, 1f, 1f, 0f)
      };
    }

    private Flare AddFlare(FlareStyle style, Vector3 position, bool screenSpace = true) {
      GameObject gameObject = Make("Flare");
      gameObject.SetActive(false);
      var flare = gameObject.AddComponent<Flare>();
      flare.style = style;
      flare.screenSpace = screenSpace;
      gameObject.transform.localPosition = position;
      gameObject.transform.forward = new Vector3(0f, 0f, -1f);
      gameObject.SetActive(true);
      return flare;
    }

    /// <summary>
    /// Start goes out on every frame, so Part's single-match lookups after several frames also
    /// require that a repeated Start adds no second part with the same name.
    /// </summary>
    private void RunFrame() {
      m_Renderer.gameObject.SendMessage("Start");
      m_Renderer.gameObject.SendMessage("LateUpdate");
    }

    private Transform Part(string name, Component parent = null) {
      return (parent ?? m_Renderer).transform.Cast<Transform>().Single(part => part.gameObject.name == name);
    }

    private bool Shown(string name, Component parent = null) {
      return Part(name, parent).gameObject.activeSelf;
    }

    private static float[] Round(Vector3 vector) {
      return new[] { vector.x, vector.y, vector.z }.Select(value => (float)System.Math.Round(value, 2)).ToArray();
    }

    [Fact]
    public void InstanceIsTheScenesRendererUntilDestroyed() {
      m_Renderer.gameObject.SetActive(false);
      Assert.Same(m_Renderer, FlareRenderer.instance);
      var other = Make("Other Canvas").AddComponent<FlareRenderer>();
      Object.Destroy(m_Renderer.gameObject);
      Assert.Same(other, FlareRenderer.instance);
      Object.Destroy(other.gameObject);
      Assert.Null(FlareRenderer.instance);
    }

    [Fact]
    public void StartPoolsThreeHiddenPartsOfEachStyle() {
      RunFrame();
      // The parts come index by index, a beam before a core; B has no beam prefab, so it has only
      // cores.
      Assert.Equal(new[] {
        "A Beam(Clone) 0", "A Core(Clone) 0", "A Beam(Clone) 1", "A Core(Clone) 1", "A Beam(Clone) 2", "A Core(Clone) 2",
        "B Core(Clone) 0", "B Core(Clone) 1", "B Core(Clone) 2"
      }, m_Renderer.transform.Cast<Transform>().Where(part => !part.gameObject.activeSelf).Select(part => part.gameObject.name));
    }

    [Fact]
    public void FlaresTakeFreeInstancesOfTheirStyleAndGiveThemBack() {
      // This flare's style is not among supportedStyles, and the checks below expect it to take no
      // A part.
      AddFlare(new FlareStyle(), new Vector3(0f, 0f, 20f));
      // Four flares at x 1 to 4 and depth 20 share three A parts: the offsets 20, 40 and 60 go to
      // the first three flares.
      Flare[] flares = Enumerable.Range(1, 4).Select(x => AddFlare(m_StyleA, new Vector3(x, 0f, 20f))).ToArray();
      RunFrame();
      Assert.Equal(new[] { 20f, 40f, 60f }, new[] { 0, 1, 2 }.Select(j => Round(Part("A Core(Clone) " + j).localPosition)[0]));
      flares[0].gameObject.SetActive(false);
      Assert.False(Shown("A Core(Clone) 0") || Shown("A Beam(Clone) 0"));
      // Cycling the fourth flare makes it take part 0, which was freed above: 20 × 4 = 80.
      flares[3].gameObject.SetActive(false);
      flares[3].gameObject.SetActive(true);
      RunFrame();
      Assert.Equal(80f, Round(Part("A Core(Clone) 0").localPosition)[0]);
    }

    [Fact]
    public void ChangeStyleMovesTheFlareToTheNewStylesParts() {
      AddFlare(m_StyleA, new Vector3(0f, 0f, 20f)).ChangeStyle(m_StyleB);
      RunFrame();
      Assert.False(Shown("A Core(Clone) 0"));
      Assert.True(Shown("B Core(Clone) 0"));
    }

    [Fact]
    public void AFramePlacesSeenFlaresAndHidesOccludedOnes() {
      AddFlare(m_StyleA, new Vector3(4f, 2f, 20f));
      AddFlare(m_StyleB, new Vector3(-4f, 2f, 20f), false);
      AddFlare(m_StyleA, new Vector3(0f, 0f, 30f));
      GameObject wall = Make("Wall");
      wall.AddComponent<MeshCollider>();
      wall.layer = 8;
      // The box spans x and y from -1 to 1 and z from 9.5 to 10.5 on layer 8. It crosses the line
      // to (0, 0, 30), but not the lines to (±4, 2, 20), which are at x ±2 at depth 10.
      wall.transform.localPosition = new Vector3(0f, 0f, 10f);
      wall.transform.localScale = new Vector3(2f, 2f, 1f);
      RunFrame();
      // The position is 20 × 4 = 80 and 20 × 2 = 40 pixels off centre. The scale is 1.8 × 3 = 5.4
      // for the core and 1.8 × 2 = 3.6 for the beam.
      Assert.Equal(new[] { 80f, 40f, 1.5f }, Round(Part("A Core(Clone) 0").localPosition));
      Assert.Equal(new[] { 5.4f, 5.4f, 5.4f }, Round(Part("A Core(Clone) 0").localScale));
      Assert.Equal(new[] { 3.6f, 3.6f, 3.6f }, Round(Part("A Beam(Clone) 0").localScale));
      // camera space: on the near plane (1.5, whose half height is 1.5), scaled by the fixed eye-space size (3, 3, 1)
      Transform cameraPart = Part("B Core(Clone) 0", m_Camera);
      Assert.True(Shown("B Core(Clone) 0", m_Camera));
      // The position is (-4, 2) × 1.5 / 20, and the scale is 5.4 × (3, 3, 1).
      Assert.Equal(new[] { -0.3f, 0.15f, 1.5f }, Round(cameraPart.localPosition));
      Assert.Equal(new[] { 16.2f, 16.2f, 5.4f }, Round(cameraPart.localScale));
      Assert.False(Shown("A Core(Clone) 1"));
      // Dropping layer 8 from the mask lets the frame look past the wall.
      m_Renderer.occlusionLayerMask = ~(1 << 8);
      RunFrame();
      Assert.True(Shown("A Core(Clone) 1"));
      // Destroying the camera destroys its children too, including the target and B's part; the
      // next frame, with no camera, keeps part 0 shown.
      Object.Destroy(m_Camera.gameObject);
      RunFrame();
      Assert.True(Shown("A Core(Clone) 0"));
      Make("Camera Without Target").AddComponent<Camera>();
      RunFrame();
      Assert.False(Shown("A Core(Clone) 0") || Shown("A Beam(Clone) 1"));
    }

    [Fact]
    public void DisablingHidesThePartsAndDestroyingDestroysThem() {
      AddFlare(m_StyleA, new Vector3(0f, 0f, 20f));
      AddFlare(m_StyleB, new Vector3(0f, 0f, 20f), false);
      RunFrame();
      m_Renderer.gameObject.SetActive(false);
      Assert.False(Shown("B Core(Clone) 0", m_Camera) || Shown("A Core(Clone) 0"));
      Object.Destroy(m_Renderer.gameObject);
      // Destroying the canvas also removed the part the renderer had put under the camera.
      Assert.Equal(new[] { "Target" }, m_Camera.transform.Cast<Transform>().Select(part => part.gameObject.name));
    }

    [Fact]
    public void LogWritesTheTaggedMessageAsTheGivenKind() {
      System.IO.TextWriter standardOutput = System.Console.Out;
      var output = new System.IO.StringWriter();
      System.Console.SetOut(output);
      FlareRenderer.Log(LogType.Error, "a");
      FlareRenderer.Log(LogType.Warning, "b");
      FlareRenderer.Log(LogType.Log, "c");
      System.Console.SetOut(standardOutput);
      Assert.Equal("Error: [FlareRenderer] a\nWarning: [FlareRenderer] b\nLog: [FlareRenderer] c\n", output.ToString());
    }
  }
}
