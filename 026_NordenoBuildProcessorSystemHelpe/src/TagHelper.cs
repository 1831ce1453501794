using System;
using System.Text;
#if !CF
using Zendeno;
#else
using Print3d.Management.BuildProcessing.CF;
#endif

namespace Nordeno.BuildProcessor.System.Helpers
{
    #region Help classes

    /// <summary>
    /// tag information structure
    /// </summary>
    public struct TagInformation
    {
        /// <summary>
        /// tag name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// tag description
        /// </summary>
        public string Description { get; set; }
    }

    /// <summary>
    /// tag traits
    /// </summary>
    [InternalUse]
    public struct TagTraits
    {
        /// <summary>
        /// tag prefix
        /// </summary>
        public string Prefix { get; set; }

        /// <summary>
        /// tag suffix
        /// </summary>
        public string Suffix { get; set; }

        /// <summary>
        /// is prefix and suffix matching ignore case
        /// </summary>
        public bool IgnoreCase { get; set; }
    }
    #endregion

    #region Abstract classes

    /// <summary>
    /// abstract class for custom tag value provider
    /// </summary>
    public abstract class TagValueProvider
    {
        /// <summary>
        /// get tag value
        /// </summary>
        /// <param name="tagName"></param>
        /// <returns></returns>
        public virtual object GetTagValue(string tagName)
        {
            if (tagName == null)
                throw new ArgumentNullException("tagName");

            return null;
        }
    }
    #endregion

    #region Public classes

    /// <summary>
    /// tags helper class
    /// </summary>
    [InternalUse]
    public static class TagHelper
    {
        /// <summary>
        /// expand tags
        /// </summary>
        /// <param name="text">tags will be expanded</param>
        /// <param name="valueProvider">tag value provider</param>
        /// <param name="traits">tag traits</param>
        /// <returns>expanded tag or old value if tag was not expanded</returns>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> or <paramref name="valueProvider"/> is null</exception> 
        /// <exception cref="ArgumentException">Invalid tag traits</exception> 
        public static string ExpandTags(string text, TagValueProvider valueProvider, TagTraits traits)
        {
            if (text == null)
                throw new ArgumentNullException("text");
            if (valueProvider == null)
                throw new ArgumentNullException("valueProvider");
            if (string.IsNullOrEmpty(traits.Prefix) || string.IsNullOrEmpty(traits.Suffix))
                throw new ArgumentException("Invalid tag traits.");

            StringComparison comparisonType = traits.IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            
            // find start of first tag
            int index = text.IndexOf(traits.Prefix, comparisonType);
            if (index < 0)
                return text;

            var processed = new StringBuilder(text.Length * 2);

            int lastProcessedIndex = 0;
            while (lastProcessedIndex < text.Length)
            {
                // find first tag
                if (index >= 0)
                {
                    // find last tag char
                    int endIndex = text.IndexOf(traits.Suffix, index + traits.Prefix.Length, comparisonType);
                    if (index < endIndex)
                    {
                        string tagName = text.Substring(index + traits.Prefix.Length, endIndex - index - traits.Prefix.Length);
                        object tagValue = valueProvider.GetTagValue(tagName);
                        if (tagValue != null)
                        {
                            // append text before tag
                            processed.Append(text, lastProcessedIndex, index - lastProcessedIndex);

                            // append tag value
                            processed.Append(tagValue);
                        }
                        else
                            processed.Append(text, lastProcessedIndex, endIndex - lastProcessedIndex + traits.Suffix.Length);


                        lastProcessedIndex = endIndex + traits.Suffix.Length;
                        index = text.IndexOf(traits.Prefix, lastProcessedIndex, comparisonType);
                        continue;
                    }
                }

                // append not processed text
                processed.Append(text, lastProcessedIndex, text.Length - lastProcessedIndex);
                break;
            }

            return processed.ToString();
        }
    }
    #endregion
}
