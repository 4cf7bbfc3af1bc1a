/*
 * Rotates short text messages on the loading screen. Initialize finds the screen's text object and
 * fills a message pool, Start runs a coroutine on a host MonoBehaviour, and Stop halts it. Each
 * cycle fades the text out over two seconds, sets a randomly drawn message as the Localize term,
 * then fades it back in over two seconds. Messages are drawn without repeats until the pool is
 * empty, and then the pool is rebuilt from the full list.
 */
using EnhancedPrefabLoader.Shared.Extensions;
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EnhancedPrefabLoader.Core.LoadingPipeline
{
    internal class LoadingScreenMessageService
    {
        /// <summary>
        /// Non-null only while a coroutine launched by Start has not been ended through Stop; Start
        /// checks it to refuse a second run.
        /// </summary>
        private Coroutine activeRoutine;
        private Localize localize;
        private TextMeshProUGUI textMeshPro;
        /// <summary>
        /// Holds the messages not yet shown in the current round. It starts empty, so CycleMessages
        /// refills it even if Initialize was never called.
        /// </summary>
        private List<string> loadingMessages = new List<string>();

        /// <summary>
        /// Needs LoadingScreen.Instance with a child at ScreenGrp/AnimGrp/Text; if Find returns
        /// null, the GetComponent calls throw. Either component may still be missing, and
        /// CycleMessages skips the parts that need it.
        /// </summary>
        public void Initialize()
        {
            var textObj = LoadingScreen.Instance.transform.Find("ScreenGrp/AnimGrp/Text");
            localize = textObj.GetComponent<Localize>();
            textMeshPro = textObj.GetComponent<TextMeshProUGUI>();
            loadingMessages = BuildMessageList();
        }

        /// <summary>
        /// Builds a new list on every call, so removing entries from the pool never affects the
        /// next refill.
        /// </summary>
        private static List<string> BuildMessageList()
        {
            return new List<string>
            {
                "Rigging the booster pack RNG...",
                "Randomizing your binder sorting...",
                "Refusing to read the IKEA instructions...",
                "Resealing packs after removing rares...",
                "Calculating exactly how much you've spent on cardboard...",
                "Reminding players that deodorant is not optional...",
                "Adjusting card prices based on a single Reddit post...",
                "Un-sticking a customer from the entrance door...",
                "Alphabetizing the commons... again...",
                "Convincing customers that 'Near Mint' is a state of mind...",
                "Simulating the smell of a competitive local tournament...",
                "Scanning for customers trying to pay in loose change and buttons...",
                "Calculating the odds of a customer actually using the trash can...",
                "Debating whether a 9.5 is 'Basically a 10' or 'Basically a 1'...",
                "Pretending that bulk commons are 'premium inventory'...",
                "Setting up the 'Kids Only' tournament that's 90% adults...",
                "Explaining that water damage doesn't count as 'natural weathering'...",
                "Polishing the display case no one ever buys from...",
                "Restocking energy drinks for the Friday Night Magic grinders...",
                "Teaching new players that 'proxy' isn't a swear word...",
                "Explaining why we don't accept Monopoly money...",
                "Counting how many times someone's touched a card without buying it...",
                "Preparing the 'I know what I have' customer speech...",
                "Hiding the valuable cards from the guy who 'just wants to look'...",
                "Sweeping up crushed Doritos from under the gaming tables...",
                "Resetting the 'Days Since Last Rules Argument' counter to zero...",
                "Listening to someone explain their 'unbeatable' deck for 20 minutes...",
                "Nodding along while someone explains card value from 2003...",
                "Pretending to care about your pulls from a pack you opened in store...",
                "Calculating trade-in value: 'Best I can do is $3 store credit'...",
                "Stocking sleeves that will be out of stock in 4 minutes...",
                "Reorganizing singles that customers dumped back in the wrong box...",
                "Preparing the 'We're not a daycare' announcement...",
                "Checking if that's a legitimate grading or just a guy with a sharpie...",
                "Explaining that 'vintage' means old, not valuable...",
                "Pretending we haven't memorized every regular's usual order...",
                "Straightening the playmat display for the hundredth time today...",
                "Updating the tournament bracket that's already wrong...",
                "Practicing the 'Sorry, we're out of stock' face...",
                "Arranging deck boxes by color because someone will complain if we don't...",
                "Calculating how many packs until someone pulls something good...",
                "Preparing the 'Store credit only' policy speech...",
                "Watching someone shuffle the same deck for 10 minutes...",
                "Explaining why opened product can't be returned...",
                "Setting up chairs for an event that starts in 3 hours...",
                "Answering 'Do you buy cards?' for the 50th time today...",
                "Ignoring 42 redundant compiler warnings...",
                "Translating 'Developer Spaghetti' into 'Player Features'...",
                "Replacing 'Bugs' with 'Surprise Mechanics'...",
                "Feeding the hamster that powers the loading bar...",
                "Checking if the mod is still compatible with the base game...",
                "Distracting the player with funny text so they don't notice the lag...",
                "Fixing one bug, creating seventeen new ones...",
                "Discovering our mod conflicts with itself somehow...",
                "Duct taping our mod onto the existing duct tape...",
                "Asking ChatGPT for more loading screen messages...",
                "As seen on Real Civil Engineer...",
            };
        }

        public void Start(MonoBehaviour host)
        {
            // Calling Start again while a rotation runs only logs an error, and the existing
            // coroutine keeps going.
            if (activeRoutine != null) { ModLogger.Error("Message rotator has already been started."); return; }
            activeRoutine = host.StartCoroutine(CycleMessages());
        }

        public void Stop(MonoBehaviour host)
        {
            // Clearing the handle lets a later Start launch a new rotation; calling Stop when
            // nothing runs does nothing.
            if (activeRoutine != null) { host.StopCoroutine(activeRoutine); activeRoutine = null; }
        }

        private IEnumerator CycleMessages()
        {
            while (true)
            {
                // Without a TextMeshProUGUI there are no fades, so each pass reaches only the
                // one-frame yield below and picks a new message every frame.
                if (textMeshPro != null) yield return FadeText(1f, 0f, 2f);
                if (loadingMessages.Count == 0) loadingMessages = BuildMessageList();
                // Random.Range with int arguments excludes the upper bound, so with three messages
                // left the index is 0, 1 or 2.
                int i = Random.Range(0, loadingMessages.Count);
                if (localize != null) localize.Term = loadingMessages[i];
                // Taking the drawn entry out of the pool keeps it from repeating until the pool
                // empties and the Count check above refills it.
                loadingMessages.SwapAndRemove(i);
                if (textMeshPro != null) yield return FadeText(0f, 1f, 2f);
                // Makes sure at least one frame passes on every pass, so the endless loop cannot
                // spin inside a single frame when both fades are skipped.
                yield return null;
            }
        }

        /// <summary>
        /// Changes only the alpha of the text color and keeps the RGB read at the start of the
        /// fade. Example: a fade from 1 to 0 over 2 seconds with 0.5-second frames gives alphas
        /// 0.75, 0.5, 0.25 and 0.
        /// </summary>
        private IEnumerator FadeText(float startAlpha, float endAlpha, float duration)
        {
            var elapsed = 0f;
            var color = textMeshPro.color;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                // Mathf.Lerp clamps its fraction to 0..1, so a last frame that runs past duration
                // cannot push alpha beyond endAlpha.
                var t = Mathf.Lerp(startAlpha, endAlpha, elapsed / duration);
                color.a = t;
                textMeshPro.color = color;
                yield return null;
            }
            // Sets the exact target alpha, even when duration is zero or less and the loop never
            // ran.
            color.a = endAlpha;
            textMeshPro.color = color;
        }
    }
}
