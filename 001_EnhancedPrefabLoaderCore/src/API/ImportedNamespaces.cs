// API.Lookup and API.Exceptions are imported by the loader's own files but hold no type yet; an
// empty declaration is enough for their using directives.
namespace EnhancedPrefabLoader.API.Lookup { }

namespace EnhancedPrefabLoader.API.Exceptions { }
