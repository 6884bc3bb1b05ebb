// Sub-namespaces of the studio's framework that src names only in using lines; no type in them is
// referenced, so each holds an empty marker.
namespace Lanmevia.Attributes { internal static class NamespaceMarker { } }
namespace Lanmevia.BaseScripts { internal static class NamespaceMarker { } }
namespace Lanmevia.CommonExtensions { internal static class NamespaceMarker { } }
namespace Lanmevia.CommonExtensions.Utility { internal static class NamespaceMarker { } }
namespace Lanmevia.EditorTools { internal static class NamespaceMarker { } }
namespace Lanmevia.Helpers { internal static class NamespaceMarker { } }
namespace Lanmevia.PlayerPrefsWrapper { internal static class NamespaceMarker { } }
namespace Lanmevia.GreatOutdoors { internal static class NamespaceMarker { } }
namespace Lanmevia.Singletons { internal static class NamespaceMarker { } }
namespace Lake.AI { internal static class NamespaceMarker { } }
namespace UnityPlatformFunc { internal static class NamespaceMarker { } }
namespace GraphLogger { internal static class NamespaceMarker { } }
namespace MysteryOf1986 { internal static class NamespaceMarker { } }
namespace Utilities { internal static class NamespaceMarker { } }
namespace Scripts.NPC { internal static class NamespaceMarker { } }
namespace Framework { internal static class NamespaceMarker { } }
namespace Interfaces { internal static class NamespaceMarker { } }
namespace Plugins.CommonExtensions.Scripts { internal static class NamespaceMarker { } }
namespace Cinematic { internal static class NamespaceMarker { } }
namespace NavMeshBuilder { internal static class NamespaceMarker { } }
namespace RPGPickups { internal static class NamespaceMarker { } }
