using UnityEngine;

public class Sunburst : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        this.transform.localEulerAngles = new Vector3(0, 0, Mathf.Sin(Time.time)*16f);
    }
}
