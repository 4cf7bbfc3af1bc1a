/*
 * Runs the game once with a second plugin installed that uses the loader's API, plays a fixed
 * script of call commands, and checks each job against the shared log. Start is a class fixture,
 * so most facts read that one log through Output, which cuts out one command's lines. The script's
 * order matters: the mistake calls come after the good ones, and the uninstall runs last, so the
 * second Maintenance call sees the bundle gone while the first does not. J57, J59 and J62 start
 * their own run because they need changed content, extra clicks or another installed mod.
 */
using System.Text.RegularExpressions;
using EnhancedPrefabLoader.Tests.EndToEnd;

namespace EnhancedPrefabLoader.Tests.Jobs;

/// <summary>
/// The API jobs (J51-J62): another mod (tests/ApiTestPlugin, copied into the game's plugins) reaches
/// the loader through Epl.Api after the README start; its methods run with the game's call command.
/// </summary>
public sealed class ApiJobTests(ApiJobTests.Start start) : IClassFixture<ApiJobTests.Start>
{
    /// <summary>
    /// Every probe command starts with this. Output appends the call's arguments, so each call
    /// string a fact passes must match a script entry exactly.
    /// </summary>
    private const string Probe = "call ApiTestPlugin.ApiProbe.";

    /// <summary>One start on the README example for the jobs that need nothing else.</summary>
    public sealed class Start : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so the probe plugin is installed
        /// before Play starts the game.
        /// </summary>
        private readonly GameRun run = WithProbe(new GameRun());

        /// <summary>
        /// The full console output of the shared run, with each command echoed after '&gt; '.
        /// </summary>
        public string Log { get; }

        /// <summary>
        /// Play runs the commands in order and returns the log once the game quits. 'frames 5' lets
        /// five frames pass after the Content call before the next probe runs.
        /// </summary>
        public Start() => Log = run.Play([
            Probe + "LateSubscriber",
            Probe + "Owners ExampleFigurine ExampleCounter ExamplePlant ExampleSet example.content",
            Probe + "Content ExampleSet 4 ExampleCounter ExamplePlant", "frames 5",
            Probe + "Packs ExampleSetPack ExampleRare",
            Probe + "Watch ExampleSetPack ExampleCommon",
            Probe + "Prices ExampleFigurine ExampleSetPack ExampleSetBox example.content",
            Probe + "CardUI ExampleSet 4",
            Probe + "FurnitureAndDeco ExampleCounter ExamplePlant",
            Probe + "Maintenance example.content",
            // Harmless mistakes: base-game values, an unregistered value, an unknown bundle id.
            Probe + "Owners RareCardPack Shelf Plant Tetramon no.such.bundle",
            Probe + "Owners 123456 123456 123456 123456 example.content",
            Probe + "Content ExampleSet 9 Shelf ExamplePlant",
            Probe + "Packs RareCardPack Common",
            Probe + "Watch RareCardPack Common",
            Probe + "CardUI Tetramon 1",
            Probe + "FurnitureAndDeco ExampleCounter Plant",
            Probe + "Maintenance no.such.bundle",
            // The player uninstalls the example from the settings screen at the day's end.
            .. SaveAndSettingsTests.OpenTab, .. SaveAndSettingsTests.Uninstall, Probe + "Maintenance example.content",
            "quit"]);

