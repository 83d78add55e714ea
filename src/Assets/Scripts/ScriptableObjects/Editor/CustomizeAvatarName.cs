/*
 * Fetches surname parts from the game API at start, then marks the data ready and fills the
 * last-name label. The first-name field is copied into MainMenu's static name on demand.
 */
using UnityEngine;
using SimpleJSON;
using System.Collections;


public class CustomizeAvatarName : MonoBehaviour
{
	public UILabel lastNameLabel;
	public UIInput firstnameField;
	JSONArray PreLastname;
	JSONArray PostLastname;
	bool fetched;
	
	private IEnumerator Start()
	{
        fetched = false;
        var headers = new System.Collections.Generic.Dictionary<string, string>();
        headers.Add("Content-Type", "application/json");
        WWW www = new WWW(Singleton<GameCore>.Instance.gameVersion.aetherlightApiUrl + "/user/lastnames", null, headers);
        yield return www;
        JSONNode data;
        // On any request error a built-in list with the same pre and post arrays is parsed
        // instead, so the lookups below still find arrays.
        if (string.IsNullOrEmpty(www.error))
        {
            data = JSON.Parse(www.text);
        }
        else
        {
            data = JSON.Parse("{pre: [Amber,Buckle,Burn,Cable,Under,Vest,Von,Wrench],post:[apple,brick,bridge,bucket,burst,cabbage,cape,clock,clunk,craft,crash,shine,shoe,snap,song,spark,speaker,spinner,spot,stove,toaster,toe,top,tripe,test,view,walker,widget]}");
            Debug.Log(www.error);
        }
		this.PreLastname = data["pre"].AsArray;
		this.PostLastname = data["post"].AsArray;
		this.fetched = true;
		this.NextName();
	}
	
	public void NextName()
	{
		// Calls made before the fetch finishes do nothing; once ready, the label and
		// MainMenu.lastName always get the same fixed surname.
		if (fetched)
		{
			var s = "Lenslook";
			this.lastNameLabel.text = s;
			MainMenu.lastName = s;
		}
	}
	
	public void UpdateFirstName()
	{
		MainMenu.firstName = firstnameField.value;
	}
}
