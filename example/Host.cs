/*
 * Resets the engine, registers the prefabs and scene builders, loads the menu and then turns one
 * typed line at a time into engine actions. Execute splits the line with Split and dispatches on
 * its first word; most commands find their object through Resolve, FindComponent or FindButton,
 * which all walk AllObjects. Call, Read, Write and Convert reach members by reflection, and
 * IsReflection keeps reflection objects out of what they return or accept. Every command that acts
 * on the game runs at least one frame of FrameTime before it answers, so handlers and Update
 * responses show in the next command. Boot must run before any command.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The host's part: registers the prefabs and scenes, loads the menu, runs the frame loop and
/// carries out typed commands (what a player's clicks and a scene's wiring do in the engine).
/// </summary>
public static class Host
{
    /// <summary>
    /// Game-time length in seconds of every frame the host steps, so 50 frames make one second of
    /// game time; frames, seconds, realtime and every acting command use it.
    /// </summary>
    public const float FrameTime = 0.02f;

    /// <summary>Starts the game from a clean engine; saves go under dataPath when given.</summary>
    public static void Boot(string dataPath = null)
    {
        // A previous run ends as quitting would: its objects get OnDisable, so the game's static
        // events drop the old scenes' handlers.
        foreach (GameObject root in Engine.RootObjects())
        {
            // DestroyImmediate rather than Destroy, so the old objects are gone before
            // Engine.Reset and before the new scene is built, instead of lingering until the end
            // of a frame.
            UnityEngine.Object.DestroyImmediate(root);
        }
        // Runs after the destroy loop, which still needs Engine.RootObjects of the previous run.
        Engine.Reset();
        if (dataPath != null)
        {
            // Without a dataPath the persistent data path is left as it was.
            Application.persistentDataPath = dataPath;
        }
        // Prefabs and UI prefabs are registered before any scene is loaded, because the scene
        // builders (HudScene, MenuScene) read them while they build.
        Prefabs.RegisterAll();
        UiPrefabs.RegisterAll();
        SceneManager.RegisterScene("Menu", MenuScene.Build);
        // "PreGame" is one scene built by two builders in turn: the map first, then the HUD on top
        // of it.
        SceneManager.RegisterScene("PreGame", () =>
        {
            MapScene.Build();
            HudScene.Build();
        });
        // The menu is the only scene loaded at boot; the game scene is built only when "PreGame"
        // is loaded later.
        SceneManager.LoadScene("Menu");
        // Two frames run here, so the menu's first frames have passed before the first command is
        // typed.
        Engine.RunFrames(2, FrameTime);
    }

    /// <summary>
    /// The text the help command prints; the pointer form x,y[,dx,dy[,id]] is parsed in Convert.
    /// </summary>
    public const string Help =
        "commands:\n" +
        "  frames N                     run N frames of 0.02 s\n" +
        "  seconds S                    run S seconds of game time\n" +
        "  realtime S                   run S seconds of game time at wall-clock pace (for AI threads)\n" +
        "  call TARGET METHOD [ARGS]    call a public method of a scene component or static class;\n" +
        "                               METHOD may be a member path (a.b.Method), an ARG \"TARGET PATH\"\n" +
        "                               (a member's value) or a data path (Data/Wagons/Hopper)\n" +
        "  click NAME                   click the button on the object NAME (or with that label)\n" +
        "  slider NAME VALUE            set the slider on NAME\n" +
        "  toggle NAME on|off           set the toggle on NAME\n" +
        "  key KEYCODE                  press a key for one frame\n" +
        "  get TARGET MEMBER[.MEMBER]   read a member\n" +
        "  set TARGET MEMBER VALUE      write a field or property (what a scene sets)\n" +
        "  panels                       show the active panels and their texts\n" +
        "  quit                         leave\n" +
        "TARGET is a component type name (Type) or an object name with a type (Name:Type);\n" +
        "Name#n (also for click) is the n-th object of that name, Parent/Name one under Parent;\n" +
        "a class with GetInstance() is its instance; a pointer argument is x,y[,dx,dy[,id]].";

    /// <summary>Runs one command line and returns what it prints.</summary>
    public static string Execute(string line)
    {
        // Quoted words stay one part, so `call A B "x y"` gives the parts call, A, B and x y.
        string[] parts = Split(line);
        // A blank line or one of whitespace only gives no parts and prints nothing.
        if (parts.Length == 0)
        {
            return "";
        }
        // Every failure becomes one "error:" line instead of ending the session; a missing
        // argument such as a bare "frames" fails as an IndexOutOfRangeException on parts[1].
        try
        {
            // The command word is matched case-insensitively; its arguments are not.
            switch (parts[0].ToLowerInvariant())
            {
                case "help":
                    return Help;
                case "frames":
                    // Frames, seconds and realtime all answer with the game time reached, to two
                    // decimals.
                    Engine.RunFrames(int.Parse(parts[1], CultureInfo.InvariantCulture), FrameTime);
                    return "time " + Time.time.ToString("0.00", CultureInfo.InvariantCulture);
                case "seconds":
                    Engine.RunSeconds(float.Parse(parts[1], CultureInfo.InvariantCulture), FrameTime);
                    return "time " + Time.time.ToString("0.00", CultureInfo.InvariantCulture);
                case "realtime":
                    RunRealtime(float.Parse(parts[1], CultureInfo.InvariantCulture));
                    return "time " + Time.time.ToString("0.00", CultureInfo.InvariantCulture);
                case "call":
                    // Everything after the method name is passed on as argument text; Call
                    // converts each one to its parameter's type.
                    return Call(parts[1], parts[2], parts.Skip(3).ToArray());
                case "click":
                    // As a pointer clicks: a button that is not active and interactable refuses it.
                    Button button = FindButton(parts[1]);
                    // Measured before the click, because the click's handlers may hide the button
                    // or make it non-interactable.
                    bool interactable = button.IsActive() && button.IsInteractable();
                    // The click is sent even when refused: a UI Button ignores a pointer click
                    // itself unless it is active and interactable, so the refusal is only reported
                    // here.
                    button.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
                    // One frame runs, so whatever the click's handlers started shows in the answer
                    // and in the next command.
                    Engine.RunFrames(1, FrameTime);
                    return interactable ? "clicked " + parts[1] : "refused: " + parts[1] + " is not interactable";
                case "slider":
                    // The Slider clamps the value to its range, so "slider TimeScaleSlider 9"
                    // reports 4, the maximum set in HudScene.
                    FindComponent<Slider>(parts[1]).value = float.Parse(parts[2], CultureInfo.InvariantCulture);
                    Engine.RunFrames(1, FrameTime);
                    // Reads the slider back after the frame, so the answer shows the clamped or
                    // rounded value and not the text typed.
                    return "slider " + parts[1] + " = " + FindComponent<Slider>(parts[1]).value.ToString(CultureInfo.InvariantCulture);
                case "toggle":
                    // Only the exact word "on" turns the toggle on; any other word turns it off.
                    FindComponent<Toggle>(parts[1]).isOn = parts[2] == "on";
                    Engine.RunFrames(1, FrameTime);
                    return "toggle " + parts[1] + " = " + FindComponent<Toggle>(parts[1]).isOn;
                case "key":
                    // The KeyCode name is matched case-insensitively, so "key escape" and "key
                    // Escape" are the same key.
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), parts[1], true));
                    Engine.RunFrames(1, FrameTime);
                    return "key " + parts[1];
                case "get":
                    // The member path may go through several objects and list items, as Read
                    // allows.
                    return Format(Read(Resolve(parts[1]), parts[2]));
                case "set":
                    // The written value goes through Convert, so it may also be null, an enum name
                    // or "TARGET PATH" in quotes.
                    return Write(Resolve(parts[1]), parts[2], parts[3]);
                case "panels":
                    return Panels();
                default:
                    return "unknown command; type help";
            }
        }
        catch (Exception e)
        {
            // Errors thrown inside a method reached by reflection arrive wrapped in a
            // TargetInvocationException; the inner one carries the game's own message.
            Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
            return "error: " + inner.GetType().Name + ": " + inner.Message;
        }
    }

    /// <summary>
    /// Frames of FrameTime, each starting no earlier than FrameTime of wall-clock time after the
    /// last, so threads that count real time (MGAiScheduler) keep pace with the game.
    /// </summary>
    public static void RunRealtime(float seconds)
    {
        // The small subtraction keeps float rounding from adding a frame: 1 s is 50 frames and
        // 0.03 s is ceil(1.5) = 2 frames.
        int frames = (int)Math.Ceiling(seconds / FrameTime - 1e-4);
        System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        for (int i = 0; i < frames; i++)
        {
            // Frame i starts no earlier than i × 20 ms after the first; the first frame never
            // waits, and a late frame does not wait at all, so lost time is made up by running the
            // next frames back to back.
            int wait = (int)(i * FrameTime * 1000) - (int)clock.ElapsedMilliseconds;
            if (wait > 0)
            {
                System.Threading.Thread.Sleep(wait);
            }
            // Each step is one frame of FrameTime, the same game time as the frames command.
            Engine.Step(FrameTime);
        }
    }

    /// <summary>
    /// Whitespace outside quotes separates parts; the quote marks themselves are dropped, and an
    /// empty pair "" adds no part.
    /// </summary>
    static string[] Split(string line)
    {
        List<string> parts = new List<string>();
        StringBuilder current = new StringBuilder();
        bool quoted = false;
        foreach (char c in line.Trim())
        {
            // Quotes only switch the mode, so a"b c"d reads as the single part ab cd.
            if (c == '"')
            {
                quoted = !quoted;
            }
            else if (char.IsWhiteSpace(c) && !quoted)
            {
                // Runs of whitespace give no empty parts.
                if (current.Length > 0)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                }
            }
            else
            {
                current.Append(c);
            }
        }
        // The last part has no whitespace after it and is added here.
        if (current.Length > 0)
        {
            parts.Add(current.ToString());
        }
        return parts.ToArray();
    }

    /// <summary>Every GameObject of the loaded scenes, inactive ones included.</summary>
    public static IEnumerable<GameObject> AllObjects()
    {
        // Root objects in engine order, each followed by its whole subtree depth-first;
        // GetComponentsInChildren includes the root itself, and the true includes inactive
        // objects.
        foreach (GameObject root in Engine.RootObjects())
        {
            foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
            {
                yield return t.gameObject;
            }
        }
    }

    /// <summary>The type of that name, an engine or game object type first (a test run loads others).</summary>
    static Type FindType(string name)
    {
        // Every loaded assembly is searched, and an engine or game object type wins over any plain
        // type of the same name found earlier.
        Type found = null;
        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            // A type matches by its short name or by its full name; only the first match in each
            // assembly is looked at.
            Type type = assembly.GetTypes().FirstOrDefault(t => t.Name == name || t.FullName == name);
            // An engine object type is returned as soon as one is found, ending the search.
            if (type != null && typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                return type;
            }
            // Keeps only the first plain type found, as a fallback for static classes such as
            // those Call reaches.
            found = found ?? type;
        }
        return found;
    }

    /// <summary>
    /// Name:Type, Type (a component type) or Name (a GameObject); Name#N is the N-th object of
    /// that name (from 1); a class with a static GetInstance() (GameSettings...) is its instance.
    /// </summary>
    public static object Resolve(string target, bool activeOnly = false)
    {
        // Checked first, so a class with a public static parameterless GetInstance() is its
        // instance even if objects share its name.
        Type singleton = FindType(target);
        MethodInfo getInstance = singleton == null ? null : singleton.GetMethod("GetInstance", BindingFlags.Public | BindingFlags.Static, Type.EmptyTypes);
        // Components are left to the object search below, even when their class has GetInstance().
        if (getInstance != null && !typeof(Component).IsAssignableFrom(singleton))
        {
            return getInstance.Invoke(null, null);
        }
        string objectName = target;
        string typeName = null;
        // "Name:Type" is split at the first colon.
        int colon = target.IndexOf(':');
        if (colon >= 0)
        {
            objectName = target.Substring(0, colon);
            typeName = target.Substring(colon + 1);
        }
        else if (FindType(target) != null && typeof(Component).IsAssignableFrom(FindType(target)))
        {
            // A bare component type name matches that component on any object, with no name test.
            objectName = null;
            typeName = target;
        }
        // Name#n: the n-th object (1 = first) that matches, for list items sharing one name.
        int nth = 1;
        // Only a # after the first character counts, so "Item#3" is the third "Item", while a name
        // that starts with # is taken as it stands.
        int hash = objectName == null ? -1 : objectName.LastIndexOf('#');
        if (hash > 0)
        {
            nth = int.Parse(objectName.Substring(hash + 1), CultureInfo.InvariantCulture);
            objectName = objectName.Substring(0, hash);
        }
        // Parent/Name: an object of that name under a parent of that name.
        string parentName = null;
        int slash = objectName == null ? -1 : objectName.IndexOf('/');
        // The # is cut off before the slash is looked for, so "List/Item#2" is the second "Item"
        // directly under an object named "List"; only the immediate parent's name is compared.
        if (slash > 0)
        {
            parentName = objectName.Substring(0, slash);
            objectName = objectName.Substring(slash + 1);
        }
        Type type = typeName == null ? null : FindType(typeName);
        // An unknown type name fails here instead of as "nothing found".
        if (typeName != null && type == null)
        {
            throw new ArgumentException("no type " + typeName);
        }
        // Active objects first, as a player sees them.
        foreach (bool wantActive in activeOnly ? new[] { true } : new[] { true, false })
        {
            // nth keeps counting across both passes, so "Item#3" with two active items and three
            // inactive ones gives the first inactive item.
            foreach (GameObject go in AllObjects())
            {
                // An object is skipped for the wrong activity, the wrong name, or a parent missing
                // or named otherwise.
                if (go.activeInHierarchy != wantActive || (objectName != null && go.name != objectName)
                    || (parentName != null && (go.transform.parent == null || go.transform.parent.name != parentName)))
                {
                    continue;
                }
                // With no type the object itself is the answer; otherwise its first component of
                // that type, and objects lacking one do not count towards nth.
                UnityEngine.Object found = type == null ? go : go.GetComponent(type);
                if (found != null && --nth == 0)
                {
                    return found;
                }
            }
        }
        // Also reached when nth is larger than the number of matches.
        throw new ArgumentException("nothing found for " + target);
    }

    /// <summary>A control a player can reach: on an active object.</summary>
    public static T FindComponent<T>(string name) where T : Component
    {
        // The control's type is added when no type is given, so "Throttle" looks for
        // "Throttle:Slider" on active objects only; a name with its own type is used as it stands.
        object found = Resolve(name.Contains(":") ? name : name + ":" + typeof(T).Name, true);
        return (T)found;
    }

    /// <summary>
    /// The active button named so, or else the active button showing that label; name#n is the
    /// n-th of them.
    /// </summary>
    public static Button FindButton(string name)
    {
        int nth = 1;
        // As in Resolve, only a # after the first character marks the index.
        int hash = name.LastIndexOf('#');
        if (hash > 0)
        {
            nth = int.Parse(name.Substring(hash + 1), CultureInfo.InvariantCulture);
            name = name.Substring(0, hash);
        }
        foreach (GameObject go in AllObjects())
        {
            Button button = go.GetComponent<Button>();
            // The label is the first Text on the object or below it, so a name like "Pause" finds
            // the button showing that word.
            Text label = button == null ? null : go.GetComponentInChildren<Text>();
            // nth counts only buttons that are active and match by name or label, in AllObjects
            // order.
            if (go.activeInHierarchy && button != null && (go.name == name || (label != null && label.text == name)) && --nth == 0)
            {
                return button;
            }
        }
        // Inactive buttons are never found, even by their exact name.
        throw new ArgumentException("no active button " + name);
    }

    /// <summary>
    /// Finds the target, follows a dotted method path, picks a method that fits the argument count,
    /// converts the arguments, calls it and runs one frame before answering.
    /// </summary>
    static string Call(string target, string method, string[] args)
    {
        // A scene object, or else a static class (PlayerPrefs, MapScene...); a dotted METHOD
        // calls on the object its path reads (currentProfile.playerSquad.SpawnTrain).
        object obj = null;
        Type staticType = null;
        try
        {
            // Resolve fails with an ArgumentException when no scene object or instance fits; any
            // other error passes on to Execute.
            obj = Resolve(target);
        }
        catch (ArgumentException)
        {
            // A static class is tried only after the scene search has failed, so an object of the
            // same name takes precedence.
            staticType = FindType(target);
            // The app-store stand-in answers unpaid: only a test's own call may change that.
            if (staticType == null || staticType.Namespace == "AppStoreStandIn")
            {
                // With no type, or a type in the AppStoreStandIn namespace, the original lookup
                // error is rethrown.
                throw;
            }
        }
        // With no object found, the call goes to a static method of staticType.
        bool isStatic = obj == null;
        int dot = method.LastIndexOf('.');
        if (dot >= 0)
        {
            // Everything before the last dot is read as a member path, and the method is looked up
            // on the object it ends at.
            obj = Read(obj, method.Substring(0, dot));
            method = method.Substring(dot + 1);
            isStatic = false;
        }
        // The first public method of that name whose required parameter count is at most the
        // argument count and whose total count is at least it; for Foo(int a, bool b = true) one
        // argument fits, and so do two.
        MethodInfo info = (isStatic ? staticType : obj.GetType()).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
            .FirstOrDefault(m => m.Name == method && m.GetParameters().Count(p => !p.IsOptional) <= args.Length && m.GetParameters().Length >= args.Length);
        // Methods declared on or returning reflection types are refused with the same message as a
        // missing method.
        if (info == null || IsReflection(info.DeclaringType) || IsReflection(info.ReturnType))
        {
            throw new ArgumentException("no method " + method + " with " + args.Length + " arguments on " + (isStatic ? staticType : obj.GetType()).Name);
        }
        ParameterInfo[] parameters = info.GetParameters();
        object[] values = new object[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            // Parameters without a typed argument get their declared default; for the Foo above
            // with one argument the values are the converted int and true.
            values[i] = i < args.Length ? Convert(args[i], parameters[i].ParameterType) : parameters[i].DefaultValue;
        }
        // A static method is called with no instance even when it was found through an object.
        object result = info.Invoke(info.IsStatic ? null : obj, values);
        // One frame runs, so what the method started shows before the answer.
        Engine.RunFrames(1, FrameTime);
        // A method with a result answers with the formatted result; a void method answers "called"
        // and its name.
        return info.ReturnType == typeof(void) ? "called " + method : Format(result);
    }

    /// <summary>
    /// Turns argument text into a value of the parameter's type; the order of the tests decides
    /// which reading wins.
    /// </summary>
    static object Convert(string text, Type type)
    {
        // The word null gives null for every type, even for a string.
        if (text == "null")
        {
            return null;
        }
        // Strings are taken as they stand, so a string with a space is never read as "TARGET
        // PATH".
        if (type == typeof(string))
        {
            return text;
        }
        // Enum names are matched case-insensitively.
        if (type.IsEnum)
        {
            return Enum.Parse(type, text, true);
        }
        // "x,y,z" with invariant decimals; fewer than three numbers fail with
        // IndexOutOfRangeException.
        if (type == typeof(Vector3))
        {
            float[] xyz = text.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(xyz[0], xyz[1], xyz[2]);
        }
        // Text with a space for a type that is not primitive is read as "TARGET PATH", so a method
        // can be given an object another object holds.
        if (text.Contains(' ') && !type.IsPrimitive)
        {
            // "TARGET MEMBER.PATH": the value a member of a scene object holds.
            string[] parts = text.Split(' ');
            return Read(Resolve(parts[0]), parts[1]);
        }
        // Resources.Load gives null when nothing lies at that path.
        if (typeof(ScriptableObject).IsAssignableFrom(type))
        {
            // A data asset by its Resources path (Data/Wagons/Hopper).
            return Resources.Load(text, type);
        }
        if (type == typeof(UnityEngine.EventSystems.PointerEventData))
        {
            // "x,y" is the pointer's screen position, "x,y,dx,dy" adds its movement and
            // "x,y,dx,dy,id" the finger; any other word gives (0, 0).
            UnityEngine.EventSystems.PointerEventData pointer = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
            // Each number that does not parse counts as 0.
            float[] v = text.Split(',').Select(n => float.TryParse(n, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0f).ToArray();
            if (v.Length >= 2)
            {
                pointer.position = new Vector2(v[0], v[1]);
            }
            if (v.Length >= 4)
            {
                pointer.delta = new Vector2(v[2], v[3]);
            }
            if (v.Length >= 5)
            {
                pointer.pointerId = (int)v[4];
            }
            return pointer;
        }
        // For engine objects the text is a target as in Resolve; a found GameObject gives its
        // component of the wanted type when the object itself does not fit.
        if (typeof(UnityEngine.Object).IsAssignableFrom(type))
        {
            object found = Resolve(text);
            if (type.IsInstanceOfType(found))
            {
                return found;
            }
            return ((GameObject)found).GetComponent(type);
        }
        // All else, such as numbers and booleans, is converted with invariant culture, so "1.5" is
        // one and a half everywhere.
        return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }

    /// <summary>Reads a dotted member path; [i] indexes a list.</summary>
    public static object Read(object obj, string path)
    {
        // Each part is one member, optionally with an index in brackets, so "items[2].name" reads
        // items, takes its third element and reads name from that.
        foreach (string part in path.Split('.'))
        {
            // A null part-way along the path gives null instead of an error.
            if (obj == null)
            {
                return null;
            }
            string name = part;
            int index = -1;
            int bracket = part.IndexOf('[');
            if (bracket >= 0)
            {
                name = part.Substring(0, bracket);
                // The index is the text between '[' and the last character, which is taken to be
                // ']'.
                index = int.Parse(part.Substring(bracket + 1, part.Length - bracket - 2), CultureInfo.InvariantCulture);
            }
            obj = Member(obj, name);
            if (index >= 0)
            {
                // The member must be an IList for the index to work.
                obj = ((System.Collections.IList)obj)[index];
            }
            // A reflection value is refused as soon as a step reaches one, so no path can go
            // further through it.
            if (obj != null && IsReflection(obj.GetType()))
            {
                throw new ArgumentException("no member " + name + ": reflection is out of reach");
            }
        }
        return obj;
    }

    /// <summary>
    /// Types, assemblies, fields and other members: typed commands never reach them, so nothing
    /// typed can set the app-store stand-in's answer.
    /// </summary>
    static bool IsReflection(Type type)
    {
        // A type counts when it is a MemberInfo of any kind (Type, MethodInfo, FieldInfo and the
        // rest) or lives in a System.Reflection namespace.
        return typeof(MemberInfo).IsAssignableFrom(type) || (type.Namespace ?? "").StartsWith("System.Reflection");
    }

    static object Member(object obj, string name)
    {
        const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        // Walks from the object's own type to its bases with DeclaredOnly, so private fields and
        // properties declared on a base class are found too.
        for (Type type = obj.GetType(); type != null; type = type.BaseType)
        {
            // At each level a field is tried before a property of the same name.
            FieldInfo field = type.GetField(name, flags | BindingFlags.DeclaredOnly);
            if (field != null)
            {
                return field.GetValue(obj);
            }
            PropertyInfo property = type.GetProperty(name, flags | BindingFlags.DeclaredOnly);
            if (property != null)
            {
                return property.GetValue(obj);
            }
        }
        // Last, a public parameterless method of that name is called, so a path can end in a
        // getter method such as GetInstance.
        MethodInfo method = obj.GetType().GetMethod(name, Type.EmptyTypes);
        if (method != null)
        {
            return method.Invoke(obj, null);
        }
        throw new ArgumentException("no member " + name + " on " + obj.GetType().Name);
    }

    /// <summary>
    /// Resolves everything before the last dot with Read and writes the last member on the object
    /// reached.
    /// </summary>
    static string Write(object obj, string path, string value)
    {
        int dot = path.LastIndexOf('.');
        if (dot >= 0)
        {
            obj = Read(obj, path.Substring(0, dot));
            path = path.Substring(dot + 1);
        }
        const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        // A field of that name is preferred to a property of that name.
        FieldInfo field = obj.GetType().GetField(path, flags);
        if (field != null)
        {
            field.SetValue(obj, Convert(value, field.FieldType));
        }
        else
        {
            // Properties are set through their setter, so whatever the setter does also runs.
            PropertyInfo property = obj.GetType().GetProperty(path, flags);
            property.SetValue(obj, Convert(value, property.PropertyType));
        }
        return "set " + path;
    }

    /// <summary>
    /// Turns a value into the answer text Execute prints for get and call.
    /// </summary>
    public static string Format(object value)
    {
        if (value == null)
        {
            return "null";
        }
        // Floats are shown with at most three decimals, so 0.25f prints 0.25 and 1f prints 1.
        if (value is float f)
        {
            return f.ToString("0.###", CultureInfo.InvariantCulture);
        }
        // Strings are tested before IEnumerable, or a string would print as a list of its
        // characters.
        if (value is string s)
        {
            return s;
        }
        // Engine objects are tested before IEnumerable as well, because a Transform enumerates its
        // children; they print as type and name.
        if (value is UnityEngine.Object o)
        {
            return o.GetType().Name + " " + o.name;
        }
        // Lists print each element through Format, nested lists included.
        if (value is System.Collections.IEnumerable list)
        {
            return "[" + string.Join(", ", list.Cast<object>().Select(Format)) + "]";
        }
        // Anything else uses its own invariant text, such as 3, True or an enum name.
        return System.Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>The active panels and dialogs with the texts they show.</summary>
    public static string Panels()
    {
        // One line per shown panel: its name in brackets, then the name and text of every active
        // non-empty Text under it.
        StringBuilder sb = new StringBuilder();
        foreach (GameObject go in AllObjects())
        {
            ModalWindow dialog = go.GetComponent<ModalWindow>();
            // An object is shown when it is active and either is a BasePanel or is a ModalWindow
            // whose window object is itself active.
            if (!go.activeInHierarchy || (go.GetComponent<Jalnovio.BasePanel>() == null && (dialog == null || !dialog.window.activeSelf)))
            {
                continue;
            }
            sb.Append("[" + go.name + "]");
            // Only active Texts are listed, and a panel holding another panel lists that panel's
            // Texts too.
            foreach (Text text in go.GetComponentsInChildren<Text>())
            {
                if (!string.IsNullOrEmpty(text.text))
                {
                    sb.Append(" " + text.gameObject.name + "=\"" + text.text + "\"");
                }
            }
            sb.AppendLine();
        }
        // Trailing whitespace is removed, so with no panels shown the answer is empty.
        return sb.ToString().TrimEnd();
    }
}