        /// <summary>
        /// Ends the shared game run once every fact of the class has used its log.
        /// </summary>
        public void Dispose() => run.Dispose();
    }

    /// <summary>Installs the other mod's plugin into the game folder before its start.</summary>
    private static GameRun WithProbe(GameRun run) => run.Install("ApiTestPlugin");

    /// <summary>What one call printed: from its command line up to the next command.</summary>
    private string Output(string call)
    {
        // Matching the whole echoed line, newline included, keeps a call from matching a longer
        // one that starts the same way. When a call occurs twice, as Maintenance example.content
        // does, the first occurrence is taken.
        var at = start.Log.IndexOf($"> {Probe}{call}\n", StringComparison.Ordinal);
        // On failure the whole log becomes the message, which shows why the call was not found.
        Assert.True(at >= 0, start.Log);
        // The next '\n> ' marks where the following command's echo begins.
        var end = start.Log.IndexOf("\n> ", at + 1, StringComparison.Ordinal);
        // The last command has no later echo, so its slice runs to the end of the log.
        return start.Log[at..(end < 0 ? start.Log.Length : end)];
    }

    [Fact]
    public void J51_WaitsForLoading()
    {
        // The probe's Awake sees the API already set, but before content loading has finished.
        Assert.Contains("Awake: API set True, loading complete False", start.Log);
        // Single makes sure the loading-complete notice fires exactly once, listing only the
        // example bundle.
        Assert.Single(Regex.Matches(start.Log, @"Loading complete True: bundles \[example\.content\]"));
        // A subscriber added after loading finished is still called, and only once.
        Assert.Contains("=> complete True, late subscriber called 1 time(s)", Output("LateSubscriber"));
    }

    [Fact]
    public void J52_TellsWhichBundleOwnsWhat() => Assert.Contains(
        "=> item example.content, furniture example.content, deco example.content, expansion example.content, mod item True, restock True; " +
        "example.content: Example Content loaded True, items [ExampleFigurine, ExampleSetPack, ExampleSetBox], floors [Example Oak Floor=example.content mod True]",
        Output("Owners ExampleFigurine ExampleCounter ExamplePlant ExampleSet example.content"));

    [Fact]
    public void J53_ReadsRegisteredContent()
    {
        // The card asked for is number 4 of ExampleSet. The furniture and deco both read level 1
        // of 1 before J60's changes.
        Assert.Contains("=> card Volt Hawk foil True of 4, unlocked False, furniture ExampleCounter level 1 of 1, deco ExamplePlant level 1 of 1",
            Output("Content ExampleSet 4 ExampleCounter ExamplePlant"));
        // These lines are searched in the whole log, not in Content's output, so they may come out
        // during the frames that follow.
        foreach (var asset in new[] { "card back: ExampleCardBack", "foil mask: ExampleFoilMask", "card art: VoltHawk", "furniture icon: ExampleCounterIcon", "deco icon: ExamplePlantIcon" })
            Assert.Contains($"[Info:Api Test Plugin] {asset}\n", start.Log);
    }

    [Fact]
    public void J54_ConfiguresAndGeneratesPacks()
    {
        // The calls run in script order, so the pack weights here are those before the Watch probe
        // changes them.
        var output = Output("Packs ExampleSetPack ExampleRare");
        // The weight set first, then a pack of the custom generator, a god pack, and two packs without.
        Assert.Contains("normal {ExampleCommon=80, ExampleRare=5, ExampleSecret=2}", output);
        Assert.Contains("slot 1 {ExampleCommon=80, ExampleRare=5, ExampleSecret=2}", output);
        // Four packs are opened, and only the second is a god pack.
        Assert.Equal(["False", "True", "False", "False"], Regex.Matches(output, @"After ExampleSetPack: god (\w+)").Select(m => m.Groups[1].Value));
        Assert.Contains("=> custom [3], god pack of 7", output);
    }

    [Fact]
    public void J55_WatchesAndChangesEachPack()
    {
        // Once the weights are 1, 0 and 0, ExampleCommon is the only rarity left with weight. The
        // watched pack shows the single card 3, marked foil.
        var output = Output("Watch ExampleSetPack ExampleCommon");
        Assert.Contains("normal {ExampleCommon=1, ExampleRare=0, ExampleSecret=0}", output);
        Assert.Contains("After ExampleSetPack: god False, cards [3 foil]", output);
        Assert.Contains("=> [3 foil]", output);
    }

    [Fact]
    public void J56_SetsItemPricesAndLicences()
    {
        var output = Output("Prices ExampleFigurine ExampleSetPack ExampleSetBox example.content");
        // The cost is random. For example, with base 8 the pattern accepts from 8 up to below
        // 10.4, which is 8 × 1.3.
        Assert.Matches(@"=> cost (8|8\.\d+|9\.\d+|10(\.[0-3]\d*)?) of base 8, market 15; ", output);
        Assert.Contains("followed base 3, markup 0.5..0.7, box follows ExampleFigurine, licences [True:250/3], generator cost 30 market 30", output);
    }

    [Fact]
    public void J57_SetsCardPricesExpAndFoilChance()
    {
        // Needs its own run because it changes the example content before the start.
        using var run = WithProbe(new GameRun());
        // Sets HasRandomFoils on the first card expansion, in a copy of the example that only this
        // run uses.
        run.UseExampleCopy(d => d["CardExpansions"]![0]!["HasRandomFoils"] = true);
        // The same card and pack are asked for twice, with the last argument 1 and then 0. Then
        // follow a card number and an expansion that are not registered.
        var log = run.Play(Probe + "CardPrices ExampleSet 3 ExampleSetPack 1", Probe + "CardPrices ExampleSet 3 ExampleSetPack 0",
            Probe + "CardPrices ExampleSet 9 ExampleSetPack 0", Probe + "CardPrices Tetramon 1 ExampleSetPack 0", "quit");

        // The first pattern needs all seven pack cards marked foil, and the second needs none
        // marked.
        Assert.Matches(@"=> built-in True, generator 2 foil 200, exp 30, pack \[\d foil(, \d foil){6}\]\n", log);
        Assert.Matches(@"=> built-in True, generator 2 foil 200, exp 30, pack \[\d(, \d){6}\]\n", log);
        // Unregistered inputs come back as messages in the log, and the run carries on.
        Assert.Contains("9 is not a registered card in expansion ExampleSet.", log);
        Assert.Contains("Tetramon is not a registered card expansion.", log);
    }

    [Fact]
    public void J58_DrawsAModCardInAnotherModsCardUI() => Assert.Contains(
        "=> applied: foil under FoilMask, name shown False, mask set True; restored: foil under OtherModCard, name shown True",
        Output("CardUI ExampleSet 4"));

    [Fact]
    public void J59_AddsButtonsAtTheEndOfTheExpansionMenus()
    {
        // Both paths end in the cloned button name. The index picks that sibling, and [5] in the
        // picker differs from [6] in the binder.
        const string picker = "Canvas/CardExpansionSelectScreen/ScreenGrp/AnimGrp/Mask/FlowLayoutGroup/FlowContent/Tetramon_Button_CLONE";
        const string binder = "Canvas/CollectionBinderUI/ExpansionSelectScreen/Mask/FlowLayoutGroup/FlowContent/Tetramon_Button_CLONE";
        using var run = WithProbe(new GameRun());
        // MenuButtons registers the buttons before either screen opens. Each screen is then
        // opened, its button printed with 'tree', and clicked.
        var log = run.Play(Probe + "MenuButtons", "call CardExpansionSelectScreen.OpenScreen Tetramon", $"tree {picker}[5]", $"click {picker}[5]",
            "call CollectionBinderUI.OpenSortAlbumScreen 0 0 false", $"tree {binder}[6]", $"click {binder}[6]", "quit");

        // After the four base expansions and the example's category (and, in the binder, Graded Cards).
        Assert.Contains("[5]\nTetramon_Button_CLONE 'Api Generic'\n", log);
        // The label printed after the button name is the text given by the probe plugin.
        Assert.Contains("[6]\nTetramon_Button_CLONE 'Api Binder'\n", log);
        // Clicking runs the probe's callbacks, which log these lines.
        Assert.Contains("Generic button clicked", log);
        Assert.Contains("Binder button clicked", log);
    }

    [Fact]
    public void J60_ChangesFurnitureAndDecoPriceAndLevel() =>
        Assert.Contains("=> furniture 99 level 4/4, deco 7 level 5/5", Output("FurnitureAndDeco ExampleCounter ExamplePlant"));

    [Fact]
    public void J61_ResetsPricesAndTellsUninstalled()
    {
        // Output finds the first Maintenance call, made before the uninstall, so the bundle still
        // reads installed.
        var output = Output("Maintenance example.content");
        Assert.Contains("Reset prices for ", output);
        Assert.Contains("=> uninstalled False, prices reset True", output);
        // The clock is held at 21:00 once the day has ended; the day ends once.
        Assert.Single(Regex.Matches(start.Log, @"\[Info:Api Test Plugin\] Day ended\n"));
        // [\s\S] lets the match span lines. The uninstall notice must appear before the second
        // Maintenance call, which then reports it uninstalled.
        Assert.Matches(@"\[Info:Api Test Plugin\] Uninstalled example\.content\n[\s\S]*> call ApiTestPlugin\.ApiProbe\.Maintenance example\.content\n=> uninstalled True", start.Log);
    }

    [Fact]
    public void J62_ShopsAreReadyOnlyWithThePhoneMod()
    {
        // The shared run has no phone mod, so the probe logs that and the shops never report
        // ready.
        Assert.Contains("Phone Overhaul not found", start.Log);
        Assert.DoesNotContain("Shops ready", start.Log);

        // A separate run installs the phone mod next to the probe. The app must be registered
        // before the ready notice appears.
        using var run = WithProbe(new GameRun());
        run.Install("PhoneOverhaul");
        // Only quitting is needed, since registration and readiness happen during the start.
        Assert.Matches(@"Registered app example_shop [\s\S]*\[Info:Api Test Plugin\] Shops ready\n", run.Play("quit"));
    }

    [Fact]
    public void HarmlessMistakes()
    {
        // Base-game values give null owners. The unknown bundle gives empty lists rather than an
        // error.
        Assert.Contains("=> item null, furniture null, deco null, expansion null, mod item False, restock False; no.such.bundle: no info, items [], floors []",
            Output("Owners RareCardPack Shelf Plant Tetramon no.such.bundle"));
        // The number 123456 matches no registered value in any of the four lookups, while the real
        // bundle still resolves.
        Assert.Contains("=> item null, furniture null, deco null, expansion null, mod item False, restock False; example.content: Example Content",
            Output("Owners 123456 123456 123456 123456 example.content"));
        // Errors from the API show up as exception text in that call's output, and the script goes
        // on to its next command.
        Assert.Contains("ArgumentException: Shelf is not a registered furniture object.", Output("Content ExampleSet 9 Shelf ExamplePlant"));
        Assert.Contains("ArgumentException: RareCardPack is not a registered card pack item.", Output("Packs RareCardPack Common"));
        Assert.Contains("ArgumentException: Type RareCardPack is not a valid pack.", Output("Watch RareCardPack Common"));
        Assert.Contains("ArgumentException: Tetramon is not a registered EPL expansion.", Output("CardUI Tetramon 1"));
        Assert.Contains("ArgumentException: Plant is not a registered decoration object.", Output("FurnitureAndDeco ExampleCounter Plant"));
        // An unknown bundle is neither uninstalled nor has its prices reset.
        Assert.Contains("=> uninstalled False, prices reset False", Output("Maintenance no.such.bundle"));
    }
}
