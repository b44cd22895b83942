using QUALERIO.Controls;
using QUALERIO.Pages;

namespace QUALERIO
{
    /// <summary>
    /// The help of the pages.
    /// </summary>
    public static class SeHelp
    {
        /// <summary>
        /// Shows the help text of topic <paramref name="topicId"/> (the pages' HelpTopicId).
        /// </summary>
        public static void ShowHelp(int topicId)
        {
            string text = PageStrings.ResourceManager.GetString("Help" + topicId, PageStrings.Culture) ?? PageStrings.NoHelp;
            new CustomMessageWindow(text).ShowDialog();
        }
    }
}
