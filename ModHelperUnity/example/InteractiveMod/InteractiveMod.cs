using ModHelperUnity;
using ModHelperUnity.UtilityGUI;
using UnityEngine;

/// <summary>
/// Example mod: Loader adds it to a kept GameObject; it shows one typed notice.
/// </summary>
public class InteractiveMod : MonoBehaviour {
  private void Start() {
    var notify = gameObject.AddComponent<TypedNotifyOnGUI>();
    notify.PostInit(Loader.Logger);
    notify.AddNotifyToQueue(UtilityUI.GetColoredText("Hello from the mod", Color.yellow), "default");
  }
}
