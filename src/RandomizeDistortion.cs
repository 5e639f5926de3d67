/*
 * Drifts two global shader distortion values toward random targets at intervals, and switches the
 * distortion shader keywords on enable and disable. Update starts a transition once the interval
 * has passed and no transition is running. The coroutine moves both values toward their targets
 * over fixed steps and clears the running flag when done.
 */
using System.Collections;
using UnityEngine;

public class RandomizeDistortion : MonoBehaviour {
    [SerializeField]
    float
        _ChangeDistiortionDirectionInterval = 5f, _ChangeDistiortionTime = 1f;
    [SerializeField]
    Vector2 _HorizontalDistortionLimits = new Vector2(-3.2f, 3.2f),
        _VerticalDistortionLimits = new Vector2(-0.85f, 0.67f);

    private float _timer, _HorisontalDistortionTarget, _VerticalDistortionTarget;
    bool _TransitionFinished = true;

    void Start() {


    }
    // Update is called once per frame
    void Update() {
        _timer += Time.deltaTime;
        if (_timer >= _ChangeDistiortionDirectionInterval && _TransitionFinished) {
            _HorisontalDistortionTarget = Random.Range(_HorizontalDistortionLimits.x, _HorizontalDistortionLimits.y);
            _VerticalDistortionTarget = Random.Range(_VerticalDistortionLimits.x, _VerticalDistortionLimits.y);
            StartCoroutine(ChangeDistortion(_ChangeDistiortionTime));
            // The timer restarts when a transition starts, so with the defaults a one-second
            // transition begins every five seconds, leaving four seconds at the values reached.
            _timer = 0;
        }
    }

    IEnumerator ChangeDistortion(float time = 1f) {
        _TransitionFinished = false;
        // Example: a time of 1 and a fixed step of 0.02 give 50 steps, with positions 0, 0.02 up
        // to 0.98, one per physics step.
        float stepCount = time / Time.fixedDeltaTime;
        // Starting from the current global values lets each transition continue smoothly from
        // where the last one stopped.
        float _HorisontalDistortionCurrent = Shader.GetGlobalFloat("distortionAmountX");
        float _VerticalDistortionCurrent = Shader.GetGlobalFloat("distortionAmountY");
        for (int i = 0; i < stepCount; i++) {
            float lerpPosition = (i * Time.fixedDeltaTime / time);
            Shader.SetGlobalFloat("distortionAmountX",
                Mathf.Lerp(_HorisontalDistortionCurrent, _HorisontalDistortionTarget, lerpPosition));
            Shader.SetGlobalFloat("distortionAmountY",
                Mathf.Lerp(_VerticalDistortionCurrent, _VerticalDistortionTarget, lerpPosition));
            yield return new WaitForFixedUpdate();
        }
        _TransitionFinished = true;
    }

    private void OnEnable() {
        Shader.DisableKeyword("DISTORTION_OFF");
        Shader.EnableKeyword("DISTORTION_ON");
    }
    private void OnDisable() {
        Shader.DisableKeyword("DISTORTION_ON");
        Shader.EnableKeyword("DISTORTION_OFF");
        // Deactivation stops a running transition; the next one may start once enabled again.
        _TransitionFinished = true;
    }

}
