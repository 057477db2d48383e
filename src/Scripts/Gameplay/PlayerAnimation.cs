/*
 * Animates the player's model. The Player's root jumps straight to each new step, so this
 * component sets its own local position back by the move distance and lerps it home while step
 * clips play, timed to the move. Steps alternate between a single clip and a two-part clip pair,
 * chained by coroutines. DoMove and Run call StopAllCoroutines first, so a new move or a hit
 * cancels pending clip chains and lerps. Run ends the sequence by detaching the model, playing the
 * hit, turning, running off and hiding.
 */
using System.Collections;
using UnityEngine;

public class PlayerAnimation : MonoBehaviour {
    public Animation animationController;
    public string idleAnimation;
    public string attackAnimation;
    public string feastAnimation;
    public string stepAnimation0;
    public string stepAnimation1_0;
    public string stepAnimation1_1;
    public string hitAnimation;
    public string runAnimation;

    protected Transform _transform;
    protected Vector3 _defaultLocalPosition;
    protected bool _step0;

    protected void Awake() {
        _transform = transform;
        _defaultLocalPosition = _transform.localPosition;
    }

    public void MoveForward(float moveDistance, float moveTime) {
        DoMove(moveDistance, moveTime, 1f);
    }

    public void MoveBackward(float moveDistance, float moveTime) {
        DoMove(moveDistance, moveTime, -1f);
    }

    public void BeginFeast(float moveDistance, float moveTime) {
        // Speed = length / moveTime makes the attack last exactly moveTime, and idle is queued
        // after it.
        animationController[attackAnimation].speed = animationController[attackAnimation].length / moveTime;
        animationController.Play(attackAnimation, PlayMode.StopAll);
        animationController.PlayQueued(idleAnimation, QueueMode.CompleteOthers, PlayMode.StopAll);
        // The model starts one step behind its resting place and lerps forward, matching the
        // root's jump.
        _transform.localPosition = _defaultLocalPosition - new Vector3(moveDistance, 0f, 0f);
        StartCoroutine(DoLerp(_transform.localPosition, _defaultLocalPosition, moveTime));
    }

    public void Feast(float duration) {
        animationController[feastAnimation].speed = animationController[feastAnimation].length / duration;
        animationController.Play(feastAnimation, PlayMode.StopAll);
        animationController.PlayQueued(idleAnimation, QueueMode.CompleteOthers, PlayMode.StopAll);
    }

    public void Run() {
        StopAllCoroutines();
        // Detaching lets the model run off independently of the player's transform.
        _transform.parent = null;
        animationController[hitAnimation].speed = 2f;
        animationController.Play(hitAnimation, PlayMode.StopAll);
        StartCoroutine(DoHit());
    }

    protected void DoMove(float moveDistance, float moveTime, float speedModifier) {
        StopAllCoroutines();
        // Offset by the move distance plus whatever offset an interrupted lerp had left, so quick
        // successive moves don't snap.
        _transform.localPosition = _defaultLocalPosition - new Vector3(moveDistance, 0f, 0f) + (_transform.localPosition - _defaultLocalPosition);
        // _step0 flips every move, alternating the single-clip step with the two-part one.
        if (_step0) {
            animationController[stepAnimation0].speed = animationController[stepAnimation0].length / moveTime * speedModifier;
            // A negative speed plays backwards, so a backward step starts from the clip's end.
            animationController[stepAnimation0].normalizedTime = speedModifier > 0f ? 0 : 1;
            animationController.Play(stepAnimation0, PlayMode.StopAll);
            StartCoroutine(DelayedIdle(stepAnimation0));
        }
        else {
            // Both halves together last moveTime; e.g. halves of 0.4 s and 0.6 s with moveTime 0.5
            // give speed 2, negative for backward moves.
            float speed = (animationController[stepAnimation1_0].length + animationController[stepAnimation1_1].length) / moveTime * speedModifier;
            if (speed > 0f) {
                animationController[stepAnimation1_0].speed = speed;
                animationController[stepAnimation1_0].normalizedTime = 0f;
                animationController.Play(stepAnimation1_0, PlayMode.StopAll);
                // Forward plays the first half then the second; backward plays the second half
                // reversed, then the first.
                StartCoroutine(DelayedStepAnimation(speed));
            }
            else {
                animationController[stepAnimation1_1].speed = speed;
                animationController[stepAnimation1_1].normalizedTime = 1f;
                animationController.Play(stepAnimation1_1, PlayMode.StopAll);
                StartCoroutine(DelayedBackwardsStepAnimation(speed));
            }
        }
        _step0 = !_step0;
        StartCoroutine(DoLerp(_transform.localPosition, _defaultLocalPosition, moveTime));
    }

