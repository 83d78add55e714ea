using QuestSystem;
using UnityEngine;

/// <summary>
/// Fills one quest task row from either a QuestCondition or a QuestTaskDescription. The condition
/// wins when both have been set.
/// </summary>
public class UIQuestTask : MonoBehaviour
{
	private QuestCondition condition;
	private QuestTaskDescription decription;

	public UILabel conditionLabel;
	public UISprite tickSprite;
	public UISprite background;
	
	public void Populate(QuestCondition condition)
	{
		this.condition = condition;

		PopulateWithData();
	}

	public void Populate(QuestTaskDescription description)
    {
        this.decription = description;
		PopulateWithData();
    }

	/// <summary>
	/// The tick is only ever switched on here. An unmet entry leaves it in whatever state it
	/// already had.
	/// </summary>
	private void PopulateWithData()
	{
		if (condition != null)
		{
			this.conditionLabel.text = condition.ToString();

			if (condition.IsMet)
			{
				tickSprite.gameObject.SetActive(true);
			}
		}
		else if (decription != null)
		{
			this.conditionLabel.text = decription.Text;

			if (decription.IsComplete)
			{
				tickSprite.gameObject.SetActive(true);
			}
		}
    }

	/// <summary>
	/// A later Populate overwrites the label and drops any appended text.
	/// </summary>
	public void AppendTextToDescription(string toAppend)
	{
		this.conditionLabel.text += toAppend;
	}
}
