/*
 * Renames its GameObject to myName when Start runs.
 */
using UnityEngine;

public class RenameScript : MonoBehaviour {
    public string myName;

    void Start()
    {
        gameObject.name = myName;
    }
}
