/*
 * Seeds the CHARACTERS array of the login answer, logs in, and drives the character-select page:
 * listing characters into slots, selecting, deleting with a typed confirmation, creating a new
 * character and playing one. The handlers return answers built by Ok, or a refusal, and the
 * asserts read the slot labels, the request each handler received, and MainMenu.characters.
 * Character builds one list entry with a default avatar, and the profession is stored as its int
 * value.
 */
using Sfs2X.Entities.Data;
using Xunit;

public class J04_CharacterTests : EngineTest
{
    [Fact]
    public void J04_CharacterPageListsDeletesAndPlaysTheChosenCharacter()
    {
        // Three characters fill Slot1 to Slot3, which is why Slot4 is expected to stay hidden.
        var characters = new SFSArray();
        characters.AddSFSObject(Character("ann", "Ann Reed", 3, StatsManager.Profession.Soldier));
        characters.AddSFSObject(Character("ann_2", "Bo Reed", 7, StatsManager.Profession.Medic));
        characters.AddSFSObject(Character("ann_3", "Cy Reed", 1, StatsManager.Profession.None));
        // The login answer carries this array, so it must be set before LogIn.
        GameServerStandIn.LoginData.PutSFSArray("CHARACTERS", characters);
        ISFSObject deleted = null;
        // Keeps the deletion request so its USERNAME can be checked after the list shrinks.
        GameServerStandIn.OnExtension("CHARACTER_DLTN", (p, user) => { deleted = p; return Ok(); });

        // Needed here because this test later presses Play and waits for a room; the two tests
        // that never play leave it out.
        GameBoot.HostRoomScenes();
        MainMenu menu = LoginScreen.LogIn("Ann");
        Assert.Equal("Ann Reed", LoginScreen.Text(menu, "Pages/CharacterSelect/Slot1/Name/Label"));
        Assert.Equal("Bo Reed", LoginScreen.Text(menu, "Pages/CharacterSelect/Slot2/Name/Label"));
        // The first slot is selected when the page opens, so the level label shows Ann Reed's
        // "Level 3 Soldier".
        Assert.Equal("Level 3 Soldier", LoginScreen.Text(menu, "Pages/CharacterSelect/Level"));
        Assert.False(menu.transform.Find("Pages/CharacterSelect/Slot4").gameObject.activeSelf);

        GameBoot.RunUntil(() => Item.ItemManager.Instance.IsUserItemsReady); // their answers are in before the page sends its own
        LoginScreen.Click(menu, "Pages/CharacterSelect/Slot2");
        Assert.Equal("Level 7 Medic", LoginScreen.Text(menu, "Pages/CharacterSelect/Level"));
        LoginScreen.Click(menu, "Pages/CharacterSelect/DeleteButton");
        // The confirmation field takes the selected character's name, typed here in lower case.
        LoginScreen.Type(menu, "Pages/CharacterSelect/ConfirmDeletion/Password", "bo reed");
        LoginScreen.Click(menu, "Pages/CharacterSelect/ConfirmDeletion/ConfirmButton");
        // The list shrinks from three entries to two once the server answers OK, so the test waits
        // for Slot3 to hide.
        GameBoot.RunUntil(() => !menu.transform.Find("Pages/CharacterSelect/Slot3").gameObject.activeSelf);
        Assert.Equal("ann_2", deleted.GetUtfString("USERNAME"));
        // After the deletion, the third character moves up into Slot2.
        Assert.Equal("Cy Reed", LoginScreen.Text(menu, "Pages/CharacterSelect/Slot2/Name/Label"));

        LoginScreen.Click(menu, "Pages/CharacterSelect/Slot2");
        LoginScreen.Click(menu, "Pages/CharacterSelect/PlayButton");
        // Up to sixty seconds are allowed for the room to load; afterwards the local user is the
        // played character's username, not the account name.
        GameBoot.RunUntil(() => GameCore.Instance.CurrentRoomObject != null && GameCore.Instance.CurrentRoomObject.IsReady, 60f);
        Assert.Equal("ann_3", GameCore.Instance.LocalUser.Name);
    }

    [Fact]
    public void J04_DeletingTheMainCharacterListedSecondLeavesTheOthersAndMakesTheNextOneMain()
    {
        // The main character "ann" is second in the array, yet it is expected in Slot1.
        var characters = new SFSArray();
        characters.AddSFSObject(Character("ann_1", "Bo Reed", 7, StatsManager.Profession.Medic));
        characters.AddSFSObject(Character("ann", "Ann Reed", 3, StatsManager.Profession.Soldier));
        characters.AddSFSObject(Character("ann_2", "Cy Reed", 1, StatsManager.Profession.None));
        GameServerStandIn.LoginData.PutSFSArray("CHARACTERS", characters);
        GameServerStandIn.OnExtension("CHARACTER_DLTN", (p, user) => Ok());

        // The main character is the one chosen when the page opens.
        MainMenu menu = LoginScreen.LogIn("Ann");
        Assert.Equal("Ann Reed", LoginScreen.Text(menu, "Pages/CharacterSelect/Slot1/Name/Label"));
        LoginScreen.Click(menu, "Pages/CharacterSelect/DeleteButton");
        LoginScreen.Type(menu, "Pages/CharacterSelect/ConfirmDeletion/Password", "ann reed");
        LoginScreen.Click(menu, "Pages/CharacterSelect/ConfirmDeletion/ConfirmButton");
        GameBoot.RunUntil(() => !menu.transform.Find("Pages/CharacterSelect/Slot3").gameObject.activeSelf);

        // The expected list is ["ann", "ann_2"]: the first remaining character, sent as ann_1, now
        // stands under the main name, and the last one keeps ann_2.
        Assert.Equal("Bo Reed", LoginScreen.Text(menu, "Pages/CharacterSelect/Slot1/Name/Label"));
        Assert.Equal("Cy Reed", LoginScreen.Text(menu, "Pages/CharacterSelect/Slot2/Name/Label"));
        Assert.Equal(new[] { "ann", "ann_2" }, MainMenu.characters);
    }

