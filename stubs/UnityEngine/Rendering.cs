// Stand-in for UnityEngine's materials, meshes, renderers and particle systems; they only hold values (the engine is not available here).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Nothing here draws: these types only hold values, and Mesh's RecalculateNormals and
    /// RecalculateBounds do nothing.
    /// </summary>
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
public class Shader : Object
{
    /// <summary>
    /// Any name gives a new shader here; Unity returns null for a name it cannot find.
    /// </summary>
    public static Shader Find(string name) => new Shader { name = name };
}

public class Material : Object
{
    readonly Dictionary<string, Color> _colors = new Dictionary<string, Color> { { "_Color", Color.white }, { "_EmissionColor", Color.black } };
    internal Renderer owner;
    public Shader shader;
    public Texture mainTexture;
    public Material(Shader shader) { this.shader = shader; }
    public Material(Material source)
    {
        shader = source.shader; mainTexture = source.mainTexture; name = source.name;
        _colors = new Dictionary<string, Color>(source._colors);
    }
    internal override Object Copy() => new Material(this);
    public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
    /// <summary>
    /// True here for _Color, _EmissionColor and any name SetColor has set; in Unity the shader
    /// decides.
    /// </summary>
    public bool HasProperty(string name) => _colors.ContainsKey(name);
    public void SetColor(string name, Color value) => _colors[name] = value;
    public Color GetColor(string name) => _colors.TryGetValue(name, out var c) ? c : default;
}

public class Renderer : Component
{
    Material[] _materials = new Material[0];
    public bool enabled = true, receiveShadows = true;
    public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
    public Material sharedMaterial
    {
        get => _materials.FirstOrDefault();
        set { if (_materials.Length == 0) _materials = new Material[1]; _materials[0] = value; }
    }
    public Material[] sharedMaterials { get => (Material[])_materials.Clone(); set => _materials = (Material[])value.Clone(); }
    // The first read gives this renderer its own copies, as Unity does.
    public Material[] materials
    {
        get
        {
            for (int i = 0; i < _materials.Length; i++)
                if (_materials[i] != null && _materials[i].owner != this)
                    _materials[i] = new Material(_materials[i]) { name = _materials[i].name + " (Instance)", owner = this };
            return (Material[])_materials.Clone();
        }
        set => sharedMaterials = value;
    }
    public Material material { get => materials.FirstOrDefault(); set => sharedMaterial = value; }
}

public class MeshRenderer : Renderer { }
public class SkinnedMeshRenderer : Renderer { }
public class ParticleSystemRenderer : Renderer { }

public class Mesh : Object
{
    public Vector3[] vertices;
    public Color[] colors;
    public int[] triangles;
    public void RecalculateNormals() { }
    public void RecalculateBounds() { }
}

public class MeshFilter : Component
{
    public Mesh mesh;
    public Mesh sharedMesh { get => mesh; set => mesh = value; }
}

public class ParticleSystem : Component
{
    MinMaxGradient _startColor = Color.white;
    public MainModule main => new MainModule { _system = this };

    public struct MainModule
    {
        internal ParticleSystem _system;
        public MinMaxGradient startColor { get => _system._startColor; set => _system._startColor = value; }
    }

    public struct MinMaxGradient
    {
        public Color color;
        public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient { color = color };
    }
}

public class Canvas : Behaviour { }

public class Sprite : Object { }
}
