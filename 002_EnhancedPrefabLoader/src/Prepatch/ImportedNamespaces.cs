// EnumPatcher imports this namespace, which holds no type: Sanitize, which it uses, lives in
// EnhancedPrefabLoader.Shared.Extensions. An empty declaration is enough for the using directive.
namespace EnhancedPrefabLoader.Prepatch.Extensions { }
