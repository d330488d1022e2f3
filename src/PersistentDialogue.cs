/*
 * Keeps the first instance alive across scene loads and destroys the GameObject of any later copy;
 * Unload destroys the kept one.
 */
using UnityEngine;

public class PersistentDialogue : MonoBehaviour
{
    public static PersistentDialogue _instance;
    public static PersistentDialogue Instance { get { return _instance; } }

    void Awake()
    {

        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(this);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    public void Unload()
    {
        Destroy(gameObject);
    }
}
