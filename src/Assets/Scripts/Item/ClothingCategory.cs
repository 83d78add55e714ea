/*
 * Three clothing categories, Body, Mask and Hat, valued 0 to 2.
 */
namespace Item
{
    public enum ClothingCategory
    {
        Body,
        Mask,
        Hat
    }
}
