using System;


namespace Item
{
    /// <summary>
    /// Each value is a separate bit so categories combine with |; new ones continue at 1024.
    /// </summary>
    [Flags]
    public enum ItemCategory : Int32
    {
        // Start at 1 because we don't want to use 0 (none) as a valid category
        None = 0,
        Clothes = 1, 
        Weapon = 2, 
        BodyPart = 4,
        Useable = 8,
        Recipe = 16,
		Currency = 32,
		Functional = 64,
        DyePack = 128,
        LearningKey = 256,
        PostmansPage = 512
    }
}
