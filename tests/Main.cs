using UnityEngine;

/// The test game's code lib: the tests pack this assembly as assembly-csharp.assetbundle.
public class Main : MonoBehaviour
{
    void Start()
    {
        Debug.Log("Main started");
    }
}
