// Stand-in for Unity's script attributes (UnityEngine.CoreModule: SerializeField, Header, Tooltip, Range, ... and the Space enum).
// The Inspector does not exist here; SerializeField and NonSerialized matter to JsonUtility and Instantiate.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeReference : Attribute
    {
    }

    public abstract class PropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
        public int order { get; set; }
    }

    /// <summary>Coordinate space for Transform operations (not the [Space] attribute).</summary>
    public enum Space
    {
        World = 0,
        Self = 1,
    }
}

namespace UnityEngine.Serialization
{
}
