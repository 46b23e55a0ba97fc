// Stand-in for the Unity engine: objects, components and the scene, written from the callers.
// Not the engine: a plain model that a host drives frame by frame through StubEngine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
  public enum HideFlags {
    None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
    DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
  }

  /// <summary>
  /// Base of engine objects. A destroyed object compares equal to null ("fake null").
  /// </summary>
  public class Object {
    private static int nextId;
    private int id;
    private string objName;
    internal bool destroyed;

    /// <summary>
    /// Still readable after Destroy here, while Unity throws a MissingReferenceException when the
    /// name of a destroyed object is read.
    /// </summary>
    public virtual string name { get => objName; set => objName = value; }
    public HideFlags hideFlags { get; set; }

    public int GetInstanceID() => id != 0 ? id : (id = ++nextId);

    public override string ToString() => $"{name} ({GetType().FullName})";
    public override bool Equals(object other) => other is Object o ? this == o : (other == null && !this);
    public override int GetHashCode() => GetInstanceID();

    private static bool IsNull(Object o) => (object)o == null || o.destroyed;
    public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !IsNull(o);

    public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
      (T)Instantiate((Object)original, position, rotation);

    public static Object Instantiate(Object original) {
      CheckNotNull(original);
      if (original is GameObject go) return CopyToScene(go, go.transform.position, go.transform.rotation);
      if (original is Component c) return CopyToScene(c.gameObject, c.transform.position, c.transform.rotation).components[c.gameObject.components.IndexOf(c)];
      // Unlike Unity, which appends "(Clone)" to such copies too, a copy that is neither a
      // GameObject nor a Component keeps the original name.
      var copy = (Object)original.MemberwiseClone();
      copy.id = 0;
      return copy;
    }

    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
      CheckNotNull(original);
      var go = original as GameObject ?? ((Component)original).gameObject;
      var copy = CopyToScene(go, position, rotation);
      return original is Component c ? copy.components[go.components.IndexOf(c)] : (Object)copy;
    }

    private static void CheckNotNull(Object original) {
      if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
    }

    private static GameObject CopyToScene(GameObject original, Vector3 position, Quaternion rotation) {
      var map = new Dictionary<Object, Object>();
      var copy = Copy(original, null, map);
      copy.name = original.name + "(Clone)";
      copy.transform.position = position;
      copy.transform.rotation = rotation;
      // references between the copied parts point to the copies, as in the engine
      foreach (var c in map.Values.OfType<Component>()) {
        for (var t = c.GetType(); t != typeof(Component); t = t.BaseType) {
          foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
            if (typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(c) is Object v && map.TryGetValue(v, out var nv)) {
              f.SetValue(c, nv);
            }
          }
        }
      }
      StubEngine.Wake(copy);
      return copy;
    }

    private static GameObject Copy(GameObject src, Transform parent, Dictionary<Object, Object> map) {
      var copy = new GameObject(src.name, false);
      map[src] = copy;
      map[src.transform] = copy.transform;
      copy.activeSelf = src.activeSelf;
      copy.transform.localScale = src.transform.localScale;
      copy.transform.position = src.transform.position;
      copy.transform.rotation = src.transform.rotation;
      copy.transform.SetParent(parent);
      foreach (var c in src.components.Where(x => !(x is Transform))) {
        // MemberwiseClone copies every field, private and non-serialized ones included, and shares
        // referenced lists and arrays with the original; Unity copies only serialized fields and
        // duplicates their contents.
        var cc = (Component)c.MemberwiseClone();
        cc.id = 0;
        cc.gameObject = copy;
        if (cc is MonoBehaviour mb) mb.awoken = mb.started = false;
        copy.components.Add(cc);
        map[c] = cc;
      }
      foreach (var child in src.transform.children.ToList()) Copy(child.gameObject, copy.transform, map);
      StubEngine.AddToScene(copy);
      return copy;
    }

    /// <summary>
    /// Immediate in the stand-in: OnDestroy, then the object counts as destroyed.
    /// </summary>
    public static void Destroy(Object obj) {
      if (IsNull(obj)) return;
      if (obj is GameObject go) {
        foreach (var child in go.transform.children.ToList()) Destroy(child.gameObject);
        foreach (var c in go.components.ToList()) DestroyComponent(c);
        go.transform.SetParent(null);
        StubEngine.RemoveFromScene(go);
      } else if (obj is Component c) {
        // Any component is removed this way, a Transform included, whereas Unity refuses to
        // destroy a Transform and logs an error.
        DestroyComponent(c);
        c.gameObject.components.Remove(c);
      }
      obj.destroyed = true;
    }

    /// <summary>
    /// The delay t is ignored and the object goes at once, whereas Unity destroys it after t
    /// seconds.
    /// </summary>
    public static void Destroy(Object obj, float t) => Destroy(obj);

    private static void DestroyComponent(Component c) {
      if (c is MonoBehaviour mb && mb.awoken) StubEngine.Call(mb, "OnDestroy");
      c.destroyed = true;
    }

    /// <summary>Stand-in: the object is kept by StubEngine.Reset, as a scene load keeps it.</summary>
    public static void DontDestroyOnLoad(Object target) {
      // Any GameObject is marked, a child included, whereas Unity keeps only root GameObjects
      // across loads and warns for others.
      var go = target as GameObject ?? (target as Component)?.gameObject;
      if (go != null) go.keptOnLoad = true;
    }

    public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

    public static Object[] FindObjectsOfType(Type type) {
      var live = StubEngine.Scene.Where(g => g.activeInHierarchy).ToList();
      return live.Cast<Object>().Concat(live.SelectMany(g => g.components)).Where(type.IsInstanceOfType).ToArray();
    }
  }

  public class GameObject : Object {
    internal readonly List<Component> components = new List<Component>();
    internal bool inScene, keptOnLoad;

    public GameObject() : this("New Game Object") { }
    public GameObject(string name) : this(name, true) { }
    public GameObject(string name, params Type[] components) : this(name, true) {
      foreach (var t in components) AddComponent(t);
    }

    internal GameObject(string name, bool toScene) {
      this.name = name;
      components.Add(new Transform { gameObject = this });
      if (toScene) StubEngine.AddToScene(this);
    }

    public Transform transform => (Transform)components[0];
    public bool activeSelf { get; internal set; } = true;
    public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value) {
      // Deactivating only clears the flag: no OnDisable runs, unlike Unity.
      activeSelf = value;
      if (value) StubEngine.Wake(this);
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    /// <summary>
    /// Makes the component; Awake runs now when the object is live in the scene.
    /// </summary>
    public Component AddComponent(Type componentType) {
      var c = (Component)Activator.CreateInstance(componentType, true);
      c.gameObject = this;
      components.Add(c);
      StubEngine.Wake(this);
      return c;
    }

    public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
    public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
    public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();

    public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
    public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
    public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

    public T[] GetComponentsInChildren<T>(bool includeInactive) {
      if (!includeInactive && !activeInHierarchy) return new T[0];
      return GetComponents<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
    }
  }

  public class Component : Object {
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public Component GetComponent(Type type) => gameObject.GetComponent(type);
  }

  public class Behaviour : Component {
    /// <summary>
    /// A plain flag: setting it runs neither OnEnable nor OnDisable, unlike Unity.
    /// </summary>
    public bool enabled { get; set; } = true;
  }

  public class MonoBehaviour : Behaviour {
    internal bool awoken, started;
  }

  /// <summary>
  /// Positions are world values; a parent only groups children (no local space in the stand-in).
  /// </summary>
  public class Transform : Component {
    internal readonly List<Transform> children = new List<Transform>();
    private Transform parentTransform;

    public Vector3 position { get; set; }
    public Quaternion rotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;
    public Vector3 forward => rotation * Vector3.forward;

    public Transform parent => parentTransform;

    public void SetParent(Transform p, bool worldPositionStays) => SetParent(p);

    public void SetParent(Transform p) {
      parentTransform?.children.Remove(this);
      parentTransform = p;
      p?.children.Add(this);
      // a child of an asset is an asset too
      if (p != null && !p.gameObject.inScene) StubEngine.RemoveFromScene(gameObject);
    }
  }
}

namespace UnityEngine.SceneManagement {
  public struct Scene {
    public string name { get; internal set; }
  }

  public static class SceneManager {
    private static string activeName = "";

    public static Scene GetActiveScene() => new Scene { name = activeName };

    /// <summary>
    /// Stand-in: only sets the active scene name; scenes have no content.
    /// </summary>
    public static void LoadScene(string sceneName) => activeName = sceneName;
  }
}

namespace UnityEngine.UI {
  public class Text : MonoBehaviour {
    public virtual string text { get; set; } = "";
  }
}
