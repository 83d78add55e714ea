/*
 * Turns a music filter on whenever this object is enabled. On disable it turns the filter off, but
 * only if switchOffOnDisable is set and AudioService still exists.
 */
using UnityEngine;

public class MusicFilterTrigger : MonoBehaviour
{
    public bool switchOffOnDisable = true;

    [SerializeField]
    private MusicManager.MusicFilterType filterType;

	void OnEnable()
    {
        AudioService.Instance.Music.ToggleMusicFilter(true, filterType);
    }

	void OnDisable()
    {
		if(AudioService.IsCreated && switchOffOnDisable)
		{
			AudioService.Instance.Music.ToggleMusicFilter(false, filterType);
		}
    }
}
