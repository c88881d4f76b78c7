/*
 * Assembles the game's objects in code under one root. Build adds the managers first, then the
 * camera, play-area colliders, in-game UI, settings, the two ball rows, the tutorial and the
 * prefabs. It hands each script its private serialized fields through Set, which finds a field by
 * name on the runtime type or its base types. The public properties keep what Program presses and
 * inspects. FillPlaceholders then fills whatever engine-object fields of the game's scripts are
 * still empty before the root is switched on. CommonBalls and PrestigeBalls make the ball assets
 * at run time, and Make, MakeButton and MakeScrollRect are the shared builders.
 */
using Assets.Scripts.Balls;
using Assets.Scripts.Managers;
using Assets.Scripts.Objects;
using Assets.Scripts.Tools;
using FantomLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts
{
    /// <summary>
    /// Builds in code what the game's scene holds, under one inactive root, sets the serialized
    /// fields and wires the buttons, then activates the root so that every Awake finds its fields
    /// set. Art and sounds are blank placeholders.
    /// </summary>
    public class Scene
    {
        /// <summary>
        /// Set only inside Build. Program reads the ball panels through BallManager and presses the
        /// buttons, and its Answer checks ExitDialog and PrestigePopup.
        /// </summary>
        public BallManager BallManager { get; private set; }
        public UIManager UIManager { get; private set; }
        public Button CollectButton { get; private set; }
        public Button ClaimX5Button { get; private set; }
        public Button OfflineClaimButton { get; private set; }
        public Button AudioButton { get; private set; }
        public Button VibrationButton { get; private set; }
        public Button PrestigeButton { get; private set; }
        public Button NotYetButton { get; private set; }
        public GameObject PrestigePopup { get; private set; }
        public YesNoDialogController ExitDialog { get; private set; }

        /// <summary>
        /// Clears the scene before, then builds and activates this one.
        /// </summary>
        public static Scene Build()
        {
            PlayerLoop.NewScene();
            var scene = new Scene();
            var root = new GameObject("Scene");
            root.SetActive(false);
            Transform r = root.transform;

            // The managers come first: StringObject's Awake reaches SfxManager.instance.
            GameObject managers = Make("Managers", r);
            // gameManager is captured by the collect lambdas below, and ui and sfx by the offline,
            // exit and settings buttons, so these locals are set before any button is made.
            var gameManager = managers.AddComponent<GameManager>();
            var ui = scene.UIManager = managers.AddComponent<UIManager>();
            var ballManager = scene.BallManager = managers.AddComponent<BallManager>();
            managers.AddComponent<ProgressManager>();
            var sfx = managers.AddComponent<SfxManager>();
            managers.AddComponent<AnalyticsManager>();

            var camera = Make("Main Camera", r).AddComponent<Camera>();
            // A camera at z -10 looking down +z has the play area, which sits at z 0, in front of
            // it.
            camera.transform.position = new Vector3(0, 0, -10);
            Make("EventSystem", r).AddComponent<EventSystem>();

            // Play area: floor, string, tutorial trigger between them, roof and side walls.
            GameObject floorObject = Make("Floor", r, new Vector3(0, -3.5f));
            floorObject.tag = "Floor";
            // The floor collider is 6 wide and 3.75 tall around y -3.5, so it spans y -5.375 to
            // -1.625.
            floorObject.AddComponent<BoxCollider2D>().size = new Vector2(6, 3.75f);
            var floor = floorObject.AddComponent<Floor>();
            // A 1 by 1 pixel texture at 100 pixels per unit makes a tile 0.01 units across,
            // pivoted at its centre.
            Set(floor, "tileSprite", Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.one / 2, 100));
            Set(floor, "tileContainer", Make("Tiles", floorObject.transform).transform);
            // Three 2048 by 375 textures at 100 pixels per unit give floor images 20.48 by 3.75
            // units, the same height as the floor collider.
            Set(floor, "floorSprites", Enumerable.Range(0, 3).Select(i => Sprite.Create(new Texture2D(2048, 375), new Rect(0, 0, 2048, 375), Vector2.one / 2, 100)).ToArray());
            Set(floor, "backgroundSprite", Make("Background", floorObject.transform).AddComponent<SpriteRenderer>());

            GameObject stringObject = Make("String", r, new Vector3(0, 1.5f));
            stringObject.tag = "String";
            stringObject.AddComponent<MeshRenderer>();
            var stringCollider = stringObject.AddComponent<BoxCollider2D>();
            stringCollider.size = new Vector2(1, 0.2f);
            stringCollider.enabled = false;
            var perfectSlider = Make("Perfect Slider", r).AddComponent<Slider>();
            perfectSlider.fillRect = Make("Fill", perfectSlider.transform).AddComponent<Image>().GetComponent<RectTransform>();
            Set(stringObject.AddComponent<StringObject>(), "perfectSlider", perfectSlider);
            stringObject.AddComponent<ScaleGameobjectX>();

            // The roof at y 5 and the walls, 12 tall, close the play area. Both walls are made at
            // the origin, and only the isLeft flag given to RepositionGameobjectX tells them
            // apart.
            GameObject roof = Make("Roof", r, new Vector3(0, 5));
            roof.AddComponent<BoxCollider2D>().size = new Vector2(6, 0.4f);
            roof.AddComponent<Roof>();
            foreach (bool isLeft in new[] { true, false })
            {
                GameObject wall = Make(isLeft ? "Left Wall" : "Right Wall", r);
                wall.AddComponent<BoxCollider2D>().size = new Vector2(0.4f, 12);
                Set(wall.AddComponent<RepositionGameobjectX>(), "isLeft", isLeft);
            }

            // Header and in-game UI.
            scene.CollectButton = MakeButton("Collect", r, () => gameManager.CollectMoney(1));
            GameObject collect = scene.CollectButton.gameObject;
            collect.AddComponent<ButtonClickSound>();
            var buttonScale = collect.AddComponent<ButtonScale>();
            Set(buttonScale, "target", collect.transform);
            Set(buttonScale, "defaultScale", 1f);
            Set(buttonScale, "scaleTo", 0.9f);
            // This Canvas and raycaster sit on the collect button itself, and the same Canvas is
            // handed to the tutorial as claimCanvas further down.
            var claimCanvas = collect.AddComponent<Canvas>();
            collect.AddComponent<GraphicRaycaster>();
            Set(ui, "collectButton", scene.CollectButton);

            // Claim X5 starts not interactable. UnityEvent listeners run in the order added, so a
            // click first calls CollectMoney(5) through the MakeButton listener and then
            // ResetButton.
            scene.ClaimX5Button = MakeButton("Claim X5", Make("Claim X5 Holder", r).AddComponent<RectTransform>(), () => gameManager.CollectMoney(5));
            scene.ClaimX5Button.interactable = false;
            var claimX5 = scene.ClaimX5Button.gameObject.AddComponent<ClaimX5>();
            scene.ClaimX5Button.onClick.AddListener(claimX5.ResetButton);

            GameObject offline = Make("Offline", r);
            offline.AddComponent<CanvasGroup>();
            // The offline panel starts inactive, so Show lists neither its amount nor its claim
            // button until something activates it; its claim calls CollectOfflineMoney(1).
            offline.SetActive(false);
            Set(ui, "offlineCanvas", offline);
            Set(ui, "offlineAmountText", Make("Offline Amount", offline.transform).AddComponent<Text>());
            scene.OfflineClaimButton = MakeButton("Offline Claim", offline.transform, () => ui.CollectOfflineMoney(1));
            Set(ui, "offlineClaimButton", scene.OfflineClaimButton);

            GameObject popup = scene.PrestigePopup = Make("Prestige Popup", r);
            popup.SetActive(false);
            Set(ui, "prestigeCanvasGameobject", popup);
            Set(ui, "prestigeCanvasGroup", popup.AddComponent<CanvasGroup>());
            Set(ui, "prestigeBallImage", Make("Prestige Ball", popup.transform).AddComponent<Image>());
            Set(ui, "prestigeBallDescription", Make("Prestige Description", popup.transform).AddComponent<Text>());
            // The prestige yes and no buttons get no click action here; UIManager receives them
            // through its fields, and Program presses them through the properties.
            Set(ui, "prestigeButton", scene.PrestigeButton = MakeButton("Prestige Yes", popup.transform, null));
            Set(ui, "notYetButton", scene.NotYetButton = MakeButton("Prestige No", popup.transform, null));

            var levelPassed = Make("Level Passed", r).AddComponent<CanvasGroup>();
            // The level-passed group starts at zero alpha, which also keeps it and its number out
            // of Show.
            levelPassed.alpha = 0;
            Set(ui, "levelPassedCanvasGroup", levelPassed);
            Set(ui, "levelPassedNumberText", Make("Level Passed Number", levelPassed.transform).AddComponent<Text>());
            Set(ui, "tempTextContainerTransform", Make("Floating Text", r).transform);
            // The texts, linear 0-to-1 curves and colours fill UIManager's plain serialized
            // fields, which FillPlaceholders leaves alone since they are not engine objects.
            Set(ui, "perfectTexts", new List<string> { "Amazing!", "Awesome!", "Incredible!" });
            Set(ui, "collectAnimationCurve", AnimationCurve.Linear(0, 0, 1, 1));
            Set(ui, "floorMoneyAnimationCurve", AnimationCurve.Linear(0, 0, 1, 1));
            Set(ui, "commonColor", Color.white);
            Set(ui, "comboColor", new Color(1, 0.6f, 0));
            Set(ui, "perfectColor", new Color(1, 0.2f, 0));

            // Yes on the exit dialog calls ExitGame; Program's Answer sends yes and no here first.
            scene.ExitDialog = Make("Exit Dialog", r).AddComponent<YesNoDialogController>();
            scene.ExitDialog.OnYes.AddListener(ui.ExitGame);
            Set(ui, "exitDialog", scene.ExitDialog);

            // Settings.
            scene.AudioButton = MakeButton("Audio", r, sfx.ToggleAudio);
            // The label child takes the button's name, so Show prints the label's text and the
            // button's state under the same name; Vibration below is built the same way.
            Set(sfx, "audioButtonText", Make("Audio", scene.AudioButton.transform).AddComponent<Text>());
            scene.VibrationButton = MakeButton("Vibration", r, sfx.ToggleVibration);
            Set(sfx, "vibrationButtonText", Make("Vibration", scene.VibrationButton.transform).AddComponent<Text>());
            Set(sfx, "sfxSource", Make("Sfx Source", r).AddComponent<AudioSource>());
            Set(sfx, "idleFireSource", Make("Idle Fire Source", r).AddComponent<AudioSource>());
            // Eight named entries, each with a blank clip named after itself, at volume 1.
            Set(sfx, "clips", new[] { "UI Click", "Ground Hit", "Prestige Ground Hit", "Claim Coins", "Ground Destruction", "String", "Perfect Flame Activation", "Flame Idle" }
                .Select(x => new NamedAudioClip { name = x, clip = new AudioClip { name = x }, volume = 1 }).ToList());

            // Footer: the two rows of ball panels.
            var commonToggle = Make("Common Toggle", r).AddComponent<Toggle>();
            // The common toggle starts on; the same toggle goes to UIManager and to the tutorial.
            commonToggle.isOn = true;
            ScrollRect commonScroll = MakeScrollRect("Common Balls", r, out HorizontalLayoutGroup commonRow);
            ScrollRect prestigeScroll = MakeScrollRect("Prestige Balls", r, out HorizontalLayoutGroup prestigeRow);
            Set(ui, "commonToggle", commonToggle);
            Set(ui, "commonScrollRect", commonScroll);
            Set(ui, "prestigeScrollRect", prestigeScroll);
            Set(ui, "ballsHorizontalGroup", commonRow);
            Set(ui, "prestigeBallsHorizontalGroup", prestigeRow);
            // BallManager gets only the common scroll view; both rows go to UIManager.
            Set(ballManager, "commonScrollRect", commonScroll);

            // Tutorial, with its trigger between floor and string.
            GameObject tutorialObject = Make("Tutorial", r, new Vector3(0, 0.5f));
            var trigger = tutorialObject.AddComponent<BoxCollider2D>();
            trigger.size = new Vector2(6, 0.2f);
            trigger.isTrigger = true;
            trigger.enabled = false;
            var tutorial = tutorialObject.AddComponent<TutorialManager>();
            GameObject overlay = Make("Tutorial Overlay", r);
            // Overlay and hand start inactive, and the fade group starts at zero alpha.
            overlay.SetActive(false);
            var fade = overlay.AddComponent<CanvasGroup>();
            fade.alpha = 0;
            Set(tutorial, "fadeCanvasGroup", fade);
            Set(tutorial, "fadeImage", overlay.AddComponent<Image>());
            Set(tutorial, "tutorialText", Make("Tutorial Text", overlay.transform).AddComponent<Text>());
            GameObject hand = Make("Tutorial Hand", r);
            hand.SetActive(false);
            Set(tutorial, "tutorialHandTransform", hand.transform);
            Set(tutorial, "triggerCollider", trigger);
            Set(tutorial, "stringTransform", stringObject.transform);
            Set(tutorial, "commonBallsToggle", commonToggle);
            // Tutorial and UIManager share the common scroll view and its content.
            Set(tutorial, "commonBallsContent", commonScroll.content);
            Set(tutorial, "ballsScrollRect", commonScroll);
            Set(tutorial, "claimCanvas", claimCanvas);
            Set(tutorial, "claimTransform", collect.transform);
            Set(tutorial, "claimButton", scene.CollectButton);

            // Prefabs, under an inactive holder.
            GameObject prefabs = Make("Prefabs", r);
            // The holder stays inactive after the root is switched on, so the ball and panel
            // templates under it stay inactive as well.
            prefabs.SetActive(false);
            Set(ballManager, "ballPrefab", MakeBallPrefab(prefabs.transform));
            BallPanel panelPrefab = MakeBallPanelPrefab(prefabs.transform);
            Set(ui, "ballPanelPrefab", panelPrefab);
            // SetTutorialBall points these at the first panel's button.
            Set(tutorial, "tutorialBallPanelBuyButton", panelPrefab.BuyButton);
            Set(tutorial, "tutorialBallPanelBuyTransform", panelPrefab.BuyButton.transform);
            Set(ballManager, "balls", CommonBalls());
            Set(ballManager, "ballsPrestige", PrestigeBalls());

            // Filling runs while the root is still inactive, so every placeholder is in place
            // before the root goes live.
            FillPlaceholders(root);
            root.SetActive(true);
            return scene;
        }

        /// <summary>
        /// The ball template sits at local y -1 at 0.4 scale with a body, box collider, sprite and
        /// trail. Of its serialized fields, only the perfect-trail gradient is set here, to a
        /// default Gradient; FillPlaceholders covers the empty object references.
        /// </summary>
        private static Ball MakeBallPrefab(Transform parent)
        {
            GameObject ball = Make("Ball", parent, new Vector3(0, -1));
            ball.tag = "Ball";
            ball.transform.localScale = Vector3.one * 0.4f;
            ball.AddComponent<Rigidbody2D>();
            ball.AddComponent<BoxCollider2D>();
            ball.AddComponent<SpriteRenderer>();
            ball.AddComponent<TrailRenderer>();
            var component = ball.AddComponent<Ball>();
            Set(component, "perfectTrailColor", new Gradient());
            return component;
        }

        /// <summary>
        /// The buy row holds the upgrade button with its auto-buy; the multiplier prefab and the
        /// prestige-effect prefab sit beside the panel, so clones share them.
        /// </summary>
        private static BallPanel MakeBallPanelPrefab(Transform parent)
        {
            GameObject panelObject = Make("BallPanel", parent);
            panelObject.AddComponent<RectTransform>();
            var panel = panelObject.AddComponent<BallPanel>();
            Transform buyRow = Make("Buy", panelObject.transform).AddComponent<RectTransform>();
            var upgradeButton = MakeButton("Upgrade", buyRow, null);
            Set(panel, "upgradeButton", upgradeButton);
            // The auto-buy component lives on the upgrade button itself.
            Set(panel, "autoBuy", upgradeButton.gameObject.AddComponent<ButtonAutoBuy>());
            Set(panel, "upgradeText", Make("Price", buyRow).AddComponent<Text>());

            GameObject multiplier = Make("Multiplier", panelObject.transform);
            multiplier.AddComponent<CanvasGroup>();
            Set(panel, "multiplierGameobject", multiplier);
            Set(panel, "multiplierBackgroundImage", Make("Multiplier Fill", multiplier.transform).AddComponent<Image>());
            // Background and foreground multiplier texts share one name, so Show prints both under
            // it.
            Set(panel, "backgroundMultiplierText", Make("Next Multiplier", multiplier.transform).AddComponent<TextMeshProUGUI>());
            Set(panel, "foregroundMultiplierText", Make("Next Multiplier", multiplier.transform).AddComponent<TextMeshProUGUI>());
            var flyingMultiplier = Make("Multiplier Text", parent);
            flyingMultiplier.AddComponent<TextMeshProUGUI>();
            Set(panel, "multiplierPrefab", flyingMultiplier);
            var prestigeEffect = Make("Prestige Effect", parent);
            prestigeEffect.AddComponent<Image>();
            Set(panel, "prestigeEffectPrefab", prestigeEffect);
            // Child images use white normally and mid grey when disabled.
            Set(panel, "childImageCommonColor", Color.white);
            Set(panel, "childImageDisabledColor", new Color(0.5f, 0.5f, 0.5f));
            return panel;
        }

        /// <summary>
        /// Index 0 is the tutorial ball; prices and damage past level 7 grow from ball to ball.
        /// </summary>
        private static List<BallScriptableObject> CommonBalls() => Enumerable.Range(0, 8).Select(i =>
        {
            BallScriptableObject ball = BallAsset("Ball " + i, BallType.Common, "Ball " + i);
            // Price and damage grow by a fixed factor per ball. Ball 0 costs 150 and deals 20,
            // ball 2 costs 150 × 16 = 2400 and deals 20 × 9 = 180, and ball 7 costs 2,457,600 and
            // deals 43,740.
            ball.basePrice = 150 * Math.Pow(4, i);
            ball.baseDamage = 20 * Math.Pow(3, i);
            // Every common ball gets the same 1.15 cost and 1.1 damage multipliers.
            ball.costMultiplier = 1.15f;
            ball.damageMultiplier = 1.1f;
            return ball;
        }).ToList();

        /// <summary>
        /// One per non-Common calculation type, in the enum's order, so that AllPrestigeSum comes
        /// last. The unlock runs after the money reset, so they cost nothing.
        /// </summary>
        private static List<BallScriptableObject> PrestigeBalls()
        {
            var descriptions = new Dictionary<CalculationType, string>
            {
                { CalculationType.ThirdHighest, "Deals six times the damage of your third highest ball." },
                { CalculationType.FourHighestSum, "Deals twice the sum of your four highest balls." },
                { CalculationType.AllBallsSum, "Deals the sum of all your balls." },
                { CalculationType.HighestBall, "Deals three times the damage of your highest ball." },
                { CalculationType.AllPrestigeSum, "Deals the sum of your other prestige balls." }
            };
            // Select's index sets the unlock level at 5 times the position plus one: 5, 10, 15, 20
            // and 25 for the five entries, in the order the dictionary enumerates them.
            return descriptions.Select((pair, i) =>
            {
                BallScriptableObject ball = BallAsset("Prestige " + i, BallType.Prestige, pair.Value);
                ball.calculationType = pair.Key;
                ball.levelToOpen = 5 * (i + 1);
                ball.costMultiplier = 1;
                ball.damageMultiplier = 1;
                return ball;
            }).ToList();
        }

        /// <summary>
        /// The description doubles as the short description, and the sprite is 100 by 100 pixels at
        /// 100 pixels per unit, one unit across.
        /// </summary>
        private static BallScriptableObject BallAsset(string name, BallType type, string description)
        {
            var ball = ScriptableObject.CreateInstance<BallScriptableObject>();
            ball.name = name;
            ball.ballType = type;
            ball.description = description;
            ball.shortDescription = description;
            ball.sprite = Sprite.Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), Vector2.one / 2, 100);
            return ball;
        }

        /// <summary>
        /// SetParent with false keeps the local values, so the position given is relative to the
        /// parent; it defaults to the parent's origin.
        /// </summary>
        private static GameObject Make(string name, Transform parent, Vector3 position = default)
        {
            var gameObject = new GameObject(name);
            gameObject.transform.SetParent(parent, false);
            gameObject.transform.localPosition = position;
            return gameObject;
        }

        /// <summary>
        /// Every button gets an Image beside it. The action is wrapped in a lambda for onClick;
        /// with null, no listener is added and the button is wired elsewhere.
        /// </summary>
        private static Button MakeButton(string name, Transform parent, Action onClick)
        {
            var button = Make(name, parent).AddComponent<Button>();
            button.gameObject.AddComponent<Image>();
            if (onClick != null)
                button.onClick.AddListener(() => onClick());
            return button;
        }

        /// <summary>
        /// The row's RectTransform becomes the scroll content, and the layout group is handed back
        /// through the out parameter for UIManager.
        /// </summary>
        private static ScrollRect MakeScrollRect(string name, Transform parent, out HorizontalLayoutGroup row)
        {
            var scrollRect = Make(name, parent).AddComponent<ScrollRect>();
            row = Make("Content", scrollRect.transform).AddComponent<HorizontalLayoutGroup>();
            scrollRect.content = row.gameObject.AddComponent<RectTransform>();
            return scrollRect;
        }

        /// <summary>
        /// Writes a field by name on the target's runtime type, private ones included, so Build can
        /// fill serialized fields the scripts do not expose.
        /// </summary>
        private static void Set(object target, string field, object value) => FindField(target.GetType(), field).SetValue(target, value);

        /// <summary>
        /// Searches the type, then its base types in turn. A name found nowhere runs out of base
        /// types and calls GetField on null, which throws and stops Build.
        /// </summary>
        private static FieldInfo FindField(Type type, string field) =>
            type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) ?? FindField(type.BaseType, field);

        /// <summary>
        /// Gives each serialized reference of the game's scripts that the scene leaves empty a
        /// blank placeholder named after its field, beside the component, so that a prefab's
        /// clones get their own. Placeholder objects start hidden.
        /// </summary>
        private static void FillPlaceholders(GameObject root)
        {
            // The component list is copied with ToList before any placeholder is added, since
            // placeholders add objects and components under the same hierarchy. Only types whose
            // namespace starts with Assets.Scripts are filled.
            foreach (Component component in root.Hierarchy().SelectMany(x => x.components).Where(x => x.GetType().Namespace.StartsWith("Assets.Scripts")).ToList())
                foreach (FieldInfo field in PlayerLoop.SerializedFields(component.GetType()))
                {
                    Type type = field.FieldType;
                    // Fields that do not hold engine objects, such as numbers, colours and lists,
                    // are skipped, and so are fields that already hold an object.
                    if (!typeof(UnityEngine.Object).IsAssignableFrom(type) || field.GetValue(component) as UnityEngine.Object != null)
                        continue;
                    UnityEngine.Object placeholder;
                    // A GameObject field gets a new inactive child of the component's object.
                    if (type == typeof(GameObject))
                    {
                        GameObject hidden = Make(field.Name, component.transform);
                        hidden.SetActive(false);
                        placeholder = hidden;
                    }
                    else if (typeof(Component).IsAssignableFrom(type))
                        placeholder = type == typeof(Transform) ? Make(field.Name, component.transform).transform : Make(field.Name, component.transform).AddComponent(type);
                    else
                        placeholder = (UnityEngine.Object)Activator.CreateInstance(type);
                    placeholder.name = field.Name;
                    field.SetValue(component, placeholder);
                }
        }
    }
}
