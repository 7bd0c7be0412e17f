/*
 * Draws flares as pooled core and beam objects. For each style in supportedStyles it pre-creates
 * three inactive slots under this Canvas object. Flare components claim and release slots by style
 * through AddFlare and RemoveFlare, and LateUpdate places, scales and shows each claimed slot
 * relative to the main camera. The pool is built lazily by whichever of Start, AddFlare or
 * RemoveFlare runs first, and is torn down in OnDestroy. A flare is shown only when a ray from it
 * toward the camera hits nothing on occlusionLayerMask or hits the camera's child MeshCollider.
 */
namespace SyleLia.Effects.Flares {
  using MelnoliaCore;
  using UnityEngine;

  [RequireComponent(typeof(Canvas))]
  public class FlareRenderer : MonoBehaviour {

    public LayerMask occlusionLayerMask = ~0;

    /// <summary>
    /// One pool slot. LateUpdate only draws slots whose active flag is set, and active is set only
    /// while a flare's transform is stored here.
    /// </summary>
    private struct FlareInstance {
      public bool active;

      public Transform transform;
      public FlareStyle style;
      public GameObject core;
      public GameObject beam;

      public bool screenSpace;
    }

    public const int k_InitialFlarePoolSize = 3;
    private const float k_NearOffset = 0.1f;

    private static FlareRenderer s_Instance;

    /// <summary>
    /// Falls back to a scene search when Awake has not set the instance yet or the previous one was
    /// destroyed.
    /// </summary>
    public static FlareRenderer instance {
      get {
        if (s_Instance == null) {
          s_Instance = FindObjectOfType<FlareRenderer>();
        }

        return s_Instance;
      }
    }

    public FlareStyle[] supportedStyles;

    /// <summary>
    /// The outer index matches supportedStyles, and each inner array holds the fixed slots for that
    /// style.
    /// </summary>
    private FlareInstance[][] m_FlarePool;

    /// <summary>
    /// MeshCollider found under the main camera. A ray hit on it counts as an unblocked view.
    /// </summary>
    private MeshCollider m_Target;
    private Camera m_Camera;

    void Awake() {
      if (s_Instance == null) {
        s_Instance = this;
      }
    }

    void Start() {
      InitFlarePool();
    }

    void OnDestroy() {
      CleanupFlarePool();

      if (s_Instance == this) {
        s_Instance = null;
      }
    }

    /// <summary>
    /// Hides every part but leaves the active flags and transforms as they are, so claimed flares
    /// show again on the next LateUpdate after re-enabling.
    /// </summary>
    void OnDisable() {
      if (m_FlarePool != null) {
        for (int i = 0; i < m_FlarePool.Length; ++i) {
          FlareInstance[] flarePoolStyle = m_FlarePool[i];
          if (flarePoolStyle != null) {
            for (int j = 0; j < flarePoolStyle.Length; ++j) {
              FlareInstance instance = flarePoolStyle[j];
              if (instance.core != null) {
                instance.core.SetActive(false);
              }
              if (instance.beam != null) {
                instance.beam.SetActive(false);
              }
              flarePoolStyle[j] = instance;
            }
          }
        }
      }
    }

    private void InitFlarePool() {
      // Builds the pool only once, so the null check lets Start, AddFlare and RemoveFlare all call
      // it. Each style gets k_InitialFlarePoolSize slots and the pool never grows.
      if (m_FlarePool == null) {
        Transform t = transform;

        m_FlarePool = new FlareInstance[supportedStyles.Length][];

        for (int i = 0; i < m_FlarePool.Length; ++i) {
          FlareStyle style = supportedStyles[i];

          var flarePoolStyle = new FlareInstance[k_InitialFlarePoolSize];
          m_FlarePool[i] = flarePoolStyle;

          for (int j = 0; j < flarePoolStyle.Length; ++j) {
            FlareInstance instance = new FlareInstance();

            if (style.flareBeamPrefab != null) {
              instance.beam = Instantiate(supportedStyles[i].flareBeamPrefab) as GameObject;
              instance.beam.transform.SetParent(t, false);
              instance.beam.SetActive(false);
              instance.beam.name = string.Format("{0} {1}", instance.beam.name, j);
            }

            if (style.flareCorePrefab != null) {
              instance.core = Instantiate(supportedStyles[i].flareCorePrefab) as GameObject;
              instance.core.transform.SetParent(t, false);
              instance.core.SetActive(false);
              instance.core.name = string.Format("{0} {1}", instance.core.name, j);
            }

            instance.style = supportedStyles[i];
            instance.transform = null;
            instance.active = false;

            flarePoolStyle[j] = instance;
          }
        }
      }
    }

