/*
 * Weaves a small sample assembly with ILWeaver and loads the result in a collectible context. It
 * then checks that list calls on included fields go through ListInterceptor to the registered
 * handlers, while an excluded field keeps plain List behaviour. IntHandler and NameHandler record
 * every call and alter their answers in ways that can be recognised, so each asserted value shows
 * which path it took. The second test registers attribute-marked handlers found in this test
 * assembly and checks that routing follows the field name.
 */
using System.Runtime.Loader;
using CollectionWeaver;
using CollectionWeaver.Core;
using CollectionWeaver.IL;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Xunit;

namespace EnhancedPrefabLoader.Tests.Weaver;

public class CollectionWeaverTests
{
    /// <summary>
    /// Claims the sample's int fields, the excluded m_Plain too: were m_Plain woven, its calls
    /// would come here and give changed answers.
    /// </summary>
    private sealed class IntHandler : ListInterceptorHandler<int>
    {
        public List<string> Calls { get; } = new();

        public override bool ShouldHandleCall(string fieldName) => fieldName is "Shop.m_Counts" or "Shop.m_Stock" or "Shop.m_Plain";

        public override int Count(List<int> list, string fieldName)
        {
            Calls.Add($"Count {fieldName}");
            // One more than the real count; for example, 3 entries report 4.
            return list.Count + 1;
        }

        public override int GetItem(List<int> list, int index, string fieldName)
        {
            Calls.Add($"GetItem {fieldName}");
            // Ten times the stored value, or 7 for an index past the end.
            return index < list.Count ? list[index] * 10 : 7;
        }

        public override void SetItem(List<int> list, int index, int value, string fieldName)
        {
            Calls.Add($"SetItem {fieldName}");
            // Stores one more than given, so SetCount(0, 5) leaves 6.
            list[index] = value + 1;
        }

        public override void Add(List<int> list, int value, string fieldName)
        {
            Calls.Add($"Add {fieldName}");
            // Stores twice the value, so AddCount(9) appends 18.
            list.Add(value * 2);
        }
    }

    private sealed class NameHandler : ListInterceptorHandler<string>
    {
        public List<string> Calls { get; } = new();

        public override bool ShouldHandleCall(string fieldName) => fieldName == "Shop.s_Names";

        public override bool Contains(List<string> list, string value, string fieldName)
        {
            Calls.Add($"Contains {fieldName}");
            // Reports "z" as present whatever the list holds.
            return value == "z" || list.Contains(value);
        }
    }

