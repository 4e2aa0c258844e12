namespace TaldeRo.RelevanceFeedback
{
    /// <summary>
    /// The block files of an offline part's database: images/&lt;n&gt;_s.jpg and images/&lt;n&gt;_t.jpg.
    /// </summary>
    public static class BlockFiles
    {
        /// <summary>
        /// Removes the block files from number first on, as far as their thumbnails run without a
        /// gap: those of an earlier, larger build, so that the next start counts only the blocks
        /// of this one.
        /// </summary>
        public static void DeleteFrom(Profile.IStorageComponent storage, int first)
        {
            for (int stale = first; ; ++stale)
            {
                bool exists;
                storage.ExistsFile("images", stale + "_t.jpg", out exists);
                if (!exists)
                    break;
                storage.DeleteFile("images", stale + "_s.jpg");
                storage.DeleteFile("images", stale + "_t.jpg");
            }
        }
    }
}
