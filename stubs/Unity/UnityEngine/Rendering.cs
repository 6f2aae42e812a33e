// Stand-in for Unity's rendering objects (UnityEngine.CoreModule: Shader, Material, Renderer, MeshRenderer).
// Nothing is drawn: materials keep their textures so that the program and the tests can read what a renderer
// would show.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> sShaders = new Dictionary<string, Shader>();

        private Shader(string name)
        {
            this.name = name;
        }

        /// <summary>The shader of that name ("Standard", "Unlit/Texture", ...). Any name is found here, as no build strips shaders.</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            lock (sShaders)
            {
                if (!sShaders.TryGetValue(name, out Shader shader) || shader == null)
                {
                    shader = new Shader(name);
                    sShaders[name] = shader;
                }
                return shader;
            }
        }
    }

    public class Material : Object
    {
        [NonSerialized] private Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        // The renderer that made this material as its own copy (Renderer.material), if any.
        [NonSerialized] internal Renderer mInstanceOwner;

        public Material(Shader shader)
        {
            name = "";
        }

        /// <summary>A copy of source, with its own property values.</summary>
        public Material(Material source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_Textures = new Dictionary<string, Texture>(mat.m_Textures);
        }

        public void SetTexture(string name, Texture value)
        {
            m_Textures[name] = value;
        }

        public Texture GetTexture(string name)
        {
            return m_Textures.TryGetValue(name, out Texture t) && t != null ? t : null;
        }
    }

    /// <summary>Draws its GameObject with materials (here: holds them). Renderer is a Component with its own enabled flag, as in Unity.</summary>
    public class Renderer : Component
    {
        [SerializeField] private Material[] m_Materials = new Material[0];

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                Material[] copy = m_Materials.Length > 0 ? (Material[])m_Materials.Clone() : new Material[1];
                copy[0] = value;
                m_Materials = copy;
            }
        }

        /// <summary>
        /// The renderer's own copy of its first material, made on first use as Unity does, so that changing it
        /// changes this object only. Assigning a material makes the next read copy it again.
        /// </summary>
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0 || m_Materials[0] == null)
                {
                    return null;
                }
                return OwnCopy(0);
            }
            set { sharedMaterial = value; }
        }

        private Material OwnCopy(int index)
        {
            Material current = m_Materials[index];
            if (ReferenceEquals(current.mInstanceOwner, this))
            {
                return current;
            }
            Material copy = new Material(current);
            copy.name = current.name + " (Instance)";
            copy.mInstanceOwner = this;
            Material[] array = (Material[])m_Materials.Clone();
            array[index] = copy;
            m_Materials = array;
            return copy;
        }
    }

    public class MeshRenderer : Renderer
    {
    }
}
