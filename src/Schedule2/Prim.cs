/*
 * Builds primitive-shaped child objects under a parent with a given local pose and a shared
 * material. Without a collider, the mesh comes from a cache filled by creating and immediately
 * destroying one throwaway primitive per shape type. With a collider, Unity's own CreatePrimitive
 * is used.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Schedule2;

internal static class Prim
{
    private static readonly Dictionary<PrimitiveType, Mesh> Meshes = new();

    private static Mesh MeshOf(PrimitiveType t)
    {
        // The m != null check fetches the mesh again if the cached one was destroyed.
        if (Meshes.TryGetValue(t, out Mesh m) && m != null) return m;
        var g = GameObject.CreatePrimitive(t);
        m = g.GetComponent<MeshFilter>().sharedMesh;
        Object.DestroyImmediate(g);
        Meshes[t] = m;
        return m;
    }

    internal static GameObject Part(Transform parent, PrimitiveType type, Vector3 pos, Vector3 scale,
                                    Material m, Vector3? euler = null, bool collider = false, string name = null)
    {
        GameObject go;
        if (collider)
        {
            go = GameObject.CreatePrimitive(type);
        }
        else
        {
            go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = MeshOf(type);
            go.AddComponent<MeshRenderer>();
        }
        var tr = go.transform;
        tr.SetParent(parent, false);
        tr.localPosition = pos;
        tr.localRotation = Quaternion.Euler(euler ?? Vector3.zero);
        tr.localScale = scale;
        go.GetComponent<MeshRenderer>().sharedMaterial = m;
        if (name != null) go.name = name;
        return go;
    }
}
