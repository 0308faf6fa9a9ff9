/*
 * Builds the whole object tree in code, in the order a scene load would happen. Each root starts
 * inactive and has its components added and its public fields filled. Only at the end are all
 * roots except the prefab holder activated, so Awake and the later lifecycle calls see a fully
 * wired scene. Wire fills unassigned fields by reflection, while Build sets positions, hides
 * panels and assigns the fields Wire can't infer. The same root list backs Find, Click and Show,
 * which address objects by slash paths such as GameMain/appleArray0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays the engine's part of loading the scene: every object is named after the field that holds
/// it (array items with their index), sprites are blank placeholders named after their field, and
/// prefabs are kept under an inactive holder out of the running scene.
/// </summary>
public class Scene
{
    /// <summary>
    /// Every root in creation order, the prefab holder included; Find and Show filter that one out.
    /// </summary>
    public readonly List<GameObject> roots = new List<GameObject>();
    /// <summary>
    /// Stays inactive for the whole run; EffectsManager instantiates copies of the objects kept
    /// under it.
    /// </summary>
    private GameObject _prefabs;

    public static Scene Build(string serverUrl)
    {
        var scene = new Scene();
        // Created first so that Wire can parent *Prefab fields under it.
        scene._prefabs = scene.Root("Prefabs");

        GameObject main = scene.Root("GameMain");
        GameMain gameMain = main.AddComponent<GameMain>();
        // Six apples at y 300, 200 apart and centred on x 0, which gives x -500 to 500. The Button
        // on the apple's own object is what Click looks for.
        gameMain.appleArray = scene.Items<Apple>(main, "appleArray", 6, 0, 300, apple =>
        {
            apple.gameObject.AddComponent<Button>();
            apple.gameObject.AddComponent<Image>();
            apple.appleSArray = Sprites("appleSArray", 5);
            scene.Wire(apple);
            // timeBar exists only after Wire has run, so it can only be hidden here.
            apple.timeBar.gameObject.SetActive(false);
        });
        gameMain.waterDrop = scene.Items<WaterDrop>(main, "waterDrop", 3, 0, 0, drop =>
        {
            drop.gameObject.AddComponent<Button>();
            scene.Wire(drop);
        });
        gameMain.bigSunshineArray = scene.Items<BigSunshine>(main, "bigSunshineArray", 3, 0, -150, heap =>
        {
            heap.gameObject.AddComponent<Button>();
            scene.Wire(heap);
        });
        // Weeds get no setUp and are not wired; with count 2 around x 600 they sit at x 500 and
        // 700.
        gameMain.weedsArray = scene.Items<Weeds>(main, "weedsArray", 2, 600, 0, null);
        // A single object, so Child is used instead of Items; GameMain.Start listens on the Button
        // added to this object.
        gameMain.waterHole = Child(main, "waterHole").AddComponent<WaterHole>();
        gameMain.waterHole.gameObject.AddComponent<Button>();
        gameMain.waterHole.gameObject.AddComponent<Image>();
        gameMain.waterHole.transform.localPosition = new Vector3(0, -350, 0);
        gameMain.waterHole.WaterHoleSArray = Sprites("WaterHoleSArray", 3);
        scene.Wire(gameMain.waterHole);
        // Wire created waterHoleTips just above; it starts hidden.
        gameMain.waterHole.waterHoleTips.gameObject.SetActive(false);
        // Wired after the arrays and waterHole are set, so Wire skips those fields and creates
        // only the remaining ones, such as the launchers, bars and buttons.
        scene.Wire(gameMain);
        // EffectsManager flies effects to the world positions of accelerateSunBtn, coinBar and
        // appleBar, so these spots are where its animations end.
        gameMain.waterLauncher.transform.localPosition = new Vector3(0, 200, 0);
        gameMain.sunLauncher.transform.localPosition = new Vector3(0, 600, 0);
        gameMain.accelerateSunBtn.transform.localPosition = new Vector3(-400, -500, 0);
        gameMain.coinBar.transform.localPosition = new Vector3(-200, 700, 0);
        gameMain.appleBar.transform.localPosition = new Vector3(200, 700, 0);
        gameMain.redDotAccelerateSun.SetActive(false);

        GameObject ctrlRoot = scene.Root("GameCtrl");
        GameCtrl ctrl = ctrlRoot.AddComponent<GameCtrl>();
        ctrl.accelerateSunUI = Child(ctrlRoot, "accelerateSunUI");
        AccelerateSunUI accelerate = ctrl.accelerateSunUI.AddComponent<AccelerateSunUI>();
        scene.Wire(accelerate);
        // Both buttons exist only after Wire(accelerate), which is why their extras are added
        // afterwards.
        foreach (Button btn in new[] { accelerate.ripeNowBtn, accelerate.add4HBtn })
        {
            btn.gameObject.AddComponent<ButtonClickInterval>();
            Child(btn.gameObject, "playImage").AddComponent<Image>();
        }
        ctrl.toastUI = Child(ctrlRoot, "toastUI");
        ctrl.toastTitleText = Child(ctrl.toastUI, "toastTitleText").AddComponent<Text>();
        ctrl.toastMsgText = Child(ctrl.toastUI, "toastMsgText").AddComponent<Text>();
        ctrl.collectUI = Child(ctrlRoot, "collectUI").AddComponent<CollectUI>();
        ctrl.collectUI.spRates = Sprites("spRates", 3);
        scene.Wire(ctrl.collectUI);
        // objCollectInfo was created by Wire, so the fitter can only be added now.
        ctrl.collectUI.objCollectInfo.AddComponent<ContentSizeFitter>();
        ctrl.fruitMarketUI = Child(ctrlRoot, "fruitMarketUI").AddComponent<FruitMarketUI>();
        // Four price items at y 0, x -300, -100, 100 and 300, each wired before the market itself.
        ctrl.fruitMarketUI.pricelArray = scene.Items<PriceItem>(ctrl.fruitMarketUI.gameObject, "pricelArray", 4, 0, 0, item => scene.Wire(item));
        scene.Wire(ctrl.fruitMarketUI);
        ctrl.fruitMarketUI.showPriceBtn.gameObject.AddComponent<ButtonClickInterval>();
        ctrl.caskUI = Child(ctrlRoot, "caskUI").AddComponent<CaskUI>();
        ctrl.caskUI.caskImageSArray = Sprites("caskImageSArray", 3);
        scene.Wire(ctrl.caskUI);
        // Wired last, so only the fields still null, such as appleCollectUI and
        // accountCancellationUI, are created here.
        scene.Wire(ctrl);
        // All panels start hidden; GameCtrl's Open methods show them.
        foreach (GameObject panel in new[] { ctrl.accelerateSunUI, ctrl.toastUI, ctrl.collectUI.gameObject, ctrl.appleCollectUI.gameObject,
                     ctrl.fruitMarketUI.gameObject, ctrl.caskUI.gameObject, ctrl.accountCancellationUI.gameObject })
        {
            panel.SetActive(false);
        }

        GameObject helpRoot = scene.Root("HelpUI");
        HelpUI help = helpRoot.AddComponent<HelpUI>();
        help.helpInfoPanel = Child(helpRoot, "helpInfoPanel").AddComponent<HelpInfoPanel>();
        help.nextBtn = Child(help.helpInfoPanel.gameObject, "nextBtn").AddComponent<Button>();
        // Read from HelpText.json next to the executable, not from the working directory.
        help.helpText = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "HelpText.json"))) { name = "helpText" };
        scene.Wire(help);
        // Wire(help) skips helpInfoPanel because Build already set it, so the panel needs its own
        // pass.
        scene.Wire(help.helpInfoPanel);
        help.helpInfoPanel.gameObject.SetActive(false);
        help.hand.SetActive(false);
        help.shieldBg.SetActive(false);

        // EffectsManager's *Prefab fields end up under the prefab holder.
        scene.Wire(scene.Root("EffectsManager").AddComponent<EffectsManager>());
        scene.Wire(scene.Root("AudioCtrl").AddComponent<AudioCtrl>());
        // MySentManager is not wired; its only setting is the server URL.
        scene.Root("MySentManager").AddComponent<MySentManager>().serverUrl = serverUrl;

        // Roots activate in creation order: GameMain, GameCtrl, HelpUI, EffectsManager, AudioCtrl,
        // then MySentManager.
        foreach (GameObject root in scene.roots.Where(r => r != scene._prefabs))
        {
            root.SetActive(true);
        }
        return scene;
    }

    /// <summary>
    /// A root starts inactive, so no Awake runs before the whole scene is wired.
    /// </summary>
    private GameObject Root(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        roots.Add(go);
        return go;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go;
    }

    /// <summary>
    /// Sprites("spRates", 3) gives sprites named spRates0, spRates1 and spRates2, which Show prints
    /// in brackets.
    /// </summary>
    private static Sprite[] Sprites(string field, int count)
    {
        return Enumerable.Range(0, count).Select(i => new Sprite { name = field + i }).ToArray();
    }

    /// <summary>
    /// Spaces items 200 apart, centred on x: with count 3 and x 0 they sit at -200, 0 and 200. Each
    /// is named field plus index, giving paths like GameMain/waterDrop1. setUp runs after
    /// positioning and may be null.
    /// </summary>
    private T[] Items<T>(GameObject parent, string field, int count, float x, float y, Action<T> setUp) where T : Component
    {
        var items = new T[count];
        for (int i = 0; i < count; i++)
        {
            items[i] = Child(parent, field + i).AddComponent<T>();
            items[i].transform.localPosition = new Vector3(x + (i - (count - 1) / 2f) * 200, y, 0);
            setUp?.Invoke(items[i]);
        }
        return items;
    }

    /// <summary>
    /// Creates a child for each public field still unassigned: a GameObject, a component (a Button
    /// gets its Image), a sprite or clip; fields named *Prefab go under the prefab holder. Fields
    /// the code sets itself ([HideInInspector], Apple.light1) stay empty.
    /// </summary>
    private void Wire(Component owner)
    {
        // Only types from the game's own assembly are filled, so engine components such as Button
        // or Text are left untouched.
        if (owner.GetType().Assembly != typeof(GameMain).Assembly) return;
        foreach (FieldInfo f in owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            // A non-null field was already set by Build or by an earlier pass, and leaving it
            // alone is what lets Build assign objects before calling Wire.
            if (f.GetValue(owner) != null || f.IsDefined(typeof(HideInInspector)) || f.Name == "light1") continue;
            Type type = f.FieldType;
            // A field such as waterDropPrefab goes under the inactive holder, whichever object
            // owns it.
            GameObject parent = f.Name.EndsWith("Prefab") ? _prefabs : owner.gameObject;
            if (type == typeof(GameObject))
            {
                f.SetValue(owner, Child(parent, f.Name));
            }
            else if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = Child(parent, f.Name);
                Component c = go.AddComponent(type);
                // Show prints a Button's sprite through its Image, and Click needs a Button on the
                // Sunshine's object.
                if (c is Button) go.AddComponent<Image>();
                if (c is Sunshine) go.AddComponent<Button>();
                f.SetValue(owner, c);
                // Recursion fills nested fields depth first; the assembly check stops it at engine
                // types.
                Wire(c);
            }
            else if (typeof(UnityEngine.Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var asset = (UnityEngine.Object) Activator.CreateInstance(type);
                asset.name = f.Name;
                f.SetValue(owner, asset);
            }
        }
    }

    public GameObject Find(string path)
    {
        // Outer slashes are trimmed and the path is split once: GameMain/waterHole/infoText gives
        // root GameMain, and Transform.Find resolves waterHole/infoText under it.
        string[] parts = path.Trim('/').Split('/', 2);
        // The prefab holder is never matched, so prefab objects can't be clicked or shown by path.
        GameObject root = roots.FirstOrDefault(r => r.name == parts[0] && r != _prefabs);
        if (root == null || parts.Length == 1) return root;
        Transform t = root.transform.Find(parts[1]);
        return t == null ? null : t.gameObject;
    }

    /// <summary>
    /// Clicks the Button at path, as a player would: only when it is shown and interactable.
    /// </summary>
    public string Click(string path)
    {
        GameObject go = Find(path);
        Button button = go == null ? null : go.GetComponent<Button>();
        if (button == null) return "no button at " + path;
        // activeInHierarchy is false under a hidden panel, even when the button's own object is
        // active.
        if (!go.activeInHierarchy || !button.interactable) return path + " can't be clicked now";
        button.onClick.Invoke();
        return "clicked " + path;
    }

    /// <summary>
    /// Each active object under path with its text, sprite and, for a Button, whether it can be clicked.
    /// </summary>
    public string Show(string path = null)
    {
        var sb = new StringBuilder();
        // Without a path every shown root is listed; with one only that object, and a null from
        // Find is filtered out below.
        IEnumerable<GameObject> from = string.IsNullOrEmpty(path) ? roots.Where(r => r != _prefabs) : new[] { Find(path) };
        // Keeps the parent prefix so printed paths stay full: for GameCtrl/toastUI it is
        // GameCtrl/, and lines begin GameCtrl/toastUI.
        string parentPath = string.IsNullOrEmpty(path) || !path.Contains('/') ? "" : path.Substring(0, path.LastIndexOf('/') + 1);
        foreach (GameObject go in from.Where(g => g != null))
        {
            ShowTree(go, parentPath, sb);
        }
        // Empty output means the path was unknown or nothing at it was active.
        return sb.Length == 0 ? "nothing shown at " + path + "\n" : sb.ToString();
    }

    private static void ShowTree(GameObject go, string parentPath, StringBuilder sb)
    {
        // An inactive object hides its whole subtree, since its children are reached only through
        // it.
        if (!go.activeInHierarchy) return;
        string path = parentPath + go.name;
        var line = new StringBuilder(path);
        Text text = go.GetComponent<Text>();
        // Newlines are escaped so each object stays on one output line.
        if (text != null) line.Append(" \"" + text.text.Replace("\n", "\\n") + "\"");
        Image image = go.GetComponent<Image>();
        if (image != null && image.sprite != null) line.Append(" [" + image.sprite.name + "]");
        Button button = go.GetComponent<Button>();
        if (button != null) line.Append(button.interactable ? " (click)" : " (disabled)");
        sb.AppendLine(line.ToString());
        for (int i = 0; i < go.transform.childCount; i++)
        {
            ShowTree(go.transform.GetChild(i).gameObject, path + "/", sb);
        }
    }
}
