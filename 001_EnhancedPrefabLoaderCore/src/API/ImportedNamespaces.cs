// API.Exceptions is imported by the loader's own files but holds no type yet; an empty
// declaration is enough for its using directive.
namespace EnhancedPrefabLoader.API.Exceptions { }
