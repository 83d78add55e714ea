using UnityEngine;

// Another user's player in the room: walks to the position his user variables give and shows when he is typing.
public class RemotePlayer : NetworkedPlayer
{
	public TypingIndicator typingIndicator;

	protected override void Awake()
	{
		base.Awake();

		if (typingIndicator == null)
			typingIndicator = GetComponentInChildren<TypingIndicator>(true);
	}

	public void PathFind(Vector3 pos)
	{
		PathFind(pos, Vector3.zero);
	}

	public void ChangeIsChatting(bool isChatting)
	{
		if (typingIndicator != null)
			typingIndicator.Show(isChatting);
	}
}
