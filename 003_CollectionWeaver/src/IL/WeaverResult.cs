namespace CollectionWeaver.IL
{
    /// <summary>
    /// Counts of List&lt;T&gt; call sites on included fields: those redirected to
    /// ListInterceptor&lt;T&gt;, and those left as they were because they could not be mapped or
    /// traced.
    /// </summary>
    public class WeaverResult
    {
        public int PatchedCount { get; internal set; }

        public int SkippedCount { get; internal set; }

        /// <summary>
        /// Adds the other result's counts to this one; a null result adds nothing.
        /// </summary>
        public void Merge(WeaverResult other)
        {
            if (other is null)
                return;

            PatchedCount += other.PatchedCount;
            SkippedCount += other.SkippedCount;
        }
    }
}
