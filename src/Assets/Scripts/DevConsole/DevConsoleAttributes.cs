using System;

/// <summary>
/// Marker attributes with no members; they change nothing unless code reads them from methods by
/// reflection.
/// </summary>
public class DevConsoleIgnoreAttribute : Attribute {} 	//Ignore method in showing in autocomplete or interpretting - for private/staffonly functions only (like FBTestComplete)

public class DevConsoleRecordingAttribute : Attribute {}		//Record this method, for macros, add color to background or record beg/end

public class DevConsoleArtAttribute : Attribute {}				//Adds text to front of art relayted comand

public class DevConsoleNonEssential : Attribute {}				//Adds NE To function so I don't have to remember

public class DevConsoleCraftingRelated : Attribute {}			//Method is heavily crafting related

public class DevConsoleQA : Attribute {}						//QA specific methods
