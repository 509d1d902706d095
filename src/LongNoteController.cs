/*
 * Draws a long note as a flat quad that reaches forward along local z in proportion to its hold
 * length. It switches to the touched material the first time its lane key is held during the hold
 * window. The window opens at judgeTiming on the audio DSP clock and lasts 60*(beat-1)/bpm
 * seconds.
 */
using UnityEngine;

public class LongNoteController : MonoBehaviour
{
    public double scrollTime;
    public float beat;
    public float bpm;
    public int gate;
    public GameDirector gameDirector;  // GameDirector から譜面情報を得る

    Vector3[] vertices = new Vector3[4];
    int[] triangles = new int[6];
    
    private Mesh longNoteMesh;
    public double judgeTiming;

    private MeshFilter meshfilter;
    MeshRenderer mr;
    public Material originalMatl;
    public Material touchedMatl;
    private bool matlChanged;
    
    KeyCode[] gateKey = new KeyCode[4];
    // Use this for initialization
    void Start()
    {
        bpm = gameDirector.bpm;
        
        gateKey[0] = KeyCode.D;
        gateKey[1] = KeyCode.F;
        gateKey[2] = KeyCode.J;
        gateKey[3] = KeyCode.K;
        meshfilter = GetComponent<MeshFilter>();
        
        longNoteMesh = new Mesh();
        vertices[0] = new Vector3(-0.48f, 0, 0);
        vertices[1] = new Vector3(0.48f, 0, 0);
        // Length is 6000*(beat-1)/bpm/scrollTime; with beat 3, bpm 120 and scrollTime 1 the quad
        // is 100 units long, and the hold window is 1 second.
        vertices[2] = new Vector3(-0.48f, 0, 6000f*(beat - 1) / bpm/(float)scrollTime);
        vertices[3] = new Vector3(0.48f, 0, 6000f*(beat - 1) / bpm/(float)scrollTime);
        longNoteMesh.SetVertices(vertices);
        triangles[0] = 0;
        triangles[1] = 2;
        triangles[2] = 1;
        triangles[3] = 2;
        triangles[4] = 3;
        triangles[5] = 1;
        longNoteMesh.SetTriangles(triangles, 0);
        meshfilter.mesh = longNoteMesh;

        mr = GetComponent<MeshRenderer>();
        // Copying the material keeps later changes to this note alone.
        mr.material = new Material(originalMatl);
    }

    // Update is called once per frame
    void Update()
    {
        
        if (AudioSettings.dspTime >= judgeTiming && AudioSettings.dspTime <= judgeTiming + 60*(beat - 1) / bpm && !matlChanged)
        {
            // Gate 0 to 3 selects D, F, J or K; a gate outside that range throws
            // IndexOutOfRangeException.
            if (Input.GetKey(gateKey[gate]))
            {
                mr.material = new Material(touchedMatl);
                matlChanged=true;
            }
        }
    }
}
