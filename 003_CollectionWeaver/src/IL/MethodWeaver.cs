using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;
using CollectionWeaver.Core;
using CollectionWeaver.Core.Bindings;
using CollectionWeaver.Extensions;

namespace CollectionWeaver.IL
{
    /// <summary>
    /// Rewrites one method body. Each call or callvirt of a List&lt;T&gt; member whose receiver is
    /// an included field, loaded by ldfld/ldsfld either right there or into a local that the
    /// receiver then reads, becomes
    /// <c>ldstr "Type.field"; call ListInterceptor&lt;T&gt;::Invoke&lt;Member&gt;(list, args..., fieldName)</c>.
    /// The receiver and argument loads stay where they are: the call instruction itself turns into
    /// the ldstr, so branches that targeted the call still run the whole redirected call.
    /// </summary>
    internal class MethodWeaver
    {
        #region Fields

        private const string ListTypeName = "System.Collections.Generic.List`1";

        private readonly WeaverOptions options;

        /// <summary>
        /// ListInterceptor&lt;T&gt; read from this library's own file. It is imported into each
        /// woven module separately.
        /// </summary>
        private TypeDefinition interceptorDefinition;

        #endregion

        public MethodWeaver(WeaverOptions options)
        {
            this.options = options;
        }

        #region Public Methods

        /// <summary>
        /// PatchedCount is the number of call sites redirected. SkippedCount counts the call sites
        /// on an included field that were left unchanged (no ListInterceptor counterpart, or a
        /// prefixed call), the List&lt;T&gt; calls whose receiver could not be traced in a method
        /// that loads an included field of that list type, and one for a method that failed.
        /// A failed method is left unchanged.
        /// </summary>
        public WeaverResult Weave(MethodDefinition method)
        {
            var result = new WeaverResult();
            try
            {
                var body = method.Body;
                if (!body.Instructions.Any(i => IsListCall(i, out _)))
                    return result;

                var flow = new FlowInfo(body);
                var rewrites = new List<(Instruction Call, string Key, MethodReference Invoke)>();

                foreach (var instruction in body.Instructions)
                {
                    if (!IsListCall(instruction, out var callee))
                        continue;

                    var listType = (GenericInstanceType)callee.DeclaringType;
                    var field = TraceField(method, instruction, listType, flow, out bool lost);
                    if (field is null)
                    {
                        if (lost && LoadsIncludedField(method, listType))
                        {
                            Log.Debug($"Skipped {callee.Name} in {method.FullName}: its list could not be traced");
                            result.SkippedCount++;
                        }
                        continue;
                    }

                    if (!options.IsIncluded(field))
                        continue;

                    var key = FieldKey.Of(field);
                    var invoke = FindInvoke(callee);
                    if (invoke is null || instruction.Previous?.OpCode.OpCodeType == OpCodeType.Prefix)
                    {
                        Log.Debug($"Skipped {callee.Name} on {key} in {method.FullName}: no interceptor for this call");
                        result.SkippedCount++;
                        continue;
                    }

                    rewrites.Add((instruction, key, ImportInvoke(method.Module, invoke, listType)));
                }

                if (rewrites.Count > 0)
                    Apply(body, rewrites);

                result.PatchedCount = rewrites.Count;
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to weave {method.FullName}: {ex.Message}");
                result.PatchedCount = 0;
                result.SkippedCount++;
            }
            return result;
        }

        #endregion

        #region Private Methods

        private static bool IsListCall(Instruction instruction, out MethodReference callee)
        {
            callee = instruction.Operand as MethodReference;
            return (instruction.OpCode.Code == Code.Call || instruction.OpCode.Code == Code.Callvirt)
                && callee is not null
                && callee.HasThis
                && callee.DeclaringType is GenericInstanceType listType
                && listType.ElementType.FullName == ListTypeName;
        }

