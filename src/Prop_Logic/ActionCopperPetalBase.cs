/*
 * Base for copper petal actions: PreAction stores a CopperPetalDriver found in the scene by
 * FindObjectOfType in driver.
 */
using InteractionSystem.Actions;
using UnityEngine;

public abstract class ActionCopperPetalBase : InteractionSystem.Actions.Action
{
    protected CopperPetalDriver driver;

    protected override void PreAction()
    {
        driver = FindObjectOfType<CopperPetalDriver>();
    }
}
