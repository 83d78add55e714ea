// Stand-in for the OnGUIPopup immediate-mode popup helper: the callers only declare fields of this type.
public class OnGUIPopup { }
