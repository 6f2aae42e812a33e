// Stand-in for UnityEngine.UI.Dropdown (the legacy dropdown): only the type, which a `using static` in src names.
namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
    }
}
