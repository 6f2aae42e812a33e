using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Finds what a person sees: the active objects of the scene in hierarchy order, each addressed by
/// its name, or by `name#n` (n from 1) when several active objects share that name, or by a path
/// `parent/name`.
/// </summary>
public static class Widgets
{
    public static List<GameObject> Roots()
    {
        return Engine.AllGameObjects().Where(g => g.transform.parent == null && g.activeSelf).ToList();
    }

    public static IEnumerable<GameObject> Visible()
    {
        foreach (GameObject root in Roots())
        {
            foreach (GameObject go in Walk(root))
            {
                yield return go;
            }
        }
    }

    private static IEnumerable<GameObject> Walk(GameObject go)
    {
        if (!go.activeInHierarchy)
        {
            yield break;
        }
        yield return go;
        foreach (Transform child in go.transform)
        {
            foreach (GameObject inner in Walk(child.gameObject))
            {
                yield return inner;
            }
        }
    }

    /// <summary>
    /// The address `show` prints for an object: its name, with `#n` when the name repeats.
    /// </summary>
    public static string Address(GameObject go)
    {
        return Addresses()[go];
    }

    /// <summary>
    /// The addresses of every visible object, in one walk of the scene.
    /// </summary>
    public static Dictionary<GameObject, string> Addresses()
    {
        Dictionary<GameObject, string> addresses = new Dictionary<GameObject, string>();
        foreach (IGrouping<string, GameObject> same in Visible().GroupBy(g => g.name))
        {
            int n = 0;
            foreach (GameObject go in same)
            {
                addresses[go] = same.Count() > 1 ? go.name + "#" + ++n : go.name;
            }
        }
        return addresses;
    }

    public static GameObject Find(string address)
    {
        string[] path = address.Split('/');
        IEnumerable<GameObject> candidates = Visible();
        GameObject found = null;
        foreach (string part in path)
        {
            string name = part;
            int index = 1;
            int hash = part.LastIndexOf('#');
            if (hash > 0 && int.TryParse(part.Substring(hash + 1), out int n))
            {
                name = part.Substring(0, hash);
                index = n;
            }
            List<GameObject> matches = candidates.Where(g => g.name == name).ToList();
            if (matches.Count < index)
            {
                return null;
            }
            found = matches[index - 1];
            candidates = Walk(found).Skip(1);
        }
        return found;
    }

    public static T Find<T>(string address) where T : Component
    {
        GameObject go = Find(address);
        return go == null ? null : go.GetComponent<T>();
    }
}
