using System;
using UnityEngine;

namespace ModHelperUnity {
  public class MathUtility {
    public static int GetSign() {
      // The integer Range excludes the maximum, so it returns -1 or 0: -1 gives -1 and 0 gives 1,
      // each about half the time.
      if (UnityEngine.Random.Range(-1, 1) < 0) return -1;
      return 1;
    }

    /// <summary>
    /// Find random point near a Unity associated position
    /// </summary>
    public static Vector3 FindRandomSpawnPointNearPosition
        (Vector3 pos, float minDistance, float maxDistance) {
      // A negative maximum is replaced with 10; a bad minimum becomes 0.
      if (maxDistance < 0f) maxDistance = 10;
      if (minDistance < 0 || minDistance > maxDistance) minDistance = 0;

      Vector3 spawnPoint;
      // Uniform angle and distance; points cluster nearer the centre than a uniform disc would.
      var angle = UnityEngine.Random.Range(-Mathf.PI, Mathf.PI);
      var dist = UnityEngine.Random.Range(minDistance, maxDistance);
      // X and Z are floored to whole units; Y keeps the input height.
      spawnPoint.x = Mathf.Floor(pos.x + dist * Mathf.Cos(angle));
      spawnPoint.z = Mathf.Floor(pos.z + dist * Mathf.Sin(angle));
      spawnPoint.y = pos.y;

      return spawnPoint;
    }

    /// <summary>
    /// Find random point near a Unity associated position with corrected height
    /// </summary>
    public static Vector3 FindRandomSpawnPointNearPositionFixY(Vector3 pos, float minDistance, float maxDistance,
                                                           float yFixOffset, LayerMask mask) {
      var spawnPoint = FindRandomSpawnPointNearPosition(pos, minDistance, maxDistance);
      // The ray is cast 10 units straight down from 10 units above the random point, so it only
      // reaches down to pos.y.
      if (UnityEngine.Physics.Raycast((spawnPoint + Vector3.up * 10), Vector3.down,
           out RaycastHit hitInfo, 10f, mask)) {
        // On a hit the random point is replaced by the hit point, then raised by yFixOffset.
        spawnPoint = hitInfo.point;
        spawnPoint.y += yFixOffset;
      }

      return spawnPoint;
    }

    public static Vector3 GetRandomVector(Vector3 randomRangeMin, Vector3 randomRangeMax) {
      var x = UnityEngine.Random.Range(randomRangeMin.x, randomRangeMax.x);
      var y = UnityEngine.Random.Range(randomRangeMin.y, randomRangeMax.y);
      var z = UnityEngine.Random.Range(randomRangeMin.z, randomRangeMax.z);
      return new Vector3(x, y, z);
    }

    public static void LookAt(Transform obj, Transform target) {
      var relativePos = target.position - obj.position;
      obj.rotation = Quaternion.LookRotation(relativePos);
    }
  }
}