    private void CleanupFlarePool() {
      if (m_FlarePool != null) {
        for (int i = 0; i < m_FlarePool.Length; ++i) {
          for (int j = 0; j < m_FlarePool[i].Length; ++j) {
            UnityHelper.SmartDestroy(ref m_FlarePool[i][j].core);
            UnityHelper.SmartDestroy(ref m_FlarePool[i][j].beam);

            m_FlarePool[i][j].transform = null;
            m_FlarePool[i][j].active = false;
            m_FlarePool[i][j].style = null;
          }
          m_FlarePool[i] = null;
        }
        m_FlarePool = null;
      }
    }

    public void AddFlare(Flare flare) {
      InitFlarePool();

      for (int i = 0; i < m_FlarePool.Length; ++i) {
        FlareInstance[] flarePoolStyle = m_FlarePool[i];

        // Styles are matched by instance ID against slot 0, which carries the same style as every
        // slot in its row. Only the first matching row is searched.
        if (flarePoolStyle[0].style.GetInstanceID() == flare.style.GetInstanceID()) {
          for (int j = 0; j < flarePoolStyle.Length; ++j) {
            FlareInstance instance = flarePoolStyle[j];

            // Takes the first free slot. If all slots for the style are active, the flare is not
            // added.
            if (!instance.active) {
              if (instance.beam != null) {
                instance.beam.SetActive(false);
              }

              if (instance.core != null) {
                instance.core.SetActive(false);
              }

              instance.transform = flare.transform;
              instance.active = true;
              instance.screenSpace = flare.screenSpace;

              // FlareInstance is a struct, so the changed copy must be written back into the
              // array.
              flarePoolStyle[j] = instance;

              break;
            }
          }

          break;
        }
      }
    }

    public void RemoveFlare(Flare flare) {
      InitFlarePool();

      for (int i = 0; i < m_FlarePool.Length; ++i) {
        FlareInstance[] flarePoolStyle = m_FlarePool[i];

        if (flarePoolStyle[0].style.GetInstanceID() == flare.style.GetInstanceID()) {
          for (int j = 0; j < flarePoolStyle.Length; ++j) {
            FlareInstance instance = flarePoolStyle[j];

            // Checks active first, because free slots hold a null transform. A match frees exactly
            // one slot.
            if (instance.active && instance.transform.gameObject == flare.gameObject) {
              if (instance.beam != null) {
                instance.beam.SetActive(false);
              }

              if (instance.core != null) {
                instance.core.SetActive(false);
              }

              instance.transform = null;
              instance.active = false;

              flarePoolStyle[j] = instance;

              break;
            }
          }

          break;
        }
      }
    }