    protected IEnumerator DoLerp(Vector3 start, Vector3 end, float time) {
        float t = 0f;
        // Yields before the first update, so the offset position shows for one frame; the final
        // assignment lands exactly on end.
        while (t < time) {
            yield return null;
            t += Time.deltaTime;
            _transform.localPosition = Vector3.Lerp(start, end, t / time);
        }
        _transform.localPosition = end;
    }

    protected IEnumerator DelayedStepAnimation(float speed) {
        while (animationController.IsPlaying(stepAnimation1_0))
            yield return null;
        animationController[stepAnimation1_1].speed = speed;
        animationController[stepAnimation1_1].normalizedTime = 0f;
        animationController.Play(stepAnimation1_1, PlayMode.StopAll);
        StartCoroutine(DelayedIdle(stepAnimation1_1));
    }

    protected IEnumerator DelayedBackwardsStepAnimation(float speed) {
        while (animationController.IsPlaying(stepAnimation1_1))
            yield return null;
        animationController[stepAnimation1_0].speed = speed;
        animationController[stepAnimation1_0].normalizedTime = 1f;
        animationController.Play(stepAnimation1_0, PlayMode.StopAll);
        StartCoroutine(DelayedIdle(stepAnimation1_0));
    }

    protected IEnumerator DelayedIdle(string animationName) {
        while (animationController.IsPlaying(animationName))
            yield return null;
        animationController.Play(idleAnimation, PlayMode.StopAll);
    }

    protected IEnumerator DoHit() {
        const float slerpTime = 0.25f;
        float time = 0f;
        while (animationController.IsPlaying(hitAnimation)) {
            time += Time.deltaTime;
            // Turns from facing +x to +z over 0.25 s; Slerp clamps after that while the hit clip
            // finishes.
            _transform.forward = Vector3.Slerp(Vector3.right, Vector3.forward, time / slerpTime);
            yield return null;
        }
        animationController.Play(runAnimation, PlayMode.StopAll);
        StartCoroutine(DoRun());
    }

    protected IEnumerator DoRun() {
        float t = 0f;
        while (t < 0.5f) {
            // Moves 10 units/s along world +z for half a second, then hides the model.
            _transform.position += new Vector3(0f, 0f, 10f * Time.deltaTime);
            t += Time.deltaTime;
            yield return null;
        }
        gameObject.SetActive(false);
    }
}

[RequireComponent(typeof(Player))]
public class PlayerTouchController : MonoBehaviour {
    protected Player _player;

    protected void Awake() {
        _player = GetComponent<Player>();
    }

    protected void Update() {
        if (GameManager.instance.gameState != GameState.PLAYING)
            return;
        if (Input.touchCount == 0)
            return;
        if (HoldingBackward()) {
            _player.MoveBackward();
        }
        else if (_player.feasting) {
            if (PressedForward())
                _player.Feast();
        }
        else if (HoldingForward()) {
            _player.MoveForward();
        }
    }

    protected bool PressedForward() {
        return (Input.touches[0].phase == TouchPhase.Began && Input.touches[0].position.x > Screen.width * 0.5f);
    }

    protected bool PressedBackward() {
        return (Input.touches[0].phase == TouchPhase.Began && Input.touches[0].position.x < Screen.width * 0.5f);
    }

    protected bool HoldingForward() {
        return ((Input.touches[0].phase == TouchPhase.Began || Input.touches[0].phase == TouchPhase.Moved || Input.touches[0].phase == TouchPhase.Stationary) && Input.touches[0].position.x > Screen.width * 0.5f);
    }

    protected bool HoldingBackward() {
        return ((Input.touches[0].phase == TouchPhase.Began || Input.touches[0].phase == TouchPhase.Moved || Input.touches[0].phase == TouchPhase.Stationary) && Input.touches[0].position.x < Screen.width * 0.5f);
    }
}
