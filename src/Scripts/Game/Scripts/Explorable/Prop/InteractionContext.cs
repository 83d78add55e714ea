/*
 * Carries the prop, user item and trigger involved in one interaction.
 */
using InteractionSystem.Triggers;
using Item;

public class InteractionContext
{
    public Prop prop;
    public UserItem item;
    public Trigger trigger;
}
