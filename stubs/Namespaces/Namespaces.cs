// Stand-in for namespaces that src/ files import but use nothing from (outside packages absent here, and
// game namespaces of which nothing is left):
// each holds one marker type, because a namespace with no type does not exist in a compiled assembly.

namespace Logger { public static class NamespaceMarker { } }
namespace BitStream { public static class NamespaceMarker { } }
namespace Prototyping { public static class NamespaceMarker { } }
namespace XMLUtilities { public static class NamespaceMarker { } }
namespace SplineGameObject { public static class NamespaceMarker { } }
namespace LuaInterface { public static class NamespaceMarker { } }
namespace Jboy { public static class NamespaceMarker { } }
namespace Ace.Framework { public static class NamespaceMarker { } }
namespace Dialogue { public static class NamespaceMarker { } }
namespace UIConstructs { public static class NamespaceMarker { } }
namespace Tutorial { public static class NamespaceMarker { } }
namespace Core.Input { public static class NamespaceMarker { } }
namespace effect { public static class NamespaceMarker { } }
namespace TMPro { public static class NamespaceMarker { } }
namespace RSG { public static class NamespaceMarker { } }
namespace EnhancedFramework.Logger { public static class NamespaceMarker { } }
namespace Articy.Eltalin_Heist { public static class NamespaceMarker { } }
namespace Articy.TheEducationApp { public static class NamespaceMarker { } }
namespace Clans.Fabric { public static class NamespaceMarker { } }
namespace FilmStudio { public static class NamespaceMarker { } }
namespace UIExt.Dictionaries { public static class NamespaceMarker { } }
namespace AssetBundles { public static class NamespaceMarker { } }
namespace Analytics { public static class NamespaceMarker { } }
namespace Avatar { public static class NamespaceMarker { } }
namespace SFSClasses { public static class NamespaceMarker { } }
namespace QuestExtensions { public static class NamespaceMarker { } }
namespace Logging { public static class NamespaceMarker { } }
namespace Rooms { public static class NamespaceMarker { } }
namespace Rooms.Ftue { public static class NamespaceMarker { } }
namespace UI { public static class NamespaceMarker { } }
namespace UI.Battle { public static class NamespaceMarker { } }
namespace Vectrosity { public static class NamespaceMarker { } }
namespace BeldaRel.Effects { public static class NamespaceMarker { } }
namespace BeldaRel.FunGraph.Definitions { public static class NamespaceMarker { } }
namespace BeldaRel.FunGraph { public static class NamespaceMarker { } }
namespace com.bradatec.quest { public static class NamespaceMarker { } }

// The target of an unused alias (using StringExt = Expansions.Serialization.StringExtensions;).
namespace Expansions.Serialization { public static class StringExtensions { } }
