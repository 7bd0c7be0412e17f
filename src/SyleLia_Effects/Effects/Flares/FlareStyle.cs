/*
 * Settings for one flare look: prefabs cloned for its core and, when set, its beam, plus ranges
 * and curves for their sizes.
 */
namespace SyleLia.Effects.Flares {
  using UnityEngine;

  public class FlareStyle : ScriptableObject {
    public GameObject flareCorePrefab;
    public GameObject flareBeamPrefab;

    public bool fixedScale;

    public Vector2 distanceSizeMinMax;
    public Vector2 coreSizeMinMax;
    public Vector2 beamSizeMinMax;

    public AnimationCurve distanceFunction;
    public AnimationCurve coreSizeFunction;
    public AnimationCurve beamSizeFunction;
  }
}
