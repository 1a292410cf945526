/*
 * Forwards a named sound effect request to AudioSystem's string-keyed effect player.
 */
using UnityEngine;

public class AudioPlayer : MonoBehaviour
{
	void Start ()
    {
	
	}
	
    // 游戏音效
    public void PlayAudio(string clip)
    {
        AudioSystem.playEffect(clip);
    }
}
