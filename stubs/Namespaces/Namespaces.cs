// Stand-in for namespaces that the scripts import but whose types nothing uses (Grubs.*, Puzzlor,
// Ez.UI, Ez.IO, UnityEngine.Rendering, HutongGames.PlayMaker.Actions). Each holds only an internal
// marker, because a namespace with no type at all is not visible from another assembly.
namespace Grubs.App { internal static class Namespace { } }
namespace Grubs.Popups { internal static class Namespace { } }
namespace Grubs.Services.Mailer { internal static class Namespace { } }
namespace Grubs.Inventory { internal static class Namespace { } }
namespace Puzzlor { internal static class Namespace { } }
namespace Ez.UI { internal static class Namespace { } }
namespace Ez.IO { internal static class Namespace { } }
namespace UnityEngine.Rendering { internal static class Namespace { } }
namespace HutongGames.PlayMaker.Actions { internal static class Namespace { } }