        /// <summary>
        /// Finds the field that the call's receiver comes from. lost is true when the receiver, or
        /// the store of the local it reads, cannot be found on a single path.
        /// </summary>
        private static FieldReference TraceField(MethodDefinition method, Instruction call, GenericInstanceType listType, FlowInfo flow, out bool lost)
        {
            lost = false;
            var load = FindReceiver(call, flow);
            if (load is null)
            {
                lost = true;
                return null;
            }

            if (load.OpCode.IsLdloc())
            {
                var store = FindStore(method.Body, load, flow);
                if (store is null || flow.IsEntered(store))
                {
                    lost = true;
                    return null;
                }

                load = store.Previous;
                while (load is not null && load.OpCode.IsNeutral())
                    load = load.Previous;
            }

            if (load is null || !load.OpCode.IsFieldLoad() || !load.MatchCollectionLoad(method, listType.GenericArguments.ToArray()))
                return null;

            return (FieldReference)load.Operand;
        }

        /// <summary>
        /// Walks back from the call along the fall-through path, counting stack slots, to the
        /// instruction that pushed the receiver. Gives null when the walk meets an unconditional
        /// branch, a return or throw, or the method start, or when another path jumps into the
        /// walked range.
        /// </summary>
        private static Instruction FindReceiver(Instruction call, FlowInfo flow)
        {
            int need = call.GetStackPopCount();
            for (var current = call.Previous; current is not null; current = current.Previous)
            {
                if (EndsFlow(current))
                    return null;

                need -= current.GetStackPushCount();
                if (need <= 0)
                    return flow.IsEnteredOnlyFrom(current, call) ? current : null;

                need += current.GetStackPopCount();
            }
            return null;
        }

        /// <summary>
        /// The store whose value the local load reads: the nearest store of the slot on the
        /// straight path back, when nothing jumps in between, or else the slot's only store when
        /// its address is never taken.
        /// </summary>
        private static Instruction FindStore(MethodBody body, Instruction load, FlowInfo flow)
        {
            int? slot = load.GetLocalCodeIndex();
            for (var current = load; !flow.IsEntered(current);)
            {
                current = current.Previous;
                if (current is null || EndsFlow(current) || IsAddressOf(current, slot))
                    break;
                if (current.IsComplementaryStOf(load))
                    return current;
            }

            var stores = body.Instructions.Where(i => i.IsComplementaryStOf(load)).Take(2).ToList();
            return stores.Count == 1 && !body.Instructions.Any(i => IsAddressOf(i, slot)) ? stores[0] : null;
        }

        private static bool EndsFlow(Instruction instruction)
            => instruction.OpCode.IsUnconditionalBranch()
                || instruction.OpCode.FlowControl == FlowControl.Return
                || instruction.OpCode.FlowControl == FlowControl.Throw;

        private static bool IsAddressOf(Instruction instruction, int? slot)
            => (instruction.OpCode.Code == Code.Ldloca || instruction.OpCode.Code == Code.Ldloca_S)
                && (instruction.Operand as VariableReference)?.Index == slot;

        private bool LoadsIncludedField(MethodDefinition method, GenericInstanceType listType)
            => method.Body.Instructions.Any(i => i.OpCode.IsFieldLoad()
                && i.Operand is FieldReference field
                && field.FieldType.FullName == listType.FullName
                && options.IsIncluded(field));

        /// <summary>
        /// The static ListInterceptor&lt;T&gt; method named "Invoke" plus the member name with its
        /// first letter raised (get_Item gives InvokeGet_Item), taking the list, the member's
        /// parameters and the field name.
        /// </summary>
        private MethodDefinition FindInvoke(MethodReference callee)
        {
            var name = "Invoke" + char.ToUpperInvariant(callee.Name[0]) + callee.Name.Substring(1);
            var listType = (GenericInstanceType)callee.DeclaringType;

            return GetInterceptorDefinition().Methods.FirstOrDefault(m =>
                m.IsStatic && m.IsPublic && m.Name == name
                && m.Parameters.Count == callee.Parameters.Count + 2
                && listType.IsEquivalentTo(m.Parameters[0].ParameterType, listType)
                && callee.Parameters.Select((p, i) => p.ParameterType.IsEquivalentTo(m.Parameters[i + 1].ParameterType, listType)).All(match => match)
                && m.Parameters[m.Parameters.Count - 1].ParameterType.MetadataType == MetadataType.String);
        }

