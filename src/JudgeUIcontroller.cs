using UnityEngine;

/// <summary>
/// Removes the judgement display 0.3 seconds after it appears.
/// </summary>
public class JudgeUIcontroller : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        Destroy(this.gameObject, 0.3f);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
