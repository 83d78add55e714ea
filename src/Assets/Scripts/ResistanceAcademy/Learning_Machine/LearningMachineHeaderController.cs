/*
 * Sets the header label to the chapter's display name in upper case, skipping it when no label is
 * assigned.
 */
using UnityEngine;

namespace ResistanceAcademy
{
    public class LearningMachineHeaderController : MonoBehaviour
    {
        public UILabel titleLabel;

        public void Populate(ChapterDefinition chapter)
        {
            if (titleLabel != null)
            {
                titleLabel.text = chapter.DisplayableName.ToUpper();
            }
        }
    }
}
