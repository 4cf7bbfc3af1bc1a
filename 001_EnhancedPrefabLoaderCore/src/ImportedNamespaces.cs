// These namespaces are imported by the plugin's own files but hold no type; an empty declaration
// is enough for their using directives.
namespace EnhancedPrefabLoader.Core.Models.Media { }

namespace EnhancedPrefabLoader.Core.Runtime { }

namespace EnhancedPrefabLoader.Core.Logging { }

namespace EnhancedPrefabLoader.Core.Registries { }

namespace EnhancedPrefabLoader.Core.Scripting { }

namespace EnhancedPrefabLoader.Core.Collection { }

namespace EnhancedPrefabLoader.Core.Cards.Services { }

namespace CollectionWeaver.Core.Models.Core { }
