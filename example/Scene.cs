using EduUtils.GameUtil;
using EduUtils.Visual;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Lays scenes out for the stand-in host as a scene file does: objects, colliders, the library's
    /// sequences and displays, and components whose fields are set before their Awake runs. Used by the
    /// example and the tests.
    /// </summary>
    public static class Scene
    {
        public static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0)
        {
            var go = new GameObject(name);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            go.transform.localPosition = new Vector3(x, y, 0);
            return go;
        }

        /// <summary>A clickable object: a sprite with a box collider of the given size.</summary>
        public static GameObject Box(string name, Transform parent = null, float x = 0, float y = 0, float w = 1, float h = 1)
        {
            var go = Obj(name, parent, x, y);
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<BoxCollider2D>().size = new Vector2(w, h);
            return go;
        }

        /// <summary>Adds a component as a scene holds it: fields set before its Awake, which runs on activation.</summary>
        public static T Add<T>(GameObject go, params object[] fieldsAndValues) where T : Component
        {
            var active = go.activeSelf;
            go.SetActive(false);
            var component = go.AddComponent<T>();
            Set(component, fieldsAndValues);
            go.SetActive(active);
            return component;
        }

        public static void Set(object target, params object[] fieldsAndValues)
        {
            for (var i = 0; i < fieldsAndValues.Length; i += 2)
            {
                Host.SetField(target, (string)fieldsAndValues[i], fieldsAndValues[i + 1]);
            }
        }

        /// <summary>An ObjectSequence with one sprite child per name (named as given).</summary>
        public static ObjectSequence Seq(string name, Transform parent, params string[] childNames)
        {
            var go = Obj(name, parent);
            go.SetActive(false);
            foreach (var childName in childNames)
            {
                Obj(childName, go.transform).AddComponent<SpriteRenderer>();
            }
            var sequence = go.AddComponent<ObjectSequence>();
            go.SetActive(true);
            return sequence;
        }

        public static ObjectSequence Seq(string name, Transform parent, int count)
        {
            var names = new string[count];
            for (var i = 0; i < count; i++)
            {
                names[i] = i.ToString();
            }
            return Seq(name, parent, names);
        }

        /// <summary>A number display of the given digit slots, each a sequence of the digits 0..9.</summary>
        public static ObjectSequenceNumberDisplay Digits(string name, Transform parent, int slots = 2)
        {
            var go = Obj(name, parent);
            go.SetActive(false);
            for (var i = 0; i < slots; i++)
            {
                Seq("digit" + i, go.transform, 10);
            }
            var display = go.AddComponent<ObjectSequenceNumberDisplay>();
            go.SetActive(true);
            return display;
        }

        public static LifeHUD Lives(int lifes)
        {
            return Add<LifeHUD>(Obj("LifeHUD"), "lifes", lifes);
        }

        /// <summary>An effect prefab that plays out and reports ParticleSystemDone.</summary>
        public static ParticleSystemCleaner Effect(string name = "StarsFX")
        {
            return Host.NewPrefab(name).AddComponent<ParticleSystemCleaner>();
        }
    }
}
