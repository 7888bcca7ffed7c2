/*
 * Drives a dissolve shader on this object and its child renderers so that a plane can fade in or
 * out. On each enable it collects one material instance per renderer and swaps the root material
 * for dissolveMaterial; outside 3D view mode the materials start hidden. Appear and Vanish animate
 * _DissolveAlpha and _TexAlpha over _dissolveTime. Only one fade runs at a time, because each
 * public starter first stops the coroutine held in currentCoroutine. ResetState reads plm in
 * OnEnable, which runs after Awake has looked it up.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class OtherPlanesEffects : MonoBehaviour
{
    List<Renderer> _renderers;
    private Coroutine currentCoroutine; // Variable to track the running coroutine

    [HeaderAttribute("Shader")]
    public float _dissolveTime = 0.75f;

    [SerializeField]
    private Material dissolveMaterial, sceneChangeMaterial;
    [SerializeField]
    private float minTexAlpha = 0.7f, maxTexAlpha = 1f;

    private PlayerLevelMap plm;
    private GnomonicCameraScriptLevelMap gnomonicCameraScriptLevelMap; //our camera that is used for levelmap!
    private LevelManager levelManager;

    private List<Material> _materials = new List<Material>();
    /// <summary>
    /// Property IDs are cached so that the per-frame SetFloat calls skip string lookups.
    /// </summary>
    private int
        _alphaAmount = Shader.PropertyToID("_DissolveAlpha"),
        _baseAlpha = Shader.PropertyToID("_BaseAlpha"),
        _texAlpha = Shader.PropertyToID("_TexAlpha"),
        _outlineColor = Shader.PropertyToID("_OutlineColor");

    private void Awake()
    {
        plm = FindObjectOfType<PlayerLevelMap>();
    }

    void OnEnable()
    {
        ResetState();
    }

    // Start is called before the first frame update
    void Start()
    {
        // Start runs after the first OnEnable, so on first activation _TexAlpha ends at max even
        // where ResetState set it to min; _DissolveAlpha stays as ResetState left it.
        for (int i = 0; i < _materials.Count; i++)
        {
            _materials[i].SetFloat(_texAlpha, maxTexAlpha);
        }
        hubPlanes = FindObjectsOfType<HubPlane>().ToList();
        gnomonicCameraScriptLevelMap = FindObjectOfType<GnomonicCameraScriptLevelMap>();
        levelManager = FindObjectOfType<LevelManager>();
    }

    // Update is called once per frame
    void Update()
    {

    }
    private IEnumerator Appear()
    {
        float elapsedTime = 0f;
        while (elapsedTime < _dissolveTime)
        {
            // elapsedTime grows before the values are computed, so the last pass uses a time at or
            // past _dissolveTime and writes the end value of the unshifted lerp.
            elapsedTime += Time.deltaTime;

            // Interpolate the alpha amounts
            float alpha = Mathf.Lerp(-0.1f, 1.1f, (elapsedTime / _dissolveTime) * 2);
            // The shift of _dissolveTime / 2 in t units starts the texture alpha later; with 0.75
            // s it reaches max at about 0.52 s. It only completes while _dissolveTime is at most
            // 2, because the final t is 2 - _dissolveTime / 2.
            float texAlpha = Mathf.Lerp(minTexAlpha, maxTexAlpha, (elapsedTime / _dissolveTime) * 2 - _dissolveTime/ 2);

            for(int i = 0; i < _materials.Count; i++)
            {
                _materials[i].SetFloat(_alphaAmount, alpha);
                _materials[i].SetFloat(_texAlpha, texAlpha);
            }
            yield return null;
        }
    }

    private IEnumerator Vanish()
    {
        float elapsedTime = 0f;
        while (elapsedTime < _dissolveTime)
        {
            elapsedTime += Time.deltaTime;

            // Interpolate the alpha amounts
            float alpha = Mathf.Lerp(1.1f, -0.1f, (elapsedTime / _dissolveTime) * 2 - _dissolveTime/ 2);
            float texAlpha = Mathf.Lerp(maxTexAlpha, minTexAlpha, (elapsedTime / _dissolveTime) * 2);
           
            for (int i = 0; i < _materials.Count; i++)
            {
                _materials[i].SetFloat(_alphaAmount, alpha);
                _materials[i].SetFloat(_texAlpha, texAlpha);
            }
            yield return null;
        }
    }

    public void AppearCoroutine()
    {
        if (currentCoroutine != null)
        {
            StopCoroutine(currentCoroutine);
        }
        currentCoroutine = StartCoroutine(Appear());
    }

    public void VanishCoroutine()
    {
        if (currentCoroutine != null)
        {
            StopCoroutine(currentCoroutine);
        }
        currentCoroutine = StartCoroutine(Vanish());
    }

    /// <summary>
    /// Leaves the materials at the values written by the fade's last frame.
    /// </summary>
    public void StopCoroutines()
    {
        if (currentCoroutine != null)
        {
            StopCoroutine(currentCoroutine);
        }
    }

    private List<HubPlane> hubPlanes = new List<HubPlane>();
    void ResetState()
    {
        // Accessing .material creates a per-renderer instance, so each child fades on its own.
        // Each OnEnable clears _materials first, so the list holds one entry per renderer.
        _materials.Clear();
        _renderers = GetComponentsInChildren<Renderer>().ToList();
        for (int i = 0; i < _renderers.Count; i++)
        {
            _materials.Add(_renderers[i].material);
        }
        Renderer _renderer = GetComponent<Renderer>();
        if (_renderer != null)
        {
            // Changing the root material replaces its instance, so the list is refreshed;
            // _materials[i] lines up with _renderers[i].
            _renderer.material = dissolveMaterial;
            for (int i = 0; i < _renderers.Count; i++)
            {
                _materials[i] = _renderers[i].material;
            }
            _alphaAmount = Shader.PropertyToID("_DissolveAlpha");
            _texAlpha = Shader.PropertyToID("_TexAlpha");

            if (!plm.viewMode3D)
            {
                for (int i = 0; i < _materials.Count; i++)
                {
                    // These are Vanish's end values, so the plane starts as if it had just
                    // vanished.
                    _materials[i].SetFloat(_alphaAmount, -0.1f);
                    _materials[i].SetFloat(_texAlpha, minTexAlpha);
                }
            }
        }

    }
}
