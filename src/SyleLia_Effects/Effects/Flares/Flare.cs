/*
 * Registers this flare with the shared FlareRenderer while enabled and unregisters it when
 * disabled. The renderer keeps its transform, style and screenSpace flag in a pooled slot and
 * draws it each frame.
 */
namespace SyleLia.Effects.Flares {
  using UnityEngine;

  public class Flare : MonoBehaviour {

    public FlareStyle style;

    public Transform cachedTransform;
    public GameObject cachedGameObject;

    public bool screenSpace = true;

    void OnEnable() {
      cachedTransform = transform;
      cachedGameObject = gameObject;

      if (FlareRenderer.instance != null) {
        // Removing first means a repeated enable cannot take a second slot.
        FlareRenderer.instance.RemoveFlare(this);
        FlareRenderer.instance.AddFlare(this);
      }
    }

    void OnDisable() {
      if (FlareRenderer.instance != null) {
        FlareRenderer.instance.RemoveFlare(this);
      }
    }

    public void ChangeStyle(FlareStyle newStyle) {
      if (FlareRenderer.instance != null) {
        FlareRenderer.instance.RemoveFlare(this);

        style = newStyle;

        FlareRenderer.instance.AddFlare(this);
      }
    }
  }
}
