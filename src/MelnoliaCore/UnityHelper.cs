/*
 * Destroys a non-null object, then sets the caller's reference to null.
 */
namespace MelnoliaCore {
  using UnityEngine;

  public static class UnityHelper {
    public static void SmartDestroy<T>(ref T obj) where T : Object {
      if (obj != null) {
        Object.Destroy(obj);
        obj = null;
      }
    }
  }
}
