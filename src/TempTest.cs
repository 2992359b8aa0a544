/*
 * When the component starts, it logs the local X position of each direct child, one per line, and
 * then the Y positions in a second block. Update does nothing.
 */
using UnityEngine;

public class TempTest : MonoBehaviour {

    // Use this for initialization
    void Start () {
        string temp = string.Empty;
        for (int i = 0; i < this.transform.childCount; i++)
        {
            // Appending a float to a string uses the float's default ToString formatting.
            temp += transform.GetChild(i).transform.localPosition.x;
            temp += '\n';
        }
        Debug.Log(">>>X:");
        Debug.Log(temp);

        temp = string.Empty;
        for (int i = 0; i < this.transform.childCount; i++)
        {
            temp += transform.GetChild(i).transform.localPosition.y;
            temp += '\n';
        }
        Debug.Log(">>>Y:");
        Debug.Log(temp);
    }
	
	// Update is called once per frame
	void Update () {
	
	}
}
