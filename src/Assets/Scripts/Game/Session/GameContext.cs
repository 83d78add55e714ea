/*
 * Records which kind of context is active and the quest, task, dialog graph or prop it refers to;
 * the constructor sets only the type.
 */
using BeldaRel;
using QuestSystem;

public class GameContext
{
    public enum ContextType
    {
        Global,
        Quest,
        Task,
        Dialog,
        Prop
    }
    public ContextType type;
    public Quest quest;
    public QuestTask task;
    public BeldaRel.ExecutionGraph dialog;
    public Prop prop;

    public GameContext(ContextType type)
    {
        this.type = type;
    }
}
