using UnityEngine;

// One sound effect on its own object: plays once, then leaves AudioSystem's list and is destroyed.
public class sfxCtrl : MonoBehaviour
{
    public AudioClip sfx;
    AudioSource source;
    bool paused;

    void Awake()
    {
        source = gameObject.AddComponent<AudioSource>();
    }

    // sfx is set right after AddComponent, so the clip starts here.
    void Start()
    {
        source.clip = sfx;
        source.Play();
    }

    public void PauseSfx()
    {
        paused = true;
        source.Pause();
    }

    public void ResumeSfx()
    {
        paused = false;
        source.UnPause();
    }

    void Update()
    {
        if (!paused && !source.isPlaying)
        {
            AudioSystem.RemoveEffect(gameObject);
            Destroy(gameObject);
        }
    }
}
