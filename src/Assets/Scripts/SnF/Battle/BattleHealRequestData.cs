/*
 * Holds the target id, aether cost and new health of one heal request, fixed at construction.
 * ToSFSObject packs them as ints under the keys tarId, aether and hp.
 */
using Sfs2X.Entities.Data;

namespace Battle
{
    public class BattleHealRequestData
    {
        private readonly int targetCombatantId;
        private readonly int consumedAether;
        private readonly int newCurrentHealth;

        public BattleHealRequestData(int targetCombatantId, int consumedAether, int newCurrentHealth)
        {
            this.targetCombatantId = targetCombatantId;
            this.consumedAether = consumedAether;
            this.newCurrentHealth = newCurrentHealth;
        }

        public ISFSObject ToSFSObject()
        {
            var sfsObject = new SFSObject();
            sfsObject.PutInt("tarId", targetCombatantId);
            sfsObject.PutInt("aether", consumedAether);
            sfsObject.PutInt("hp", newCurrentHealth);
            return sfsObject;
        }
    }
}
