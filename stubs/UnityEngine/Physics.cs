// A plain stand-in for the Unity engine (not Unity): the camera's projection and raycasts against box colliders.
namespace UnityEngine {
  using System;
  using System.Linq;

  public class Camera : Component {
    /// <summary>
    /// Takes the first camera on an active object, where Unity looks for the camera tagged
    /// MainCamera.
    /// </summary>
    public static Camera main => FindObjectOfType<Camera>();

    public int pixelWidth = 800;
    public int pixelHeight = 600;
    public float nearClipPlane = 0.3f;
    public float fieldOfView = 60f;

    public float aspect => (float)pixelWidth / pixelHeight;

    public Vector3 WorldToScreenPoint(Vector3 position) {
      Vector3 forward = transform.forward;
      Vector3 right = new Vector3(forward.z, 0f, -forward.x);
      right = right * (1f / (float)Math.Sqrt(Vector3.Dot(right, right)));
      Vector3 up = new Vector3(forward.y * right.z - forward.z * right.y, forward.z * right.x - forward.x * right.z, forward.x * right.y - forward.y * right.x);
      Vector3 offset = position - transform.position;
      float depth = Vector3.Dot(offset, forward);
      float halfHeight = depth * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
      return new Vector3((Vector3.Dot(offset, right) / (halfHeight * aspect) + 1f) * 0.5f * pixelWidth, (Vector3.Dot(offset, up) / halfHeight + 1f) * 0.5f * pixelHeight, depth);
    }
  }

  public struct Ray {
    public Vector3 origin;
    public Vector3 direction;

    public Ray(Vector3 origin, Vector3 direction) {
      this.origin = origin;
      this.direction = direction * (1f / (float)Math.Sqrt(Vector3.Dot(direction, direction)));
    }
  }

  public struct RaycastHit {
    public Collider collider;
  }

  public struct LayerMask {
    public int value;

    public static implicit operator int(LayerMask mask) => mask.value;
    public static implicit operator LayerMask(int value) => new LayerMask { value = value };
  }

  public static class Physics {
    /// <summary>
    /// Treats every collider, mesh ones included, as an unrotated box of the transform's scale
    /// around its position; Unity tests the collider's real shape.
    /// </summary>
    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) {
      hitInfo = default;
      foreach (Collider collider in GameObject.ActiveComponents().OfType<Collider>().Where(collider => (layerMask & 1 << collider.gameObject.layer) != 0)) {
        Vector3 low = collider.transform.position - 0.5f * collider.transform.localScale;
        Vector3 high = collider.transform.position + 0.5f * collider.transform.localScale;
        float enter = float.NegativeInfinity;
        float exit = float.PositiveInfinity;
        for (int axis = 0; axis < 3; ++axis) {
          float first = (Axis(low, axis) - Axis(ray.origin, axis)) / Axis(ray.direction, axis);
          float second = (Axis(high, axis) - Axis(ray.origin, axis)) / Axis(ray.direction, axis);
          enter = Math.Max(enter, Math.Min(first, second));
          exit = Math.Min(exit, Math.Max(first, second));
        }
        if (enter >= 0f && enter <= exit && enter <= maxDistance) {
          maxDistance = enter;
          hitInfo.collider = collider;
        }
      }
      return hitInfo.collider != null;
    }

    private static float Axis(Vector3 vector, int axis) {
      return axis == 0 ? vector.x : axis == 1 ? vector.y : vector.z;
    }
  }
}
