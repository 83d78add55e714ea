/*
 * Builds a default avatar config and equips a coloured hat. The config string is loaded into a new
 * VisualAvatar, and the test waits for its animation component. It then checks the attached hat
 * and hair parts, the skin colour, the config written back by the avatar, and an animation flag.
 */
using UnityEngine;
using Xunit;

public class J52_AvatarTests : EngineTest
{
    [Fact]
    public void J52_Config_builds_the_rig_with_its_parts_and_colours_writes_back_and_plays_animations()
    {
        GameBoot.Login();
        AvatarConfig config = AvatarConfig.CreateDefault(true);
        var hat = new Item.UserItem("HAT_Tricorn", 1);
        // Sets clr1 to red and clr2 to blue; the test later expects the hat's _Color2 property to
        // be red.
        hat.SetDetails(Xml.XMLNodeHandler.convert("<details clr1=\"RGBA(1, 0, 0, 1)\" clr2=\"RGBA(0, 0, 1, 1)\"/>"));
        config.EquipItem(AvatarConfig.EquipableSlots.Hat, hat);

        var avatar = new GameObject("Avatar").AddComponent<VisualAvatar>();
        avatar.ChangePc(config.ToString());
        // The rig is built asynchronously, so the checks wait until characterAnim is set, for up
        // to 5 seconds.
        GameBoot.RunUntil(() => avatar.characterAnim != null, 5f);

        Transform hatSlot = avatar.ReturnAttachmentPoint(VisualAvatar.AttachmentSlot.Hat);
        Assert.StartsWith("HAT_Tricorn", hatSlot.GetChild(0).name);
        Assert.Equal(Color.red, hatSlot.GetComponentInChildren<Renderer>().material.GetColor("_Color2"));
        // No hair item is equipped here, so this part must come from CreateDefault.
        Assert.StartsWith("HAIR_Urchin", avatar.ReturnAttachmentPoint(VisualAvatar.AttachmentSlot.Hair).GetChild(0).name);
        Material body = avatar.ReturnAttachmentPoint(VisualAvatar.AttachmentSlot.Body).GetComponent<Renderer>().material;
        Assert.Equal(AvatarConfig.presetSkinBase, body.GetColor("_Color1"));
        // Round trip: parsing the avatar's stored config must give back the same string that was
        // loaded.
        Assert.Equal(config.ToString(), AvatarConfig.ParseConfig(avatar.avatarConfig).ToString());

        avatar.PlayAnimation("Wave");
        Assert.True(avatar.characterAnim.animator.GetBool("Wave"));
    }
}