        private TypeDefinition GetInterceptorDefinition()
        {
            if (interceptorDefinition is null)
            {
                // Read from bytes so the library's file is not held open.
                var location = typeof(ListInterceptor<>).Assembly.Location;
                var module = ModuleDefinition.ReadModule(new MemoryStream(File.ReadAllBytes(location)));
                interceptorDefinition = module.GetType(typeof(ListInterceptor<>).FullName);
            }
            return interceptorDefinition;
        }

        /// <summary>
        /// ListInterceptor&lt;X&gt;::InvokeM as a static reference in the woven module, X being
        /// the list's own type arguments. Return and parameter types stay in the interceptor's T.
        /// </summary>
        private static MethodReference ImportInvoke(ModuleDefinition module, MethodDefinition invoke, GenericInstanceType listType)
        {
            var open = module.ImportReference(invoke);
            var host = new GenericInstanceType(open.DeclaringType);
            foreach (var argument in listType.GenericArguments)
                host.GenericArguments.Add(argument);

            var reference = new MethodReference(open.Name, open.ReturnType, host) { HasThis = false };
            foreach (var parameter in open.Parameters)
                reference.Parameters.Add(new ParameterDefinition(parameter.ParameterType));
            return reference;
        }

        /// <summary>
        /// Each call becomes the ldstr of its field name, followed by the new call. Macros are
        /// expanded first so that short branches can grow with the added instructions.
        /// </summary>
        private static void Apply(MethodBody body, List<(Instruction Call, string Key, MethodReference Invoke)> rewrites)
        {
            body.SimplifyMacros();
            var processor = body.GetILProcessor();
            foreach (var (call, key, invoke) in rewrites)
            {
                call.OpCode = OpCodes.Ldstr;
                call.Operand = key;
                processor.InsertAfter(call, processor.Create(OpCodes.Call, invoke));
            }
            body.OptimizeMacros();
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Where control can enter an instruction other than from the one before it: branch and
        /// switch sources, and exception handler and filter starts.
        /// </summary>
        private sealed class FlowInfo
        {
            private readonly Dictionary<Instruction, int> indices = new Dictionary<Instruction, int>();
            private readonly Dictionary<Instruction, List<Instruction>> sources = new Dictionary<Instruction, List<Instruction>>();
            private readonly HashSet<Instruction> handlerStarts = new HashSet<Instruction>();

            public FlowInfo(MethodBody body)
            {
                for (int i = 0; i < body.Instructions.Count; i++)
                {
                    var instruction = body.Instructions[i];
                    indices[instruction] = i;
                    var targets = instruction.Operand as Instruction[]
                        ?? (instruction.Operand is Instruction single ? new[] { single } : Array.Empty<Instruction>());
                    foreach (var target in targets)
                    {
                        if (!sources.TryGetValue(target, out var list))
                            sources[target] = list = new List<Instruction>();
                        list.Add(instruction);
                    }
                }

                foreach (var handler in body.ExceptionHandlers)
                {
                    if (handler.HandlerStart is not null)
                        handlerStarts.Add(handler.HandlerStart);
                    if (handler.FilterStart is not null)
                        handlerStarts.Add(handler.FilterStart);
                }
            }

            public bool IsEntered(Instruction instruction)
                => sources.ContainsKey(instruction) || handlerStarts.Contains(instruction);

            /// <summary>
            /// True when every instruction after first, up to and including last, is entered only
            /// by branches that sit within [first, last).
            /// </summary>
            public bool IsEnteredOnlyFrom(Instruction first, Instruction last)
            {
                int start = indices[first], end = indices[last];
                for (var current = first.Next; current is not null; current = current.Next)
                {
                    if (handlerStarts.Contains(current))
                        return false;
                    if (sources.TryGetValue(current, out var list) && list.Any(s => indices[s] < start || indices[s] >= end))
                        return false;
                    if (current == last)
                        break;
                }
                return true;
            }
        }

        #endregion
    }
}