    [Fact]
    public void J04_ARefusedDeletionKeepsTheCharacterThoughOtherAnswersArriveMeanwhile()
    {
        var characters = new SFSArray();
        characters.AddSFSObject(Character("ann", "Ann Reed", 3, StatsManager.Profession.Soldier));
        characters.AddSFSObject(Character("ann_1", "Bo Reed", 7, StatsManager.Profession.Medic));
        GameServerStandIn.LoginData.PutSFSArray("CHARACTERS", characters);
        // A RESULT_CODE other than OK is refused, and its RESULT_MESSAGE is what the page shows.
        GameServerStandIn.OnExtension("CHARACTER_DLTN", (p, user) =>
        {
            var refusal = new SFSObject();
            refusal.PutUtfString("RESULT_CODE", "REFUSED");
            refusal.PutUtfString("RESULT_MESSAGE", "Wrong password.");
            return refusal;
        });

        // Bo is deleted while the player's items are still on their way; the server refuses.
        MainMenu menu = LoginScreen.LogIn("Ann");
        // Waiting only until the items are requested, not until they are ready, lets their answers
        // arrive while the deletion is in flight.
        GameBoot.RunUntil(() => GameServerStandIn.ExtensionRequests.Exists(r => r.Cmd == "GET_USER_ITEMS"));
        LoginScreen.Click(menu, "Pages/CharacterSelect/Slot2");
        LoginScreen.Click(menu, "Pages/CharacterSelect/DeleteButton");
        LoginScreen.Type(menu, "Pages/CharacterSelect/ConfirmDeletion/Password", "bo reed");
        LoginScreen.Click(menu, "Pages/CharacterSelect/ConfirmDeletion/ConfirmButton");
        GameBoot.RunUntil(() => LoginScreen.Message(menu).text == "Wrong password.");

        Assert.Equal("Bo Reed", LoginScreen.Text(menu, "Pages/CharacterSelect/Slot2/Name/Label"));
        // After the refusal the list is exactly as it was at login.
        Assert.Equal(new[] { "ann", "ann_1" }, MainMenu.characters);
    }

    [Fact]
    public void J04_NewCharacterIsCreatedOnTheServerAndJoinsTheList()
    {
        ISFSObject created = null;
        GameServerStandIn.OnExtension("CHARACTER_CRTN", (p, user) =>
        {
            created = p;
            ISFSObject answer = Ok();
            // SLOT 1 puts the new character at index 1: the Slot2 label and
            // MainMenu.characters[1], which becomes "ann_1".
            answer.PutInt("SLOT", 1);
            return answer;
        });
        GameBoot.HostRoomScenes();
        MainMenu menu = LoginScreen.LogIn("Ann");
        GameBoot.RunUntil(() => Item.ItemManager.Instance.IsUserItemsReady); // their answers are in before the page sends its own
        LoginScreen.Click(menu, "Pages/CharacterSelect/NewButton");
        LoginScreen.WaitForPage(menu, PageType.Customize);
        LoginScreen.Type(menu, "Pages/Customize/FirstName", "Nova");
        LoginScreen.Click(menu, "Pages/Customize/FinishButton");
        LoginScreen.WaitForPage(menu, PageType.CharacterSelect);

        // The request carries the login name exactly as typed and the first name alone; the last
        // name is added only for display.
        Assert.Equal("Ann", created.GetUtfString("USERNAME"));
        Assert.Equal("Nova", created.GetUtfString("FIRSTNAME"));
        Assert.Equal("Nova " + MainMenu.lastName, LoginScreen.Text(menu, "Pages/CharacterSelect/Slot2/Name/Label"));
        Assert.Equal("ann_1", MainMenu.characters[1]);

        LoginScreen.Click(menu, "Pages/CharacterSelect/Slot2");
        LoginScreen.Click(menu, "Pages/CharacterSelect/PlayButton");
        GameBoot.RunUntil(() => GameCore.Instance.CurrentRoomObject != null && GameCore.Instance.CurrentRoomObject.IsReady, 60f);
        Assert.Equal("ann_1", GameCore.Instance.LocalUser.Name);
    }

    static ISFSObject Character(string username, string name, int level, StatsManager.Profession profession)
    {
        var c = new SFSObject();
        c.PutUtfString("USERNAME", username);
        c.PutUtfString("AVATAR", AvatarConfig.CreateDefault(true).ToString());
        c.PutUtfString("NAME", name);
        c.PutInt("LEVEL", level);
        c.PutInt("PROFESSION", (int)profession);
        return c;
    }

    static ISFSObject Ok()
    {
        var answer = new SFSObject();
        answer.PutUtfString("RESULT_CODE", "OK");
        return answer;
    }
}