    [Fact]
    public void Weave_RedirectsIncludedFieldCallsToHandlers()
    {
        var dir = Directory.CreateTempSubdirectory("weaver-").FullName;
        // Collectible so that finally can unload it before the folder holding the woven file is
        // deleted.
        var context = new AssemblyLoadContext("woven-sample", isCollectible: true);
        try
        {
            var wovenPath = Path.Combine(dir, "WeaverSample.dll");
            WeaverResult result;
            // The sample is read, woven and written inside this block, and its definition is
            // disposed before the woven copy is loaded from the file.
            using (var assembly = AssemblyDefinition.ReadAssembly(Path.Combine(AppContext.BaseDirectory, "WeaverSample.dll")))
            {
                // As the patcher does: Cecil resolves from beside the weaver's own assembly.
                ((BaseAssemblyResolver)assembly.MainModule.AssemblyResolver).AddSearchDirectory(Path.GetDirectoryName(typeof(ILWeaver).Assembly.Location));
                // m_Plain is left out of the options, so its calls are not woven.
                var options = new WeaverOptions().IncludeField("Shop.m_Counts").IncludeField("Shop.s_Names").IncludeField("Shop.m_Stock");
                result = new ILWeaver(options).Weave(assembly);

                // The shape 001's transpiler matches: the receiver load stays, the key is pushed right before the call.
                var call = assembly.MainModule.GetType("Shop").Methods.Single(m => m.Name == "GetCount").Body.Instructions
                    .Single(i => i.Operand is MethodReference { Name: "InvokeGet_Item" });
                Assert.Equal(OpCodes.Call, call.OpCode);
                Assert.Equal("Shop.m_Counts", call.Previous.Operand);
                // Three instructions back sits the ldfld of m_Counts; between it and the key lies
                // the index argument of get_Item.
                Assert.Equal(OpCodes.Ldfld, call.Previous.Previous.Previous.OpCode);

                assembly.Write(wovenPath);
            }

            // Count, get_Item, set_Item, Add, Contains and the local's Count and get_Item; Capacity has no interceptor.
            Assert.Equal(7, result.PatchedCount);
            // Capacity is the one skipped call.
            Assert.Equal(1, result.SkippedCount);

            var ints = new IntHandler();
            var names = new NameHandler();
            ListInterceptor<int>.RegisterHandler(ints);
            ListInterceptor<string>.RegisterHandler(names);

            var shopType = context.LoadFromAssemblyPath(wovenPath).GetType("Shop")!;
            var shop = Activator.CreateInstance(shopType)!;
            object Call(string method, params object[] args) => shopType.GetMethod(method)!.Invoke(shop, args)!;
            List<int> Raw(string field) => (List<int>)shopType.GetField(field)!.GetValue(shop)!;

            // m_Counts starts with three entries, so the handler reports 3 + 1.
            Assert.Equal(4, Call("CountCounts"));
            // Index 1 holds 2, which is read as 2 × 10.
            Assert.Equal(20, Call("GetCount", 1));
            Call("SetCount", 0, 5);
            Call("AddCount", 9);
            // Index 0 became 5 + 1 and Add appended 9 × 2; the raw field shows the handler's
            // writes.
            Assert.Equal(new[] { 6, 2, 3, 18 }, Raw("m_Counts"));
            Assert.Equal(true, Call("HasName", "z"));
            // m_Stock holds two entries, but Count reports 3, so the loop reads three items: 4 ×
            // 10, 5 × 10 and 7 past the end.
            Assert.Equal(40 + 50 + 7, Call("SumStock"));

            // The excluded field keeps plain list behaviour although the handler would claim it.
            Assert.Equal(3, Call("PlainCount"));
            Assert.Equal(2, Call("GetPlain", 1));

            // The recorded order shows SumStock checking Count before each GetItem, and once more
            // when the loop ends.
            Assert.Equal(new[]
            {
                "Count Shop.m_Counts", "GetItem Shop.m_Counts", "SetItem Shop.m_Counts", "Add Shop.m_Counts",
                "Count Shop.m_Stock", "GetItem Shop.m_Stock", "Count Shop.m_Stock", "GetItem Shop.m_Stock",
                "Count Shop.m_Stock", "GetItem Shop.m_Stock", "Count Shop.m_Stock",
            }, ints.Calls);
            Assert.Equal(new[] { "Contains Shop.s_Names" }, names.Calls);
        }
        finally
        {
            // Unloads the context before deleting the folder that holds the woven file.
            context.Unload();
            Directory.Delete(dir, true);
        }
    }

    /// <summary>
    /// Gives this test its own ListInterceptor&lt;RoutedItem&gt;, separate from the int and string
    /// ones above.
    /// </summary>
    public sealed class RoutedItem
    {
    }

    /// <summary>
    /// The attribute is what RegisterFromAssembly looks for when it scans the test assembly.
    /// </summary>
    [InterceptorHandler]
    public sealed class RoutedItemHandler : ListInterceptorHandler<RoutedItem>
    {
        public override bool ShouldHandleCall(string fieldName) => fieldName == "Routing.m_Claimed";

        /// <summary>
        /// A claimed field's count is always 42, whatever the list holds.
        /// </summary>
        public override int Count(List<RoutedItem> list, string fieldName) => 42;
    }

    [Fact]
    public void RegisterFromAssembly_RoutesOnlyClaimedFields()
    {
        InterceptorRegistry.RegisterFromAssembly(typeof(CollectionWeaverTests).Assembly);
        var list = new List<RoutedItem> { new() };

        Assert.Contains(ListInterceptor<RoutedItem>.Handlers, h => h is RoutedItemHandler);
        Assert.Equal(42, ListInterceptor<RoutedItem>.InvokeGet_Count(list, "Routing.m_Claimed"));
        // An unclaimed field falls back to the list's real count, 1.
        Assert.Equal(1, ListInterceptor<RoutedItem>.InvokeGet_Count(list, "Routing.m_Other"));
    }
}
