// A plain stand-in for the Unity engine (not Unity): objects, the scene, the hierarchy and the messages that the engine sends.
namespace UnityEngine {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using System.Reflection;

  public class Object {
    private static int s_NextId;
    private readonly int m_Id = ++s_NextId;

    public string name;

    public int GetInstanceID() {
      return m_Id;
    }

    /// <summary>
    /// Copies only the name with "(Clone)", the active state, and the local position and scale, and
    /// accepts only a GameObject; Unity clones every component and child.
    /// </summary>
    public static Object Instantiate(Object original) {
      var source = (GameObject)original;
      var clone = new GameObject(source.name + "(Clone)");
      clone.SetActive(source.activeSelf);
      clone.transform.localPosition = source.transform.localPosition;
      clone.transform.localScale = source.transform.localScale;
      return clone;
    }

    /// <summary>
    /// Acts at once and only on GameObjects, where Unity destroys components too and only after the
    /// current frame's update.
    /// </summary>
    public static void Destroy(Object obj) {
      if (obj is GameObject gameObject && GameObject.s_Scene.Remove(gameObject)) {
        if (gameObject.activeSelf) {
          gameObject.SendMessage("OnDisable");
        }
        gameObject.SendMessage("OnDestroy");
        foreach (Transform child in gameObject.transform) {
          Destroy(child.gameObject);
        }
        gameObject.transform.SetParent(null, false);
      }
    }

    public static T FindObjectOfType<T>() where T : Object {
      return GameObject.ActiveComponents().OfType<T>().FirstOrDefault();
    }
  }

  public class GameObject : Object {
    internal static readonly List<GameObject> s_Scene = new List<GameObject>();
    internal readonly List<Component> m_Components = new List<Component>();

    public readonly Transform transform;
    public int layer;

    public bool activeSelf { get; private set; } = true;

    public GameObject(string name) {
      this.name = name;
      transform = new Transform { gameObject = this };
      s_Scene.Add(this);
    }

    internal static IEnumerable<Component> ActiveComponents() {
      return s_Scene.Where(gameObject => gameObject.activeSelf).SelectMany(gameObject => gameObject.m_Components);
    }

    public T AddComponent<T>() where T : Component, new() {
      var component = new T { gameObject = this };
      m_Components.Add(component);
      if (activeSelf) {
        Enable(component);
      }
      return component;
    }

    /// <summary>
    /// Sends no messages to child objects, unlike Unity, where deactivating a parent also disables
    /// its children's components.
    /// </summary>
    public void SetActive(bool value) {
      if (activeSelf != value) {
        activeSelf = value;
        foreach (Component component in m_Components.ToArray()) {
          if (value) {
            Enable(component);
          } else {
            Send(component, "OnDisable");
          }
        }
      }
    }

    public void SendMessage(string methodName) {
      foreach (Component component in m_Components.ToArray()) {
        Send(component, methodName);
      }
    }

    private static void Enable(Component component) {
      if (!component.m_Awoken) {
        component.m_Awoken = true;
        Send(component, "Awake");
      }
      Send(component, "OnEnable");
    }

    private static void Send(Component component, string methodName) {
      if (component is MonoBehaviour) {
        component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
      }
    }
  }

  public class Component : Object {
    internal bool m_Awoken;

    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T GetComponentInChildren<T>() where T : Component {
      return gameObject.m_Components.OfType<T>().FirstOrDefault() ?? transform.Cast<Transform>().Select(child => child.GetComponentInChildren<T>()).FirstOrDefault(found => found != null);
    }
  }

  public class Transform : Component, IEnumerable {
    private readonly List<Transform> m_Children = new List<Transform>();
    private Transform m_Parent;

    public Vector3 localPosition;
    public Vector3 localScale = Vector3.one;
    public Vector3 forward = new Vector3(0f, 0f, 1f);

    /// <summary>
    /// Adds up the parents' local positions and ignores rotation and scale, which Unity applies.
    /// </summary>
    public Vector3 position => m_Parent == null ? localPosition : m_Parent.position + localPosition;

    public void SetParent(Transform parent, bool worldPositionStays) {
      if (worldPositionStays) {
        localPosition = position - (parent == null ? Vector3.zero : parent.position);
      }
      m_Parent?.m_Children.Remove(this);
      m_Parent = parent;
      parent?.m_Children.Add(this);
    }

    public IEnumerator GetEnumerator() {
      return m_Children.ToArray().GetEnumerator();
    }
  }

  public class MonoBehaviour : Component { }

  public class ScriptableObject : Object { }

  public class Canvas : Component { }

  public class Collider : Component { }

  public class MeshCollider : Collider { }

  [AttributeUsage(AttributeTargets.Class)]
  public class RequireComponentAttribute : Attribute {
    public RequireComponentAttribute(Type requiredComponent) { }
  }
}
