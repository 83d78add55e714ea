// A plain non-player character of a room: an AIPlayer that is no mob (a prop's Npc).
public class SimpleNPCPlayer : AIPlayer
{
}
