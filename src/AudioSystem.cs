/*
 * Keeps global music and sound-effect state behind static methods that act on the instance stored
 * in Awake. Awake loads every clip under the uiSfx resource folder into a name-keyed table, reads
 * the saved on/off flags, then tries to start the music. Each effect gets its own child object
 * with an sfxCtrl, tracked in a list so all effects can be paused and resumed together. The music
 * and sound flags are saved through Storage as "true" or "false" strings.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioSystem : MonoBehaviour 
{
    public static bool isMusic = true;

    public static bool isSound = true;

    public static Dictionary<string, object> allSfx = new Dictionary<string, object>();

    public AudioSource musicAS;

    private static AudioSystem instance;

    private List<GameObject> sfxs = new List<GameObject>();

    void Awake()
    {
        instance = this;
        Init();
        PlayMusic();
    }

    void OnDestroy()
    {
        instance = null;
    }

    public static void Init()
    {
        Object[] sfxs = Resources.LoadAll("music/uiSfx/");
        // Cleared first so that a second Init does not Add names already present, which would
        // throw.
        allSfx.Clear();
        for (int i = 0; i < sfxs.Length; i++)
        {
            allSfx.Add(sfxs[i].name, sfxs[i]);
        }

        // Any stored value other than "true" reads as off; a missing key defaults to on.
        isSound = Storage.ReadConfig("sound", "true").Equals("true");
        isMusic = Storage.ReadConfig("music", "true").Equals("true");
    }

    public static void SwitchMusic(bool open)
    {
        isMusic = open;
        // Stopping here does not restart music when switching on; PlayMusic has to be called for
        // that.
        if (instance.musicAS != null)
            instance.musicAS.Stop();
        Storage.WriteConfig("music", open ? "true" : "false");
    }

    public static void SwitchSound(bool open)
    {
        isSound = open;
        Storage.WriteConfig("sound", open ? "true" : "false");
    }

    public static void PlayMusic()
    {
        // Music plays only when both the sound and the music flags are on.
        if (!isSound || !isMusic || instance.musicAS == null)
            return;
        instance.musicAS.Play();
    }

    public static void StopMusic()
    {
        if (instance.musicAS == null)
            return;
        if (instance.musicAS.isPlaying)
            instance.musicAS.Stop();
    }

    public static void PauseMusic()
    {
        if (instance.musicAS == null)
            return;
        if (isSound && isMusic && instance.musicAS.isPlaying)
            instance.musicAS.Pause();
    }

    public static void ResumeMusic()
    {
        if (instance.musicAS == null)
            return;
        if (isSound && isMusic && !instance.musicAS.isPlaying)
            instance.musicAS.UnPause();
    }

    public static void playEffect(AudioClip clip)
    {
        if (isSound && instance != null)
        {
            GameObject go = new GameObject();
            go.transform.parent = instance.gameObject.transform;
            sfxCtrl sfxComp = go.AddComponent<sfxCtrl>();
            sfxComp.sfx = clip;
            instance.sfxs.Add(go);
        }
    }

    public static void playEffect(string clip)
    {
        if (isSound && instance != null)
        {
            GameObject go = new GameObject();
            go.transform.parent = instance.gameObject.transform;
            sfxCtrl sfxComp = go.AddComponent<sfxCtrl>();
            // An unknown name makes the dictionary indexer throw.
            sfxComp.sfx = allSfx[clip] as AudioClip;
            instance.sfxs.Add(go);
        }
    }

    public static void PauseEffect()
    {
        if (isSound && instance != null)
        {
            // Entries stay in the list until RemoveEffect takes them out.
            foreach (GameObject go in instance.sfxs)
            {
                sfxCtrl sfxComp = go.GetComponent<sfxCtrl>();
                sfxComp.PauseSfx();
            }
        }
    }

    public static void ResumeEffect()
    {
        if (isSound && instance != null)
        {
            foreach (GameObject go in instance.sfxs)
            {
                sfxCtrl sfxComp = go.GetComponent<sfxCtrl>();
                sfxComp.ResumeSfx();
            }
        }
    }

    public static void RemoveEffect(GameObject GO)
    {
        if (instance != null)
            instance.sfxs.Remove(GO);
    }
}
