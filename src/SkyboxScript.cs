/*
 * Animates this object's cube children and, when ColorShifting is on, the hue of their materials.
 * Start gathers direct children whose names begin with Cube, then fills lists parallel to them
 * with jittered start positions, random axes and random sine phases. GetCubeChildren must run
 * first, since the later steps loop over CubeTransforms. Each frame, every cube slides along its
 * axis on a slow sine wave. Each shifting material swings its hue around its starting value while
 * keeping its original channel total.
 */
using System.Collections.Generic;
using UnityEngine;
using static UnityEngine.Mathf;

public class SkyboxScript : MonoBehaviour
{
    public bool ColorShifting = true;
    List<Transform> CubeTransforms = new List<Transform>();
    List<Vector3> CubeStartPositions = new List<Vector3>();
    List<int> CubeMotionDirections = new List<int>();
    List<Vector3> AllDirections = new List<Vector3> { Vector3.up, Vector3.left, Vector3.right, Vector3.forward, Vector3.down, Vector3.back };
    float speed = 0.1f;
    List<float> RandomWaveOffsets = new List<float>();
    [Header("Shader")]
    List<MeshRenderer> _meshRenderers = new List<MeshRenderer>();
    List<Material> _materials = new List<Material>();
    [SerializeField] private float moveAmount = 5;
    int _red = Shader.PropertyToID("_Red");
    int _green = Shader.PropertyToID("_Green");
    int _blue = Shader.PropertyToID("_Blue");
    List<float> startReds = new List<float>();
    List<float> startGreens = new List<float>();
    List<float> startBlues = new List<float>();
    List<float> startHues = new List<float>();
    List<float> startSaturations = new List<float>();
    List<float> startValues = new List<float>();
    List<float> startTotalValues = new List<float>();
    MeshRenderer[] tempMR;
    public float hueShiftAmount = 1;
    public bool culling = false;
    float hue, saturation, value, currentHue;
    Color currentColor;

    void Start()
    {
        GetCubeChildren();
        AssignCubeStartPositions();
        AssignCubeMotionDirections();
        if(ColorShifting)
        AssignCubeMaterials();
    }

    // Update is called once per frame
    void Update()
    {
        //move the direction by a sine wave
        for(int i = 0; i < CubeTransforms.Count; i++)
        {
            // With speed 0.1, a full cycle takes about 62.8 seconds (2π / 0.1). With moveAmount 5,
            // a cube travels up to 5 units either side of its start.
            CubeTransforms[i].position = CubeStartPositions[i] + (moveAmount * Sin(Time.time * speed + RandomWaveOffsets[i]) * AllDirections[CubeMotionDirections[i]]);
        }

        //allow for color shifting
        if(ColorShifting)
            for (int i = 0; i < _materials.Count; i++)
            {
                // Adding 1 before % 1 keeps the hue within 0..1 when the sine term is negative.
                // For example, startHue 0.02 with sine -1 and hueShiftAmount 1 gives 0.02 - 0.08 +
                // 1 = 0.94. The phase comes from the next index, wrapping at the list's end.
                currentHue = ((startHues[i] + 0.08f * Sin(Time.time * speed + RandomWaveOffsets[(i + 1) % RandomWaveOffsets.Count]) * hueShiftAmount + 1) % 1);
                currentColor = Color.HSVToRGB(currentHue, startSaturations[i] , startValues[i]);

                // Multiplying by the stored total undoes the normalising done at start. For
                // example, _Red 2, _Green 1 and _Blue 1 (total 4) became hue 0, saturation 0.5,
                // value 0.5. At a zero sine term this yields 0.5, 0.25 and 0.25, which times 4
                // gives back 2, 1 and 1.
                _materials[i].SetFloat(_red, currentColor.r * startTotalValues[i]);
                _materials[i].SetFloat(_green, currentColor.g * startTotalValues[i]);
                _materials[i].SetFloat(_blue, currentColor.b * startTotalValues[i]);
        }
    }

    /// <summary>
    /// Searches this object and all its descendants and keeps renderers whose material has _Red, so
    /// these lists need not line up with CubeTransforms. Reading .material gives each renderer its
    /// own material instance, so colour changes don't spread to other objects sharing the asset.
    /// </summary>
    void AssignCubeMaterials()
    {
        _meshRenderers.Clear();
        tempMR = null;
        tempMR = GetComponentsInChildren<MeshRenderer>();

        for(int i = 0; i < tempMR.Length; i++)
        {
            if(tempMR[i].material.HasProperty(_red))
                _meshRenderers.Add(tempMR[i]);
        }

        _materials.Clear();
        startReds.Clear();
        startGreens.Clear();
        startBlues.Clear();
        startHues.Clear();
        startSaturations.Clear();
        startValues.Clear();

        for (int i = 0; i < _meshRenderers.Count; i++)
        {
            _materials.Add(_meshRenderers[i].material);
            if (_meshRenderers[i].material.HasProperty(_red))
            {
                startReds.Add(_meshRenderers[i].material.GetFloat(_red));
                startGreens.Add(_meshRenderers[i].material.GetFloat(_green));
                startBlues.Add(_meshRenderers[i].material.GetFloat(_blue));
                // A material with _Red, _Green and _Blue all zero gives a total of zero; the
                // divisions below then divide by Epsilon, so it stays black instead of NaN.
                startTotalValues.Add(startReds[startReds.Count - 1] + startGreens[startGreens.Count - 1] + startBlues[startBlues.Count - 1]);

                hue = 0; saturation = 0; value = 0;
                Color.RGBToHSV(new Color(startReds[startReds.Count - 1] / Max(startTotalValues[startTotalValues.Count - 1], Epsilon),
                    startGreens[startGreens.Count - 1] / Max(startTotalValues[startTotalValues.Count - 1], Epsilon),
                    startBlues[startBlues.Count - 1] / Max(startTotalValues[startTotalValues.Count - 1], Epsilon)),
                    out hue, out saturation, out value);

                startHues.Add(hue);
                startSaturations.Add(saturation);
                startValues.Add(value);
            }
        }
    }

    void AssignCubeStartPositions()
    {
        for (int i = 0; i < CubeTransforms.Count; i++)
        {
            // Each start position is shifted by up to 0.1 on each axis from where the cube was
            // placed.
            CubeStartPositions.Add(CubeTransforms[i].position + new Vector3(Random.Range(-0.1f, 0.1f),
                Random.Range(-0.1f, 0.1f), 
                Random.Range(-0.1f, 0.1f)));
        }
    }

    void GetCubeChildren()
    {
        //get list of children
        foreach(Transform child in transform)
        {
            if(child.name.StartsWith("Cube"))
                CubeTransforms.Add(child);
        }
    }

    void AssignCubeMotionDirections()
    {
        for (int i = 0; i < CubeTransforms.Count; i++)
        {
            // The int overload of Random.Range excludes its upper bound, giving 0 to 5, which is a
            // valid index into AllDirections. The float phase lies between 0 and 2π.
            CubeMotionDirections.Add(Random.Range(0, AllDirections.Count));
            RandomWaveOffsets.Add(Random.Range(0, 2 * PI));
        }
    }
}