    void LateUpdate() {
      Camera mainCamera = Camera.main;
      if (mainCamera == null) {
        return;
      }

      if (mainCamera != m_Camera) {
        m_Camera = mainCamera;
        m_Target = m_Camera.GetComponentInChildren<MeshCollider>();
      }

      GameObject targetObject = null;
      Vector3 targetPosition = Vector3.zero;

      if (m_Target != null) {
        targetObject = m_Target.gameObject;
        targetPosition = m_Camera.transform.position;
      }

      Transform cameraTransform = m_Camera.transform;
      Vector3 cameraForward = cameraTransform.forward;

      float aspect = m_Camera.aspect;
      float pixelWidth = m_Camera.pixelWidth;
      float pixelHeight = m_Camera.pixelHeight;
      float halfPixelWidth = pixelWidth * 0.5f;
      float halfPixelHeight = pixelHeight * 0.5f;
      // Parts are placed at least 1.5 units in front of the camera. Example: nearClipPlane 0.3 and
      // fieldOfView 60 give nearDistance max(1.5, 0.4) = 1.5 and nearPlaneHeight 2 * 1.5 *
      // tan(30°) ≈ 1.73.
      float nearDistance = Mathf.Max(1.5f, m_Camera.nearClipPlane + k_NearOffset);
      float nearPlaneHeight = 2f * nearDistance * Mathf.Tan(m_Camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
      float nearPlaneWidth = nearPlaneHeight * aspect;
      float halfScreenWidth = nearPlaneWidth * 0.5f;
      float halfScreenHeight = nearPlaneHeight * 0.5f;

      for (int i = 0; i < m_FlarePool.Length; ++i) {
        foreach (FlareInstance instance in m_FlarePool[i]) {
          if (instance.active) {
            // Starts occluded, so the parts stay hidden when no MeshCollider is under the camera
            // or the flare's GameObject is inactive.
            bool occluded = true;

            if (targetObject != null) {
              Transform t = instance.transform;
              Vector3 position = t.position;
              // Casts from the flare toward the camera position, up to 10000 units. A hit on the
              // camera's own collider counts as a clear line of sight.
              Ray rayToTarget = new Ray(position, targetPosition - position);

              if (t.gameObject.activeSelf) {
                RaycastHit raycastHit;
                occluded = Physics.Raycast(rayToTarget, out raycastHit, 10000f, occlusionLayerMask);
                if (occluded) {
                  // check that it was not the target that was hit.

                  if (raycastHit.collider.gameObject == targetObject) {
                    // we couldn't actually occlude
                    occluded = false;
                  }
                }
              }

              if (!occluded) {
                FlareStyle instanceStyle = instance.style;

                Vector3 screenPosition = m_Camera.WorldToScreenPoint(position);
                Vector3 flarePosition;
                // Screen-space parts stay under this Canvas, placed in pixels from the screen
                // centre. Otherwise pixels map to -1..1 and then onto the near plane. For example,
                // x 1440 of 1920 gives 0.75 * 2 - 1 = 0.5, which places the part at half of
                // halfScreenWidth right of centre.
                if (instance.screenSpace) {
                  screenPosition.x -= halfPixelWidth;
                  screenPosition.y -= halfPixelHeight;

                  flarePosition = new Vector3(screenPosition.x, screenPosition.y, nearDistance);
                } else {
                  screenPosition.x = (screenPosition.x / pixelWidth) * 2.0f - 1.0f;
                  screenPosition.y = (screenPosition.y / pixelHeight) * 2.0f - 1.0f;

                  flarePosition = new Vector3(halfScreenWidth * screenPosition.x, halfScreenHeight * screenPosition.y, nearDistance);
                }

                // nearPlaneWidth / aspect equals nearPlaneHeight, so fixedScale scales x and y
                // alike by the near-plane height.
                Vector3 eyeSpaceScale = instanceStyle.fixedScale ? new Vector3(nearPlaneWidth / aspect, nearPlaneHeight, 1.0f) : Vector3.one;
                // Equals 1 when the flare's forward points straight back along the camera's view,
                // and falls to 0 at right angles or beyond. It drives the core and beam size
                // curves.
                float directOffsetCamera = Mathf.Max(0.0f, Vector3.Dot(-t.forward, cameraForward));
                // Neither branch changes screenPosition.z, so it is still the depth from
                // WorldToScreenPoint. The distance curve is therefore sampled by world-unit
                // distance from the camera.
                float scale = Mathf.Lerp(instanceStyle.distanceSizeMinMax.x, instanceStyle.distanceSizeMinMax.y, instanceStyle.distanceFunction.Evaluate(screenPosition.z));

                if (instance.core != null) {
                  Transform corePart = instance.core.transform;

                  if (!instance.screenSpace) {
                    // Reparenting under the camera without keeping world position makes
                    // flarePosition a camera-relative offset.
                    corePart.SetParent(cameraTransform, false);
                  }

                  corePart.localPosition = flarePosition;
                  corePart.localScale = scale * eyeSpaceScale * Mathf.Lerp(instanceStyle.coreSizeMinMax.x, instanceStyle.coreSizeMinMax.y, instanceStyle.coreSizeFunction.Evaluate(directOffsetCamera));
                }

                if (instance.beam != null) {
                  Transform beamPart = instance.beam.transform;

                  if (!instance.screenSpace) {
                    beamPart.SetParent(cameraTransform, false);
                  }

                  beamPart.localPosition = flarePosition;
                  beamPart.localScale = scale * eyeSpaceScale * Mathf.Lerp(instanceStyle.beamSizeMinMax.x, instanceStyle.beamSizeMinMax.y, instanceStyle.beamSizeFunction.Evaluate(directOffsetCamera));
                }
              }
            }

            if (instance.core != null) {
              // Toggles only when the state must change: a part that is active while occluded, or
              // inactive while visible.
              if (instance.core.activeSelf == occluded) {
                instance.core.SetActive(!occluded);
              }
            }

            if (instance.beam != null) {
              if (instance.beam.activeSelf == occluded) {
                instance.beam.SetActive(!occluded);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Calls are compiled out unless MELNOLIA_FLARE_LOG is defined. Log types other than Error,
    /// Warning and Log print nothing.
    /// </summary>
    [System.Diagnostics.Conditional("MELNOLIA_FLARE_LOG")]
    public static void Log(LogType logType, string message) {
      message = "[FlareRenderer] " + message;
      switch (logType) {
      case LogType.Error:
        Debug.LogError(message);
        break;

      case LogType.Warning:
        Debug.LogWarning(message);
        break;

      case LogType.Log:
        Debug.Log(message);
        break;
      }
    }
  }
}
