// The scene "Game" as the Unity scene holds it, built in code: plain tuning numbers, blank placeholders for art.
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds every object of the scene in code and wires the references between their components.
/// Program registers Build with Host, so Host.LoadScene calls it after tearing down the old scene.
/// LoadScene sends Awake only after Build returns, so every field set here is already in place when
/// the scripts wake.
/// </summary>
public static class GameScene {
    /// <summary>
    /// Read once, while the scene is built: true gives the lion an AutoMauler instead of a
    /// PlayerTouchController. Program.Launch sets it from --auto before it loads the scene, and
    /// that order is required.
    /// </summary>
    public static bool auto;

    public static void Build() {
        var camera = Make("Main Camera");
        var gameCamera = camera.AddComponent<Camera>();
        camera.AddComponent<ScreenShake>();
        camera.AddComponent<ScreenFlash>().flash = Make("Flash", camera);

        var manager = Make("GameManager");
        var gameManager = manager.AddComponent<GameManager>();
        gameManager.gameCamera = gameCamera;
        gameManager.background = Make("Background").transform;
        // Each sound gets its own AudioSource on the manager, so starting or stopping one leaves
        // the others as they are.
        gameManager.musicSource = manager.AddComponent<AudioSource>();
        gameManager.menuMusicClip = new AudioClip { name = "MenuMusic" };
        gameManager.gameMusicClip = new AudioClip { name = "GameMusic" };
        gameManager.lionRawr = manager.AddComponent<AudioSource>();
        gameManager.lionHit = manager.AddComponent<AudioSource>();
        gameManager.lionRun = manager.AddComponent<AudioSource>();
        gameManager.steps = 8;
        gameManager.stepDistance = 1f;
        gameManager.enemyOffset = new Vector3(0.5f, 0f, 0f);

        var lion = Make("Lion");
        var player = gameManager.player = lion.AddComponent<Player>();
        player.moveForwardCooldown = 0.15f;
        player.moveBackwardCooldown = 0.15f;
        player.feastCooldown = 0.1f;
        player.height = 1f;
        player.length = 3;
        var model = Make("LionModel", lion);
        var animation = player.playerAnimation = model.AddComponent<PlayerAnimation>();
        var clips = animation.animationController = model.AddComponent<Animation>();
        // These fields hold state names, not clips. Clip adds a state of the given length in
        // seconds to the Animation and returns its name; for example, Attack plays for 0.4 s at
        // speed 1.
        animation.idleAnimation = Clip(clips, "Idle", 1f);
        animation.attackAnimation = Clip(clips, "Attack", 0.4f);
        animation.feastAnimation = Clip(clips, "Feast", 0.3f);
        animation.stepAnimation0 = Clip(clips, "Step0", 0.3f);
        animation.stepAnimation1_0 = Clip(clips, "Step1_0", 0.15f);
        animation.stepAnimation1_1 = Clip(clips, "Step1_1", 0.15f);
        animation.hitAnimation = Clip(clips, "Hit", 0.5f);
        animation.runAnimation = Clip(clips, "Run", 0.5f);
        player.enemyAttachment = Make("Jaw", model, 1f, 1f).AddComponent<Rigidbody>();
        if (auto)
            lion.AddComponent<AutoMauler>();
        else
            lion.AddComponent<PlayerTouchController>();

        var dentist = Make("Dentist");
        var enemy = gameManager.enemy = dentist.AddComponent<Enemy>();
        enemy.animator = dentist.AddComponent<Animator>();
        enemy.scream = dentist.AddComponent<AudioSource>();
        // These body parts use the same names and local offsets as the sections BuildRagdoll
        // makes: hips at (0, 1), head at (0, 0.8) under them, and arms at x ∓0.3, y 0.5.
        var hips = Make("Hips", dentist, 0f, 1f);
        Make("Head", hips, 0f, 0.8f);
        Make("LeftArm", hips, -0.3f, 0.5f);
        Make("RightArm", hips, 0.3f, 0.5f);
        var weapon = Make("Crossbow", dentist, -0.5f, 1.2f);
        enemy.weapon = weapon.transform;
        enemy.weaponArrowPosition = Make("BoltSpot", weapon, -0.4f).transform;
        enemy.rightHandAnchor = Make("RightHandAnchor", weapon, 0.2f).transform;
        enemy.leftHandAnchor = Make("LeftHandAnchor", weapon, -0.2f).transform;
        var bolt = Make("Bolt");
        // The bolt must leave the scene here, inside Build. LoadScene wakes whatever is still in
        // Host's object list once Build returns.
        Host.Prefab(bolt);
        enemy.arrowPrefab = bolt.transform;
        enemy.ragdollPrefab = BuildRagdoll();

        var arrowManager = Make("ArrowManager").AddComponent<ArrowManager>();
        var arrow = Make("Arrow");
        // arrowPrefab holds the Arrow component rather than the object. The component is added
        // before Host.Prefab, so it stays part of the template.
        arrowManager.arrowPrefab = arrow.AddComponent<Arrow>();
        Host.Prefab(arrow);
        arrowManager.arrowTime = 1f;
        arrowManager.arrowGravity = -10f;
        arrowManager.arrowStartRange = 4f;
        arrowManager.minChanceToTargetPlayer = 0.25f;
        arrowManager.maxChanceToTargetPlayer = 0.75f;
        arrowManager.minFireDelayRange = new Vector2(0.2f, 0.5f);
        arrowManager.maxFireDelayRange = new Vector2(1f, 2f);
        arrowManager.scoreForMinDelay = 100;

        // Program's Describe and Press decide which screen is showing from the active flags of the
        // panels made under this canvas.
        var canvas = Make("Canvas");
        var menus = canvas.AddComponent<UIMenuManager>();
        menus.gameOverAudio = canvas.AddComponent<AudioSource>();
        // The main menu is made with Make and starts active. Panel creates the tutorial, HUD and
        // game-over screens inactive, so they start hidden.
        menus.mainMenu = Make("MainMenu", canvas).AddComponent<UIMainMenu>();
        menus.pregameTutorial = Panel<UIPregameTutorial>(canvas, "Tutorial");
        var hud = menus.inGameHud = Panel<UIInGameHud>(canvas, "Hud");
        hud.score = Label(hud.gameObject, "Score", "0");
        // The feast prompt starts hidden. UIInGameHud.BeginFeast and EndFeast toggle it, and
        // Describe appends FEAST! while it is active.
        hud.feastPrompt = Make("FeastPrompt", hud.gameObject);
        hud.feastPrompt.SetActive(false);
        var gameOver = menus.gameOver = Panel<UIGameOver>(canvas, "GameOver");
        gameOver.score = Label(gameOver.gameObject, "Score", "");
        gameOver.highScore = Label(gameOver.gameObject, "HighScore", "");
        Make("CloseButton", canvas).AddComponent<UICloseButton>();
    }

