// Stand-in for UnityEngine's Transform and RectTransform (the engine is not available here).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

/// <summary>
/// World position, rotation and scale are derived from local values through the parent chain; a
/// RectTransform's anchoredPosition is kept apart from its localPosition, which Unity keeps in
/// step.
/// </summary>
public class Transform : Component, IEnumerable
{
    internal List<Transform> children = new List<Transform>();
    internal Transform parent0;
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;

    public Transform parent { get => parent0; set => SetParent(value, true); }
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    public int GetSiblingIndex() => parent0 == null ? 0 : parent0.children.IndexOf(this);
    public void SetSiblingIndex(int index)
    {
        if (parent0 == null) return;
        parent0.children.Remove(this);
        parent0.children.Insert(Math.Min(index, parent0.children.Count), this);
    }
    public void SetParent(Transform p) => SetParent(p, true);
    public void SetParent(Transform parent, bool worldPositionStays)
    {
        Vector3 pos = position; Quaternion rot = rotation;
        parent0?.children.Remove(this);
        parent0 = parent;
        parent?.children.Add(this);
        if (worldPositionStays) { position = pos; rotation = rot; }
        gameObject.Wake();
    }
    public Transform Find(string n)
    {
        Transform t = this;
        foreach (var part in n.Split('/'))
        {
            Transform next = null;
            foreach (var c in t.children) if (c.name == part) { next = c; break; }
            if ((t = next) == null) return null;
        }
        return t;
    }

    public Vector3 lossyScale => parent0 == null ? localScale : Vector3.Scale(parent0.lossyScale, localScale);
    public Vector3 position
    {
        get => parent0 == null ? localPosition : parent0.TransformPoint(localPosition);
        set => localPosition = parent0 == null ? value : parent0.InverseTransformPoint(value);
    }
    public Quaternion rotation
    {
        get => parent0 == null ? localRotation : parent0.rotation * localRotation;
        set => localRotation = parent0 == null ? value : Quaternion.Inverse(parent0.rotation) * value;
    }
    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 up => rotation * Vector3.up;
    public Vector3 right => rotation * Vector3.right;
    public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(p, lossyScale);
    public Vector3 InverseTransformPoint(Vector3 p)
    {
        Vector3 s = lossyScale, l = Quaternion.Inverse(rotation) * (p - position);
        return new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
    }
    public void Translate(Vector3 translation) => position += rotation * translation;
    public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
}

public class RectTransform : Transform
{
    public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), pivot = new Vector2(0.5f, 0.5f);
    public Vector2 sizeDelta = new Vector2(100f, 100f), anchoredPosition;
    /// <summary>
    /// Size comes from sizeDelta alone; Unity adds the anchors' share of the parent's size when the
    /// anchors stretch.
    /// </summary>
    public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
}
