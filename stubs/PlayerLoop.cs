// Stand-in for the Unity engine (not Unity itself): the player loop, scene loading, object
// lifetimes, Instantiate and pointer input. This static class is the host's API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        public const float FrameTime = 1f / 60f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly List<Action> pendingInput = new List<Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static string pendingScene;
        private static int holdMessages;
        private static double fixedTime;
        private static bool keyPending;
        private static bool mousePending;
        private static GameObject hovered;

        internal static int frameCount;
        internal static double time;
        internal static bool keyDown;
        internal static bool mouseHeld;

        public static bool QuitRequested { get; internal set; }
        public static readonly List<Exception> Exceptions = new List<Exception>();

        public static List<GameObject> Roots => objects.Where(o => o && o.transform.parent == null && !o.asset).ToList();

        public static void RegisterScene(string name, Action builder) => scenes[name] = builder;

        public static void MarkAsset(GameObject root) => root.asset = true;

        /// <summary>Wipes every object, PlayerPrefs, time and input, then loads the scene now.</summary>
        public static void Start(string scene)
        {
            foreach (GameObject obj in objects.ToList())
            {
                DestroyNow(obj);
            }

            coroutines.Clear();
            pendingDestroy.Clear();
            pendingInput.Clear();
            Exceptions.Clear();
            PlayerPrefs.DeleteAll();
            pendingScene = null;
            hovered = null;
            frameCount = 0;
            time = fixedTime = 0;
            keyPending = mousePending = keyDown = mouseHeld = false;
            QuitRequested = false;
            Load(scene);
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds / FrameTime);
            for (int i = 0; i < frames && !QuitRequested; i++)
            {
                RunFrame();
            }
        }

        public static void RunFrame()
        {
            frameCount++;
            time += FrameTime;
            keyDown = keyPending;
            mouseHeld = mousePending;
            keyPending = mousePending = false;

            foreach (MonoBehaviour behaviour in Live<MonoBehaviour>())
            {
                if (!behaviour.started && behaviour.awoken && behaviour.isActiveAndEnabled)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }

            while (fixedTime + Time.fixedDeltaTime <= time + 1e-9)
            {
                fixedTime += Time.fixedDeltaTime;
                SendToStarted("FixedUpdate");
            }

            List<Action> input = pendingInput.ToList();
            pendingInput.Clear();
            input.ForEach(Guard);

            // No LateUpdate is ever sent in this loop, unlike Unity, which calls it after Update
            // and the coroutine step.
            SendToStarted("Update");

            foreach (Coroutine coroutine in coroutines.ToList())
            {
                if (!coroutine.done && coroutine.waitFor == null && (coroutine.waitUntil >= 0 ? time >= coroutine.waitUntil - 1e-9 : frameCount > coroutine.waitFrame))
                {
                    Step(coroutine);
                }
            }

            while (pendingDestroy.Count > 0)
            {
                Object obj = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                DestroyNow(obj);
            }

            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                Load(scene);
            }
        }

        public static void PressKey() => keyPending = true;

        public static void QueueInput(Action action) => pendingInput.Add(action);

        public static void Click(GameObject target)
        {
            mousePending = true;
            QueueInput(() =>
            {
                if (CanReceivePointer(target))
                {
                    PointerEventData data = new PointerEventData();
                    ExecuteHierarchy<IPointerDownHandler>(target, h => h.OnPointerDown(data));
                    // No OnPointerUp is sent between down and click here, whereas Unity's pointer
                    // handling sends one before the click.
                    ExecuteHierarchy<IPointerClickHandler>(target, h => h.OnPointerClick(data));
                }
            });
        }

        public static void Hover(GameObject target)
        {
            QueueInput(() =>
            {
                PointerEventData data = new PointerEventData();
                List<GameObject> oldChain = Chain(hovered), newChain = Chain(target);
                foreach (GameObject obj in oldChain.Except(newChain))
                {
                    Execute<IPointerExitHandler>(obj, h => h.OnPointerExit(data));
                }

                foreach (GameObject obj in newChain.Except(oldChain))
                {
                    Execute<IPointerEnterHandler>(obj, h => h.OnPointerEnter(data));
                }

                hovered = target;
            });
        }

        public static void Drag(GameObject target, Vector2 delta)
        {
            mousePending = true;
            QueueInput(() =>
            {
                if (CanReceivePointer(target))
                {
                    PointerEventData data = new PointerEventData { delta = delta };
                    ExecuteHierarchy<IBeginDragHandler>(target, h => h.OnBeginDrag(data));
                    ExecuteHierarchy<IDragHandler>(target, h => h.OnDrag(data));
                    ExecuteHierarchy<IEndDragHandler>(target, h => h.OnEndDrag(data));
                }
            });
        }

        private static bool CanReceivePointer(GameObject target) =>
            target && target.activeInHierarchy && Chain(target).All(o => o.GetComponent<CanvasGroup>() is not CanvasGroup g || g.blocksRaycasts);

        private static List<GameObject> Chain(GameObject target)
        {
            List<GameObject> chain = new List<GameObject>();
            for (Transform t = target ? target.transform : null; t != null; t = t.parent)
            {
                chain.Add(t.gameObject);
            }

            return chain;
        }

        private static bool Execute<T>(GameObject obj, Action<T> handler)
        {
            List<T> handlers = obj.GetComponents<T>().Where(h => h is not Behaviour b || b.isActiveAndEnabled).ToList();
            handlers.ForEach(h => Guard(() => handler(h)));
            return handlers.Count > 0;
        }

        private static void ExecuteHierarchy<T>(GameObject target, Action<T> handler)
        {
            Chain(target).FirstOrDefault(obj => Execute(obj, handler));
        }

        internal static IEnumerable<Component> LiveComponents() =>
            components.Where(c => c && !c.gameObject.IsAsset && c.gameObject.activeInHierarchy).ToList();

        private static IEnumerable<T> Live<T>() where T : Component => LiveComponents().OfType<T>();

        private static void SendToStarted(string message)
        {
            foreach (MonoBehaviour behaviour in Live<MonoBehaviour>())
            {
                if (behaviour.started && behaviour && behaviour.isActiveAndEnabled)
                {
                    Send(behaviour, message);
                }
            }
        }

        private static void Send(MonoBehaviour behaviour, string message)
        {
            (Type, string) key = (behaviour.GetType(), message);
            if (!messages.TryGetValue(key, out MethodInfo method))
            {
                for (Type type = key.Item1; method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }

                messages[key] = method;
            }

            if (method != null)
            {
                Guard(() => method.Invoke(behaviour, null));
            }
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Exceptions.Add(inner);
                Debug.LogException(inner);
            }
        }

        private static void Wake(Component component)
        {
            if (holdMessages > 0 || component is not MonoBehaviour behaviour || !behaviour || behaviour.gameObject.IsAsset || !behaviour.gameObject.activeInHierarchy)
            {
                return;
            }

            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Send(behaviour, "Awake");
            }

            if (behaviour && !behaviour.onEnableSent && behaviour.isActiveAndEnabled)
            {
                behaviour.onEnableSent = true;
                Send(behaviour, "OnEnable");
            }
        }

        private static void Disable(MonoBehaviour behaviour)
        {
            if (behaviour.onEnableSent)
            {
                behaviour.onEnableSent = false;
                Send(behaviour, "OnDisable");
            }
        }

        internal static void ComponentAdded(Component component) => Wake(component);

        internal static void ActivationChanged(GameObject obj, bool active)
        {
            if (holdMessages > 0 || obj.IsAsset)
            {
                return;
            }

            foreach (Component component in obj.GetComponentsInChildren<Component>(true))
            {
                if (active)
                {
                    Wake(component);
                }
                else if (component is MonoBehaviour behaviour && !behaviour.gameObject.activeInHierarchy)
                {
                    Disable(behaviour);
                }
            }

            StopCoroutines(c => !c.owner || !c.owner.gameObject.activeInHierarchy);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }

            Coroutine coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null)
            {
                coroutine.done = true;
                coroutines.Remove(coroutine);
            }
        }

        internal static void StopCoroutines(Func<Coroutine, bool> match) => coroutines.Where(match).ToList().ForEach(StopCoroutine);

        private static void Step(Coroutine coroutine)
        {
            bool more = false;
            Guard(() => more = coroutine.routine.MoveNext());

            if (coroutine.done)
            {
                return;
            }

            if (!more)
            {
                StopCoroutine(coroutine);
                foreach (Coroutine waiting in coroutines.Where(c => c.waitFor == coroutine).ToList())
                {
                    waiting.waitFor = null;
                    Step(waiting);
                }

                return;
            }

            object current = coroutine.routine.Current;
            coroutine.waitFrame = frameCount;
            // Both wait types are counted on the loop's simulated clock here, while in Unity
            // WaitForSecondsRealtime counts unscaled real time.
            coroutine.waitUntil = current is WaitForSeconds wait ? time + wait.seconds : current is WaitForSecondsRealtime real ? time + real.seconds : -1;
            coroutine.waitFor = current is IEnumerator nested ? StartCoroutine(coroutine.owner, nested) : current as Coroutine;
            if (coroutine.waitFor != null && coroutine.waitFor.done)
            {
                coroutine.waitFor = null;
            }
        }

        internal static void Destroy(Object obj)
        {
            if (obj)
            {
                pendingDestroy.Add(obj);
            }
        }

        private static void DestroyNow(Object obj)
        {
            if (!obj)
            {
                return;
            }

            if (obj is GameObject gameObject)
            {
                foreach (Transform child in gameObject.transform)
                {
                    DestroyNow(child.gameObject);
                }

                gameObject.components.ToList().ForEach(DestroyNow);
                gameObject.transform.parentField?.children.Remove(gameObject.transform);
                objects.Remove(gameObject);
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour behaviour)
                {
                    Disable(behaviour);
                    if (behaviour.awoken)
                    {
                        Send(behaviour, "OnDestroy");
                    }

                    StopCoroutines(c => c.owner == behaviour);
                }

                // A Transform stays in its object's component list; if one is passed to Destroy on
                // its own, it is still marked destroyed here, whereas Unity refuses to destroy a
                // Transform and logs an error.
                if (component is not Transform)
                {
                    component.gameObject.components.Remove(component);
                }

                components.Remove(component);
            }

            obj.destroyed = true;
        }

        internal static void Keep(Object target)
        {
            GameObject obj = target as GameObject ?? ((Component)target).gameObject;
            obj.transform.root.gameObject.keep = true;
        }

        internal static void LoadScene(string scene) => pendingScene = scene;

        private static void Load(string scene)
        {
            foreach (GameObject obj in objects.Where(o => o.transform.parent == null && !o.keep).ToList())
            {
                DestroyNow(obj);
            }

            holdMessages++;
            try
            {
                scenes[scene]();
            }
            finally
            {
                holdMessages--;
            }

            components.ToList().ForEach(Wake);
        }

        internal static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<(Component, Component)> pairs = new List<(Component, Component)>();

            holdMessages++;
            GameObject copy = CopyObject(source, map, pairs);
            foreach ((Component from, Component to) in pairs)
            {
                CopyFields(from, to, map);
            }

            copy.name = source.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            holdMessages--;

            if (holdMessages == 0 && copy.activeInHierarchy)
            {
                copy.GetComponentsInChildren<Component>(true).ToList().ForEach(Wake);
            }

            return (T)map[original];
        }

        private static GameObject CopyObject(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            GameObject copy = source.transform is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            copy.activeField = source.activeField;
            copy.layer = source.layer;
            map[source] = copy;
            map[source.transform] = copy.transform;
            pairs.Add((source.transform, copy.transform));

            foreach (Component component in source.components.Skip(1))
            {
                Component componentCopy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.Attach(componentCopy);
                map[component] = componentCopy;
                pairs.Add((component, componentCopy));
            }

            foreach (Transform child in source.transform)
            {
                CopyObject(child.gameObject, map, pairs).transform.SetParent(copy.transform, false);
            }

            return copy;
        }

        private static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type type = from.GetType(); type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                bool engineType = type.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = engineType || field.IsPublic || field.IsDefined(typeof(SerializeField));
                    if (serialized && !field.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        field.SetValue(to, CopyValue(field.GetValue(from), map));
                    }
                }
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out object mapped) ? mapped : obj;
                case string or ValueType:
                    return value;
                case Array array:
                    Array arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                    }

                    return arrayCopy;
                case IList list when value.GetType().IsGenericType:
                    IList listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        listCopy.Add(CopyValue(item, map));
                    }

                    return listCopy;
                default:
                    // A field holding an instance of a non-serializable class outside the engine
                    // assembly shares that same instance with the copy here; Unity does not
                    // serialize such a field, so in Unity the copy keeps whatever its constructor
                    // set.
                    if ((value.GetType().Attributes & TypeAttributes.Serializable) == 0 && value.GetType().Assembly != typeof(Object).Assembly)
                    {
                        return value;
                    }

                    object copy = Activator.CreateInstance(value.GetType(), true);
                    CopyFields(value, copy, map);
                    return copy;
            }
        }
    }
}
