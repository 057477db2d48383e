/*
 * Two scene singletons for hit feedback: ScreenFlash shows an overlay object for a set time, and
 * ScreenShake jitters its transform around a resting position. Both time themselves with
 * realtimeSinceStartup, so their durations hold while Time.timeScale is slowed.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenFlash : MonoBehaviour {
    public static ScreenFlash instance { get; protected set; }
    public GameObject flash;

    protected float _flashTimer;

    protected void Awake() {
        if (instance != null) {
            // A duplicate removes only this component, not its GameObject.
            Destroy(this);
            return;
        }
        instance = this;
        flash.SetActive(false);
    }

    protected void OnDestroy() {
        if (instance != this)
            return;
        instance = null;
    }

    protected void Update() {
        if (!flash.activeSelf)
            return;
        if (_flashTimer < Time.realtimeSinceStartup)
            flash.SetActive(false);
    }

    public void Flash(float duration) {
        _flashTimer = Time.realtimeSinceStartup + duration;
        flash.SetActive(true);
    }
}

public class ScreenShake : MonoBehaviour {
    // Thrilling camera shaking action
    public static ScreenShake instance { get; protected set; }

    protected Transform _transform;
    protected float _shakeTimer;
    protected Vector2 _amount;
    protected Vector3 _cameraPosition;

    protected void Awake() {
        if (instance != null) {
            Destroy(this);
            return;
        }
        instance = this;
        _transform = transform;
    }

    protected void Start() {
        // Resting position captured in Start; LateUpdate writes the position every frame, so other
        // moves of this transform get overwritten.
        _cameraPosition = _transform.position;
    }

    protected void OnDestroy() {
        if (instance != null)
            return;
        instance = null;
    }

    protected void LateUpdate() {
        if (_shakeTimer > Time.realtimeSinceStartup)
            _transform.position = _cameraPosition + new Vector3(Random.Range(-_amount.x, _amount.x), Random.Range(-_amount.y, _amount.y), 0f);
        else
            _transform.position = _cameraPosition;
    }

    public void Shake(float duration, Vector2 amount) {
        _shakeTimer = Time.realtimeSinceStartup + duration;
        _amount = amount;
    }
}
