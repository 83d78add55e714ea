using UnityEngine;

// Art tool for the developer console: four groups of scene objects (A-D) switched on or off together.
public class ToggleGroups : MonoBehaviour
{
	public GameObject[] groupA;
	public GameObject[] groupB;
	public GameObject[] groupC;
	public GameObject[] groupD;

	public void ToggleGroupA(bool on) { Toggle(groupA, on); }
	public void ToggleGroupB(bool on) { Toggle(groupB, on); }
	public void ToggleGroupC(bool on) { Toggle(groupC, on); }
	public void ToggleGroupD(bool on) { Toggle(groupD, on); }

	private static void Toggle(GameObject[] group, bool on)
	{
		foreach (var go in group)
			if (go) go.SetActive(on);
	}
}
