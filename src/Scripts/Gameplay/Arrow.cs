/*
 * Runs the arrow-dodging loop. ArrowManager keeps a pool of Arrow objects and fires them in
 * volleys at steps chosen through GameManager. Each frame it checks whether an arrow reaching its
 * target step lands on the Player. GameManager is the shared singleton that maps steps to world
 * positions, holds state and score, and ends the game on a hit. Arrows follow a parabola computed
 * from their elapsed flight time rather than by physics. Enemy plays the shooter and its ragdoll,
 * and AutoMauler drives the Player forward or feasting every frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// An arrow whose position is a function of elapsed time: Fire sets the target step and flight
/// parameters, then UpdatePosition advances the clock each frame and places the transform on the
/// curve.
/// </summary>
public class Arrow : MonoBehaviour
{
    /// <summary>
    /// Created once in Awake and reused, so ArrowManager can move the arrow between its active and
    /// inactive lists without allocating new nodes.
    /// </summary>
    public LinkedListNode<Arrow> node { get; protected set; }
    public int step { get; protected set; }

    public float flightTime { get; protected set; }
    public float startHeight { get; protected set; }
    public float gravity { get; protected set; }

    protected Transform _transform;
    /// <summary>
    /// Seconds since Fire; reset there and clamped by timeToFloor in UpdatePosition.
    /// </summary>
    protected float _currentFlightTime;

    protected void Awake() {
        _transform = transform;
        node = new LinkedListNode<Arrow>(this);
    }

    public Vector3 startPosition {
        get {
            // Arrows aimed at the right half of the track start from the left edge and the rest
            // from the right edge; e.g. with 10 steps, step 6 > 5 starts at playAreaStart while
            // step 5 starts at playAreaEnd.
            return new Vector3(step > GameManager.instance.steps * 0.5f ? GameManager.instance.playAreaStart : GameManager.instance.playAreaEnd, startHeight, 0f);
        }
    }

    public Vector3 endPosition {
        get {
            // Aim point is the centre of the target step at the player's height, which the curve
            // reaches exactly at flightTime.
            return new Vector3(GameManager.instance.GetStepHorizontalPosition(step), GameManager.instance.player.height, 0f);
        }
    }

    public Vector3 startVelocity {
        get {
            // Horizontal speed covers the distance in flightTime; vertical speed solves endY =
            // startY + vy·T + ½·g·T² for vy, so the curve passes through endPosition at T.
            return new Vector3((endPosition.x - startPosition.x) / flightTime, (endPosition.y - startPosition.y - 0.5f * gravity * flightTime * flightTime) / flightTime, 0f);
        }
    }
    
    public Vector3 currentPosition {
        get {
            // x moves linearly and y follows the same parabola used for startVelocity, so at
            // _currentFlightTime == flightTime this equals endPosition; after that the arrow
            // carries on past the target.
            return new Vector3(startPosition.x + (endPosition.x - startPosition.x) * (_currentFlightTime / flightTime), startPosition.y + startVelocity.y * _currentFlightTime + 0.5f * gravity * _currentFlightTime * _currentFlightTime, 0f);
        }
    }

    public Vector3 currentVelocity {
        get {
            // Derivative of currentPosition, used only to orient the arrow along its path.
            return new Vector3((endPosition.x - startPosition.x) / flightTime, startVelocity.y + gravity * _currentFlightTime, 0f);
        }
    }

    public float timeToFloor {
        get {
            // Coefficients of ½g·t² + vy·t + (startY + 0.5) = 0, i.e. the time the parabola
            // reaches y = -0.5; which root comes back is decided by
            // PolynomialUtils.SolveQuadratic.
            return PolynomialUtils.SolveQuadratic(0.5f * gravity, startVelocity.y, startPosition.y + 0.5f); 
        }
    }

    /// <summary>
    /// Rewinds the arrow to time zero on a new path; every position property is recomputed from
    /// these fields, so they are set before the transform is placed.
    /// </summary>
    public void Fire(int step, float flightTime, float startHeight, float gravity) {
        this.step = step;
        this.flightTime = flightTime;
        this.startHeight = startHeight;
        this.gravity = gravity;
        _currentFlightTime = 0f;
        _transform.position = startPosition;
        // Turns the transform's x axis along the launch velocity.
        _transform.right = startVelocity.normalized;
    }

    public bool UpdatePosition() {
        // Clamping at timeToFloor freezes the arrow where it meets the floor; it stays there until
        // the pool recycles it.
        float t = Mathf.Min(_currentFlightTime + Time.deltaTime, timeToFloor);
        bool intersects = false;
        // True only on the single frame that steps across flightTime, so each arrow is tested
        // against the player once; e.g. flightTime 1 with times 0.98 then 1.01 gives one check.
        if (t > flightTime && _currentFlightTime < flightTime)
            intersects = true;
        _currentFlightTime = t;
        _transform.position = currentPosition;
        _transform.right = currentVelocity.normalized;
        return intersects;
    }
}

public struct MoveState {
    public int step;
    public float time;
    public bool dead;

    public MoveState(int step, float time, bool dead) {
        this.step = step;
        this.time = time;
        this.dead = dead;
    }
}

/// <summary>
/// Owns the arrow pool and the firing schedule: fires volleys on a cooldown while playing and
/// checks every active arrow for a hit each frame.
/// </summary>
public class ArrowManager : MonoBehaviour {
    public Arrow arrowPrefab;
    public float arrowTime;
    public float arrowGravity;
    public float arrowStartRange;
    public float minChanceToTargetPlayer;
    public float maxChanceToTargetPlayer;
    /// <summary>
    /// x and y are the low and high bounds of a random extra delay; rising score blends from
    /// maxFireDelayRange toward minFireDelayRange.
    /// </summary>
    public Vector2 minFireDelayRange;
    public Vector2 maxFireDelayRange;
    /// <summary>
    /// Score at which both the delay range and the chance to target the player reach their min and
    /// max ends respectively.
    /// </summary>
    public int scoreForMinDelay;

    protected LinkedList<Arrow> _activeArrows;
    protected LinkedList<Arrow> _inactiveArrows;
    protected float _minArrowSpawnTime;
    /// <summary>
    /// Counts down each frame; it starts at zero, so the first volley fires on the first playing
    /// frame.
    /// </summary>
    protected float _arrowSpawnCooldown;


    protected void Start() {
        _activeArrows = new LinkedList<Arrow>();
        _inactiveArrows = new LinkedList<Arrow>();
        // Fifteen pooled arrows; once all are active, further shots take over the oldest active
        // one.
        for (int i = 0; i < 15; ++i) {
            var arrow = Instantiate<Arrow>(arrowPrefab);
            arrow.gameObject.SetActive(false);
            _inactiveArrows.AddLast(arrow.node);
        }
        // Floor on the gap between volleys: the time the player needs to shift its whole length at
        // the slower cooldown.
        _minArrowSpawnTime = GameManager.instance.player.MaximumDodgeTime();
    }

    protected void Update() {
        _arrowSpawnCooldown -= Time.deltaTime;
        if (_arrowSpawnCooldown < 0f && GameManager.instance.gameState == GameState.PLAYING) {
            int nextArrowStep = GetNextArrowStep();
            // Random.Range with int bounds excludes the upper bound, so count is 0–2 and the loop
            // fires one to three arrows on consecutive steps.
            int count = Random.Range(0, 3);
            for (int i = 0; i <= count; ++i) {
                int step = nextArrowStep + i;
                // The volley is cut short at the far end of the track.
                if (step >= GameManager.instance.steps)
                    break;
                // The third arrow is skipped when its step equals steps - player.length.
                if (i == 2 && step == GameManager.instance.steps - GameManager.instance.player.length)
                    break;
                Arrow arrow;
                if (_inactiveArrows.Count > 0) {
                    var n = _inactiveArrows.First;
                    _inactiveArrows.RemoveFirst();
                    _activeArrows.AddLast(n);
                    arrow = n.Value;
                    arrow.gameObject.SetActive(true);
                }
                else {
                    // With the pool empty, the oldest active arrow (the list head) is taken over
                    // mid-flight and moved to the tail.
                    var n = _activeArrows.First;
                    _activeArrows.RemoveFirst();
                    _activeArrows.AddLast(n);
                    arrow = n.Value;
                }
                arrow.Fire(step, arrowTime, ArrowStartHeight(step), arrowGravity);
            }
            // Vector2.Lerp clamps t to 0–1, so past scoreForMinDelay the range stays at
            // minFireDelayRange; e.g. score 25 of 50 gives the midpoint of the two ranges.
            var fireDelayRange = Vector2.Lerp(maxFireDelayRange, minFireDelayRange, (float)GameManager.instance.playerScore / scoreForMinDelay);
            _arrowSpawnCooldown = _minArrowSpawnTime + Random.Range(fireDelayRange.x, fireDelayRange.y);
        }
        // Active arrows keep flying after game over, but a hit only counts while the game is not
        // over.
        var node = _activeArrows.First;
        bool gameOver = GameManager.instance.gameState == GameState.OVER;
        while (node != null) {
            Arrow arrow = node.Value;
            // UpdatePosition comes first in the && chain, so every arrow moves every frame
            // whatever the other conditions give.
            if (arrow.UpdatePosition() && GameManager.instance.player.Intersects(arrow.step) && !gameOver) {
                GameManager.instance.PlayerHit();
                // Next is read before Remove because a removed node no longer links to the rest of
                // the list.
                node = node.Next;
                _activeArrows.Remove(arrow.node);
                _inactiveArrows.AddLast(arrow.node);
                // The arrow returns to the pool at once but stays visible for 0.1 s so the hit can
                // be seen.
                StartCoroutine(DelayedDeactivate(arrow.gameObject));
            }
            else {
                node = node.Next;
            }
        }
    }

    protected float ArrowStartHeight(int step) {
        // Lerp with t = 0 returns its first argument, so every arrow starts at player.height +
        // arrowStartRange whatever the step.
        return Mathf.Lerp(GameManager.instance.player.height + arrowStartRange, GameManager.instance.player.height + 3f, 0f);
    }

    protected int GetNextArrowStep() {
        float chanceToTargetPlayer = Mathf.Lerp(minChanceToTargetPlayer, maxChanceToTargetPlayer, (float)GameManager.instance.playerScore / scoreForMinDelay);
        // Casting 1/chance to int turns it into a one-in-N roll; e.g. chance 0.25 gives
        // Random.Range(0, 4), and one of its four outcomes targets the player's occupied steps.
        if (Random.Range(0, (int)(1f / chanceToTargetPlayer)) == 0)
            return GameManager.instance.GetRandomPlayerStep();
        else
            return GameManager.instance.GetRandomStep();
    }

    protected IEnumerator DelayedDeactivate(GameObject go) {
        yield return new WaitForSeconds(0.1f);
        go.SetActive(false);
    }
}

/// <summary>
/// Plays the player automatically: each frame it feasts while feasting and otherwise steps forward,
/// leaving the pacing to Player's cooldowns.
/// </summary>
[RequireComponent(typeof(Player))]
public class AutoMauler : MonoBehaviour {
    protected Player _player;

    protected void Awake() {
        _player = GetComponent<Player>();
    }

    protected void Update() {
        if (_player.feasting) {
            _player.Feast();
        }
        else {
            _player.MoveForward();
        }
    }
}

/// <summary>
/// Shooter at the far end of the track: fires visual arrows with recoil while playing, swaps itself
/// for a ragdoll when killed, and walks back in on Reappear.
/// </summary>
public class Enemy : MonoBehaviour {
    public Animator animator;
    public Ragdoll ragdollPrefab;
    public AudioSource scream;
    public Transform arrowPrefab;

    public bool walking { get; protected set; }

    public Transform weapon;
    public Transform weaponArrowPosition;
    public Transform rightHandAnchor;
    public Transform leftHandAnchor;

    protected Transform _transform;
    protected Quaternion _defaultRotation;
    /// <summary>
    /// Every child transform keyed by name and handed to the ragdoll in Kill; Dictionary.Add throws
    /// if two children share a name.
    /// </summary>
    protected Dictionary<string, Transform> _joints;
    protected Vector3 _weaponInitialPosition;
    /// <summary>
    /// Seconds until the next shot; reset to 1.5 after each shot and on Reappear.
    /// </summary>
    protected float _weaponFiringTime;
    protected float _weaponRecoilTime;
    protected Ragdoll _currentRagdoll;

    protected void Awake() {
        _transform = transform;
        _joints = new Dictionary<string, Transform>();
        foreach (Transform t in GetComponentsInChildren<Transform>())
            _joints.Add(t.name, t);
        _weaponFiringTime = 1.5f;
        _weaponInitialPosition = weapon.localPosition;
        _defaultRotation = _transform.rotation;
    }

    /// <summary>
    /// Pins both hands fully to their anchors and turns the head toward the player, keeping the
    /// look target at least 4 units to the enemy's left; e.g. enemy at x 5, player at x 3 looks at
    /// x 1.
    /// </summary>
    protected void OnAnimatorIK() {
        animator.SetIKPosition(AvatarIKGoal.RightHand, rightHandAnchor.position);
        animator.SetIKPosition(AvatarIKGoal.LeftHand, leftHandAnchor.position);
        animator.SetIKRotation(AvatarIKGoal.RightHand, rightHandAnchor.rotation);
        animator.SetIKRotation(AvatarIKGoal.LeftHand, leftHandAnchor.rotation);
        animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 1f);
        animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 1f);
        animator.SetIKRotationWeight(AvatarIKGoal.RightHand, 1f);
        animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 1f);
        Vector3 lookPosition = GameManager.instance.player.transform.position;
        if (_transform.position.x - lookPosition.x < 4f)
            lookPosition.x = _transform.position.x - 4f;
        animator.SetLookAtPosition(lookPosition);
        animator.SetLookAtWeight(1f);
    }

    protected void Update() {
        if (GameManager.instance.gameState != GameState.PLAYING)
            return;
        _weaponFiringTime -= Time.deltaTime;
        if (_weaponFiringTime < 0f) {
            _weaponFiringTime = 1.5f;
            _weaponRecoilTime = 0.2f;
            // A shot pulls the weapon back 0.15 along local x; it snaps home once the 0.2 s recoil
            // time runs out.
            weapon.localPosition = _weaponInitialPosition + new Vector3(-0.15f, 0f, 0f);
            // Visual arrow spawned at the weapon; ArrowManager does not track it and Enemy keeps
            // no reference to it.
            var newArrow = Instantiate<Transform>(arrowPrefab);
            newArrow.position = weaponArrowPosition.position;
        }
        else {
            // Recoil only counts down on frames without a shot.
            _weaponRecoilTime -= Time.deltaTime;
        }
        if (_weaponRecoilTime < 0f) {
            weapon.localPosition = _weaponInitialPosition;
        }
    }

    public Ragdoll Kill(Rigidbody attachment) {
        // The live enemy is hidden and replaced by a fresh ragdoll; an earlier ragdoll is
        // destroyed first so at most one is kept.
        gameObject.SetActive(false);
        if (_currentRagdoll != null)
            Destroy(_currentRagdoll.gameObject);
        _currentRagdoll = Instantiate<Ragdoll>(ragdollPrefab);
        _currentRagdoll.Activate(_joints, attachment);
        scream.Play();
        return _currentRagdoll;
    }

    public void Reappear(Vector3 position) {
        gameObject.SetActive(true);
        // Starts 3 units further right and walks in to position through DoWalk.
        _transform.position = position + new Vector3(3f, 0f, 0f);
        _weaponFiringTime = 1.5f;
        animator.Play("Move");
        walking = true;
        StartCoroutine(DoWalk(position));
    }

    /// <summary>
    /// Moves in a straight line to target over 0.3 s facing -x, then restores the rotation captured
    /// in Awake; walking stays true for that span.
    /// </summary>
    protected IEnumerator DoWalk(Vector3 target) {
        Vector3 start = _transform.position;
        const float duration = 0.3f;
        float time = 0f;
        _transform.forward = -Vector3.right;
        while (time < duration) {
            time += Time.deltaTime;
            _transform.position = Vector3.Lerp(start, target, time / duration);
            yield return null;
        }
        _transform.position = target;
        _transform.rotation = _defaultRotation;
        walking = false;
    }
}

/// <summary>
/// Scene singleton holding the track layout, game state, score, events and audio; other scripts
/// reach it through instance.
/// </summary>
public class GameManager : MonoBehaviour {
    public static GameManager instance { get; protected set; }
    public GameState gameState { get; protected set; }
    public int playerScore { get; protected set; }
    public int dentistsKilled { get; protected set; }

    public Camera gameCamera;
    public Player player;
    public Enemy enemy;
    public Transform background;
    public AudioSource musicSource;
    public AudioClip menuMusicClip;
    public AudioClip gameMusicClip;
    public AudioSource lionRawr;
    public AudioSource lionHit;
    public AudioSource lionRun;

    public int steps;
    public float stepDistance;
    public Vector3 enemyOffset;

    public event System.Action onGameOver;
    public event System.Action onPlayerBeginFeast;
    public event System.Action onPlayerEndFeast;
    public event System.Action onScoreChanged;

    public float playAreaWidth {
        get {
            return steps * stepDistance;
        }
    }

    /// <summary>
    /// The track is centred on x = 0, running from minus half to plus half of steps × stepDistance.
    /// </summary>
    public float playAreaStart {
        get {
            return steps * stepDistance * -0.5f;
        }
    }
    
    public float playAreaEnd {
        get {
            return steps * stepDistance * 0.5f;
        }
    }

    public float playAreaTop {
        get {
            return gameCamera.orthographicSize * 2f;
        }
    }

    protected void Awake() {
        // A second copy destroys its whole GameObject, leaving the first instance in charge.
        if (instance != null) {
            Destroy(gameObject);
            return;
        }
        instance = this;
        CecilsRevengeAds.Initialize();
        CecilsRevengeLeaderboards.Initialize();
        CecilsRevengeProgress.Initialize();
        Time.timeScale = 1f;
        // Camera distance makes half the track plus a one-unit margin fill half the view width,
        // taking the horizontal angle as field of view × aspect; e.g. width 10 gives z = -6 /
        // tan(half that angle).
        Vector3 cameraPosition = new Vector3(0.5f, player.height + 1.25f, -((playAreaWidth + 2f) * 0.5f) / Mathf.Tan(gameCamera.fieldOfView * gameCamera.aspect * 0.5f * Mathf.Deg2Rad));
        gameCamera.transform.position = cameraPosition;
        // At distance 100 the visible half-width is 100·tan(half-angle), so scaling by 200·tan
        // makes the background span the view.
        float backgroundSize = Mathf.Tan(gameCamera.fieldOfView * 0.5f * gameCamera.aspect * Mathf.Deg2Rad) * 200f;
        background.localPosition = new Vector3(0f, 0f, 100f);
        background.localScale = new Vector3(backgroundSize, backgroundSize, backgroundSize);
        // Play starts in WAITING with the enemy hidden; StartGame switches to PLAYING and brings
        // the enemy in.
        gameState = GameState.WAITING;
        enemy.gameObject.SetActive(false);
    }

    protected void OnDestroy() {
        if (instance != this)
            return;
        instance = null;
    }

    public void PreStartGame() {
        musicSource.clip = gameMusicClip;
        musicSource.time = 0f;
        musicSource.Play();
    }

    public void StartGame() {
        gameState = GameState.PLAYING;
        enemy.Reappear(new Vector3(GetStepHorizontalPosition(steps - 1), 0f, 0f) + enemyOffset);
        lionRawr.Play();
    }

    public float GetStepHorizontalPosition(int step) {
        // Centre of the step's cell; e.g. 10 steps of 1 unit put step 0 at -4.5 and step 9 at 4.5.
        return playAreaStart + step * stepDistance + stepDistance * 0.5f;
    }

    public int GetRandomStep() {
        return Random.Range(0, steps);
    }

    public int GetRandomPlayerStep() {
        // The int upper bound is exclusive, hence front + 1, so every step the body covers can be
        // drawn.
        return Random.Range(player.back, player.front + 1);
    }

    public void PlayerFeast() {
        playerScore++;
        if (onScoreChanged != null)
            onScoreChanged();
    }

    public void BeginPlayerFeast() {
        dentistsKilled++;
        if (onPlayerBeginFeast != null)
            onPlayerBeginFeast();
    }

    public void FinishPlayerFeast() {
        enemy.Reappear(new Vector3(GetStepHorizontalPosition(steps - 1), 0f, 0f) + enemyOffset);
        if (onPlayerEndFeast != null)
            onPlayerEndFeast();
    }

    /// <summary>
    /// Takes effect once: the OVER check turns later hits into no-ops. It reports the final score,
    /// starts the effects and slow motion, then notifies listeners.
    /// </summary>
    public void PlayerHit() {
        if (gameState == GameState.OVER)
            return;
        lionHit.Play();
        lionRun.Play();
        musicSource.Stop();
        player.Run();
        ScreenFlash.instance.Flash(0.05f);
        ScreenShake.instance.Shake(0.1f, new Vector2(2f, 2f));
        gameState = GameState.OVER;
        CecilsRevengeLeaderboards.FinishGame(playerScore, dentistsKilled);
        CecilsRevengeProgress.FinishGame(playerScore);
        StartCoroutine(KillPause());
        if (onGameOver != null)
            onGameOver();
    }

    public void Retry() {
        CecilsRevengeAds.OnFinishGame();
        StartCoroutine(DelayedRetry());
    }

    protected IEnumerator DelayedRetry() {
        // Waits five frames before reloading the Game scene.
        for (int i = 0; i < 5; ++i)
            yield return null;
        Application.LoadLevel("Game");
    }

    protected IEnumerator KillPause() {
        // Slow motion at 5% speed for one real second, timed with realtimeSinceStartup because
        // scaled time barely advances.
        Time.timeScale = 0.05f;
        float target = Time.realtimeSinceStartup + 1f;
        while (target > Time.realtimeSinceStartup)
            yield return null;
        Time.timeScale = 1f;
    }
}
