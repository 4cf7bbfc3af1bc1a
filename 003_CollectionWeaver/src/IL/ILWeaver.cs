/*
 * Walks every type that Mono.Cecil's GetAllTypes yields from the assembly's main module, nested
 * types included, and keeps those passing IsClassType. Each of their methods with a body goes to
 * one shared MethodWeaver, and every outcome is merged into a single WeaverResult.
 */
using Mono.Cecil;
using Mono.Cecil.Rocks;
using System.Linq;
using CollectionWeaver.Core;
using CollectionWeaver.Extensions;

namespace CollectionWeaver.IL
{
    public class ILWeaver
    {
        private readonly WeaverOptions weaverOptions;
        private readonly MethodWeaver methodWeaver;

        public ILWeaver(WeaverOptions weaverOptions)
        {
            this.weaverOptions = weaverOptions;
            this.methodWeaver = new MethodWeaver(this.weaverOptions);
        }

        public WeaverResult Weave(AssemblyDefinition assembly)
        {
            var module = assembly.MainModule;
            var result = new WeaverResult();

            foreach (var type in module.GetAllTypes().Where(t => t.IsClassType()))
            {
                // Abstract and extern methods have no body, so they are skipped.
                foreach (var method in type.Methods.Where(m => m.HasBody))
                {
                    result.Merge(methodWeaver.Weave(method));
                }
            }

            return result;
        }
    }
}
