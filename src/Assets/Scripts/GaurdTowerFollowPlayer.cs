/*
 * Turns two bones toward the local player's avatar while it is within 10 units: LR_Bone only yaws,
 * and UD_Bone aims straight at the avatar.
 */
using UnityEngine;

public class GaurdTowerFollowPlayer : MonoBehaviour
{
    public Transform LR_Bone;
    public Transform UD_Bone;

    public float speed = 5;

    private Vector3 targetPos;
	private float distance;
	
	void Update()
	{

		if (ExplorableRoomLogic.instance == null || ExplorableRoomLogic.instance.localPlayer == null)
        {
            return;
        }

		Transform target = ExplorableRoomLogic.instance.localPlayer.avatar.transform;

		distance = Vector3.SqrMagnitude(target.position - LR_Bone.position);

		// distance holds the squared distance, so 100 corresponds to 10 units.
		if (distance < 100)
		{
			// Using the bone's own height keeps this rotation horizontal.
			targetPos = new Vector3(target.position.x, LR_Bone.position.y, target.position.z);
			Quaternion heading_LR = Quaternion.LookRotation(targetPos - LR_Bone.transform.position);
			LR_Bone.transform.rotation = Quaternion.Slerp(LR_Bone.transform.rotation, heading_LR, speed * Time.deltaTime);

			Quaternion heading_UD = Quaternion.LookRotation(target.position - UD_Bone.transform.position);
			UD_Bone.transform.rotation = Quaternion.Slerp(UD_Bone.transform.rotation, heading_UD, speed * Time.deltaTime);
		}
	}
}