    /// <summary>
    /// Builds the body that comes apart as a prefab. Hips and right arm are RagdollSectionParented
    /// sections with their own Rigidbody stored on them. Head and left arm are RagdollSectionJoint
    /// sections held to the hips by a FixedJoint, and each has a separate mesh object under the
    /// root.
    /// </summary>
    static Ragdoll BuildRagdoll() {
        var root = Make("Ragdoll");
        var ragdoll = root.AddComponent<Ragdoll>();
        ragdoll.shakeParticle = root.AddComponent<ParticleSystem>();
        ragdoll.shakesForDismemberment = 5;
        var hips = Section<RagdollSectionParented>(root, "Hips", 0f, 1f);
        var head = Section<RagdollSectionJoint>(hips.gameObject, "Head", 0f, 0.8f);
        var leftArm = Section<RagdollSectionJoint>(hips.gameObject, "LeftArm", -0.3f, 0.5f);
        var rightArm = Section<RagdollSectionParented>(hips.gameObject, "RightArm", 0.3f, 0.5f);
        // hips.attachedRigidbody is non-null here only because Section stores the body for the
        // parented kind.
        ragdoll.attachPoint = hips.attachedRigidbody;
        // Only the joint sections get a joint and a mesh transform. The mesh is made under the
        // root rather than under the section; Head gives HeadMesh, for example.
        foreach (var section in new[] { head, leftArm }) {
            section.attachedJoint = section.gameObject.AddComponent<FixedJoint>();
            section.attachedJoint.connectedBody = hips.attachedRigidbody;
            section.attachedTransform = Make(section.name + "Mesh", root).transform;
        }
        // sections lists all four parts. dismembermentSections leaves out the hips, so
        // Program.Torn can count at most three parts.
        ragdoll.sections = new RagdollSection[] { hips, head, leftArm, rightArm };
        ragdoll.dismembermentSections = new RagdollSection[] { leftArm, rightArm, head };
        // Called last so that the whole tree, mesh objects included, leaves the scene in one go.
        Host.Prefab(root);
        return ragdoll;
    }

    /// <summary>
    /// Makes a section at the given local offset with itself as its only joint, a blood
    /// ParticleSystem and a Rigidbody. The body is stored on the section only for the parented
    /// kind; BuildRagdoll wires the joint kind itself.
    /// </summary>
    static T Section<T>(GameObject parent, string name, float x, float y) where T : RagdollSection, new() {
        var go = Make(name, parent, x, y);
        var section = go.AddComponent<T>();
        section.joints = new[] { go.transform };
        section.bloodEffect = go.AddComponent<ParticleSystem>();
        var body = go.AddComponent<Rigidbody>();
        if (section is RagdollSectionParented parented)
            parented.attachedRigidbody = body;
        return section;
    }

    static T Panel<T>(GameObject canvas, string name) where T : Component, new() {
        var panel = Make(name, canvas);
        panel.SetActive(false);
        return panel.AddComponent<T>();
    }

    static Text Label(GameObject parent, string name, string text) {
        var label = Make(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    static string Clip(Animation animation, string name, float length) {
        animation.AddState(name, length);
        return name;
    }

    /// <summary>
    /// The new object sits at local (x, y, 0) under its parent, or at the root when parent is null;
    /// the defaults put it at the origin.
    /// </summary>
    static GameObject Make(string name, GameObject parent = null, float x = 0f, float y = 0f) {
        var go = new GameObject(name);
        if (parent != null)
            go.transform.parent = parent.transform;
        go.transform.localPosition = new Vector3(x, y, 0f);
        return go;
    }
}
