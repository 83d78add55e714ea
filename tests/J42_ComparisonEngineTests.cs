/*
 * Opens chapter one's comparison engine, waits until it has loaded the user's data and drags one
 * answer onto the second picket. The picket takes the text and locks, and its set's bulb lights.
 * Pressing the bridge button then saves the engine, with the answer's reference and position in
 * the save's details.
 */
using System.Linq;
using ResistanceAcademy;
using UnityEngine;
using Xunit;

public class J42_ComparisonEngineTests : EngineTest
{
    [Fact]
    public void J42_Answer_dragged_onto_its_picket_lights_and_locks_the_set_and_is_saved()
    {
        var machine = Academy.OpenChapter();
        Academy.Open(machine, ActivityType.ComparisonEngine);
        var panel = machine.ComparisonEnginePanel;
        GameBoot.RunUntil(() => panel.CurrentEngine != null && panel.CurrentEngine.UserData != null);
        EngineStandIn.Tick(GameBoot.Frame);

        // Pickets is indexed from zero, so index 1 is the second picket.
        var picket = panel.CurrentEngine.Pickets[1];
        Academy.DragAnswer("Eaten by the birds", picket);

        var set = picket.GetComponentInParent<PicketSetController>();
        Assert.Equal("BulbOn", set.AnimationLink.GetComponent<UISprite>().spriteName);
        Assert.True(picket.picketLocked);
        Assert.Equal("Eaten by the birds", picket.labelText.text);

        UICamera.Notify(panel.transform.Find("BridgeButton").gameObject, "OnClick", null);
        Assert.Equal("RA_NML_CH01_CE", Academy.Saved().GetUtfString("key"));
        Assert.Contains("<item Reference=\"1\" Position=\"1\" />", Academy.Saved().GetUtfString("details"));
    }
}
