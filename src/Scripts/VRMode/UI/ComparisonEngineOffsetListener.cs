/*
 * Plays a named sound as the UIPanel's horizontal clip offset crosses steps of threshold while the
 * panel scrolls, polling the offset every frame.
 */
using UnityEngine;

public class ComparisonEngineOffsetListener : MonoBehaviour
{

    [SerializeField] private UIPanel panel;
    private int _currentOffset;
    private int currentOffset
    {
        set
        {
            // The stored offset moves only when a sound plays. With threshold 20 and 0 stored, 15
            // is silent, 20 sounds because 20 % 20 is 0, and then 45 sounds because it is 25 away.
            if (_currentOffset != value && (Mathf.Abs(_currentOffset-value) > threshold || value % threshold == 0))
            {
                MakeSound();
                _currentOffset = value;

            }
        }
    }
    [SerializeField] private string soundName; 
    [SerializeField] private int threshold = 20;
    void Awake()
    {
        if(panel == null)
        {
            panel = GetComponent<UIPanel>();
        }
    }
    void Start()
    {
        _currentOffset = Mathf.FloorToInt(panel.clipOffset.x);
    }
    void Update()
    {
        currentOffset = Mathf.FloorToInt(panel.clipOffset.x);   
    }
    void MakeSound()
    {
        if (!string.IsNullOrEmpty(soundName))
        {
            AudioService.Instance.SFX.PlaySound(soundName, transform); 
     
        }
    }
}
