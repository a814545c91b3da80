// Stand-in for UnityEngine's colliders, physics queries and camera projection (the engine is not available here).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

/// <summary>
/// Queries here treat every live, enabled collider as a sphere (0.5 unless a SphereCollider) and
/// ignore layerMask; Unity uses each collider's shape and filters by layer.
/// </summary>
public class Collider : Component
{
    public bool enabled = true, isTrigger;
    internal virtual Vector3 Center => transform.position;
    internal virtual float Radius => 0.5f;
}

public class SphereCollider : Collider
{
    public float radius = 0.5f;
    public Vector3 center;
    internal override Vector3 Center => transform.TransformPoint(center);
    internal override float Radius => radius;
}

public struct Ray
{
    public Vector3 origin, direction;
    public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    public Vector3 GetPoint(float distance) => origin + direction * distance;
}

public struct RaycastHit
{
    public Vector3 point, normal;
    public float distance;
    public Collider collider;
    public Transform transform => collider == null ? null : collider.transform;
}

public static class Physics
{
    static IEnumerable<Collider> All() => Object.Live.OfType<Collider>().Where(c => !c.destroyed && c.enabled && c.gameObject.activeInHierarchy);

    public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
        All().Where(c => Vector3.Distance(c.Center, position) <= radius + c.Radius).ToArray();

    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
    {
        hitInfo = default;
        float best = maxDistance;
        foreach (var c in All())
        {
            var oc = ray.origin - c.Center;
            float b = Vector3.Dot(oc, ray.direction), d = b * b - (oc.sqrMagnitude - c.Radius * c.Radius);
            if (d < 0) continue;
            float t = -b - Mathf.Sqrt(d);
            // A ray starting inside a sphere hits it at distance 0 here; Unity skips colliders the
            // ray starts inside.
            if (t < 0) t = 0;
            if (t > best || -b + Mathf.Sqrt(d) < 0) continue;
            best = t;
            var p = ray.GetPoint(t);
            hitInfo = new RaycastHit { point = p, normal = (p - c.Center).normalized, distance = t, collider = c };
        }
        return hitInfo.collider != null;
    }
}

public class Camera : Behaviour
{
    public float fieldOfView = 60f;
    public static Camera main => Object.Live.OfType<Camera>().FirstOrDefault(c => !c.destroyed && c.enabled && c.gameObject.activeInHierarchy);
    float Focal => Screen.height * 0.5f / (float)System.Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);

    public Vector3 WorldToScreenPoint(Vector3 position)
    {
        var l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
        float f = Focal / l.z;
        return new Vector3(Screen.width * 0.5f + l.x * f, Screen.height * 0.5f + l.y * f, l.z);
    }

    public Ray ScreenPointToRay(Vector3 pos) =>
        new Ray(transform.position, transform.rotation * new Vector3(pos.x - Screen.width * 0.5f, pos.y - Screen.height * 0.5f, Focal));
}
