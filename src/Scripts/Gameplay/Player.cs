/*
 * Models the player as a body covering length consecutive steps with its front at step, moving one
 * step per call under separate forward and backward cooldowns. A forward move from the
 * second-to-last step or beyond starts a feast on the enemy instead, and after that Feast scores
 * repeatedly until the player steps back or is hit. GameManager supplies step positions and
 * receives score and feast events, PlayerAnimation plays the matching visuals, and ArrowManager
 * asks Intersects whether an arrow's step is covered.
 */
using UnityEngine;
using System.Collections;

public class Player : MonoBehaviour {
    public PlayerAnimation playerAnimation;
    public Rigidbody enemyAttachment;
    public float moveForwardCooldown;
    public float moveBackwardCooldown;
    public float feastCooldown;
    public float height;
    public int length;

    public int step {
        get;
        protected set;
    }

    public bool feasting {
        get;
        protected set;
    }
    
    /// <summary>
    /// step is the front cell and back is length - 1 cells behind it; e.g. step 5 with length 3
    /// covers steps 3–5.
    /// </summary>
    public int front {
        get {
            return step;
        }
    }

    public int back {
        get {
            return step + 1 - length;
        }
    }
    
    public bool running { get; protected set; }

    protected Transform _transform;
    protected Ragdoll _feastingRagdoll;
    protected float _nextMoveForwardTime;
    protected float _nextMoveBackTime;

    protected void Awake() {
        _transform = transform;
    }

    protected void Start() {
        SnapToStart();
    }

    /// <summary>
    /// Cooldowns only tick while PLAYING.
    /// </summary>
    protected void Update() {
        if (GameManager.instance.gameState != GameState.PLAYING)
            return;
        if (_nextMoveBackTime > 0f)
            _nextMoveBackTime -= Time.deltaTime;
        if (_nextMoveForwardTime > 0f)
            _nextMoveForwardTime -= Time.deltaTime;
    }

    public bool Intersects(int intersectionStep) {
        return intersectionStep <= step && intersectionStep >= back;
    }

    public bool WouldIntersect(int playerStep, int intersectionStep) {
        return intersectionStep <= playerStep && intersectionStep >= playerStep + 1 - length;
    }

    public float TimeToDodge(int playerStep, int intersectionStep) {
        return 0f;
    }

    /// <summary>
    /// Time to shift the whole body off a step at the slower cooldown; e.g. length 3 with cooldowns
    /// 0.2 and 0.3 gives 0.9 s.
    /// </summary>
    public float MaximumDodgeTime() {
        return length * Mathf.Max(moveForwardCooldown, moveBackwardCooldown);
    }

    public void SnapToStart() {
        _nextMoveForwardTime = 0f;
        _nextMoveBackTime = 0f;
        // Puts back at step 0.
        step = length - 1;
        UpdatePosition();
    }

    public void MoveForward() {
        if (_nextMoveForwardTime > 0f)
            return;
        // From steps - 2 onward the move becomes a feast, and step still increments; e.g. with 10
        // steps, a move from step 8 starts feasting and ends at 9.
        if (step >= GameManager.instance.steps - 2)
            BeginFeast();
        else
            playerAnimation.MoveForward(GameManager.instance.stepDistance, moveForwardCooldown);
        _nextMoveForwardTime = moveForwardCooldown;
        // Clearing the opposite cooldown lets a change of direction happen at once.
        _nextMoveBackTime = 0f;
        step++;
        UpdatePosition();
    }

    public void MoveBackward() {
        if (_nextMoveBackTime > 0f)
            return;
        // back can't go below step 0.
        if (back <= 0)
            return;
        feasting = false;
        // Stepping back ends a feast: the enemy reappears and the held ragdoll is released.
        if (_feastingRagdoll != null) {
            GameManager.instance.FinishPlayerFeast();
            _feastingRagdoll.Drop();
            _feastingRagdoll = null;
        }
        _nextMoveForwardTime = 0f;
        _nextMoveBackTime = moveBackwardCooldown;
        step--;
        playerAnimation.MoveBackward(-GameManager.instance.stepDistance, moveBackwardCooldown);
        UpdatePosition();
    }

    public void BeginFeast() {
        _nextMoveForwardTime = moveForwardCooldown;
        feasting = true;
        GameManager.instance.BeginPlayerFeast();
        playerAnimation.BeginFeast(GameManager.instance.stepDistance, moveForwardCooldown);
        StartCoroutine(DelayedPlayerKill());
    }

    public void Feast() {
        _nextMoveForwardTime = feastCooldown;
        GameManager.instance.PlayerFeast();
        playerAnimation.Feast(feastCooldown);
        if (_feastingRagdoll != null)
            _feastingRagdoll.Shake();
    }

    public void Run() {
        running = true;
        feasting = false;
        playerAnimation.Run();
        if (_feastingRagdoll != null) {
            GameManager.instance.FinishPlayerFeast();
            _feastingRagdoll.Drop();
            _feastingRagdoll = null;
        }
    }

    public void UpdatePosition() {
        _transform.position = new Vector3(GameManager.instance.GetStepHorizontalPosition(step), 0f, 0f);
    }

    /// <summary>
    /// Short delay before the enemy becomes a ragdoll attached to enemyAttachment; Feast shakes it
    /// and MoveBackward or Run drops it.
    /// </summary>
    public IEnumerator DelayedPlayerKill() {
        yield return new WaitForSeconds(0.05f);
        _feastingRagdoll = GameManager.instance.enemy.Kill(enemyAttachment);
    }
}
