using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using System.Xml.Linq;
#if !CF
using System.Globalization;
using Zendeno;
#endif

namespace Nordeno.BuildProcessor.System.Helpers
{
    /// <summary>
    /// class for job tags manipulation
    /// </summary>
    public static class Tags
    {
        #region Constants

        /// <summary>
        /// Print3D file namespace
        /// </summary>
        private const string Print3DNamespace = "urn:Print3D";

        /// <summary>
        /// Escape character
        /// </summary>
        private const char EscapeCharacter = '%';
        #endregion

        #region Private structures

        /// <summary>
        /// known tag structure
        /// </summary>
        private struct KnownTag
        {
            /// <summary>
            /// tag information 
            /// </summary>
            public TagInformation Information { get; set; }

            /// <summary>
            /// tag value
            /// </summary>
            public Func<object> Value { get; set; }
        }

        #endregion

        #region Private fields

        /// <summary>
        /// known tag value provider
        /// </summary>
        private static readonly KnownTagValueProvider _knownTagValueProvider;

        /// <summary>
        /// tags traits
        /// </summary>
        private static readonly TagTraits _tagTraits;

        /// <summary>
        /// tags names and descriptions
        /// </summary>
        private static readonly IEnumerable<KnownTag> _knownTags;
        #endregion


        /// <summary>
        /// construct a tag with escape characters on both sides for a tag name
        /// </summary>
        /// <param name="tagName">tag to escape</param>
        /// <returns>an escaped tag</returns>
        /// <exception cref="ArgumentNullException">tagName is null</exception>
        public static string EscapeTag(string tagName)
        {
            if (tagName == null)
                throw new ArgumentNullException("tagName");

            return string.Format(CultureInfo.InvariantCulture, "{0}{1}{0}", EscapeCharacter, tagName);
        }

        /// <summary> 
        /// Parse comments and expand variables
        /// </summary>
        /// <param name="text">text with possible variables</param>
        /// <param name="valueProvider">custom tag value provider, if value provider is not defined only known tags will be expanded</param>
        /// <returns>returns text with replaced tags</returns>
        /// <exception cref="ArgumentNullException"><paramref name="text"/> is null</exception>
        public static string ExpandTags(string text, TagValueProvider valueProvider)
        {
            return TagHelper.ExpandTags(text, valueProvider ?? _knownTagValueProvider, _tagTraits);
        }

        /// <summary>
        /// Expand the known tags
        /// </summary>
        /// <param name="text">text with possible variables</param>
        /// <returns>returns text with replaced tags</returns>
        public static string ExpandTags(string text)
        {
            return ExpandTags(text, null);
        }

        /// <summary>
        /// returns known tag infomation
        /// </summary>
        public static IEnumerable<TagInformation> KnownTags
        {
            get
            {
                return _knownTags.Select(t => t.Information);
            }
        }

        /// <summary>
        /// get build processor tags
        /// </summary>
        /// <param name="queue">queue</param>
        /// <returns>Collection of BuildProcessor tags</returns>        
        public static IEnumerable<TagInformation> GetBuildProcessorTags(Queue queue)
        {
            queue.Refresh();
            Driver driver = queue.Driver;
            if (driver != null)
            {
                driver.Refresh();
                Device device = queue.Device;
                device.Refresh();
                Printer printer = driver.GetSupportedPrinters().First(p => p.ModelId == device.ModelId);
                IEnumerable<string> paths = driver.Properties.Concat(printer.Properties).Where(p => p.Name == "SubmitJobTags").Select(p => (object)p.Value).OfType<string>();

                foreach (string path in paths)
                {
                    foreach (TagInformation tag in LoadFromXmlFile(path))
                    {
                        yield return tag;
                    }
                }
            }
        }

        /// <summary>
        /// parse build processor tags xml file and get collection of tags
        /// </summary>
        /// <param name="path">Path to file with Build Processor tags</param>
        /// <returns>Collection of Build Processor tags</returns>
        private static IEnumerable<TagInformation> LoadFromXmlFile(string path)
        {
            var doc = XDocument.Load(path);
            XElement tagsElement = doc.Element(XName.Get("Tags", Print3DNamespace));
            if (tagsElement != null)
            {
                foreach (XElement tagElement in tagsElement.Elements(XName.Get("Tag", Print3DNamespace)))
                {
                    yield return ParseTagElement(tagElement);
                }
            }
        }

        /// <summary>
        /// parse tag xml element
        /// </summary>
        /// <param name="tagElement">tag xml element</param>
        /// <returns>parsed tag</returns>
        private static TagInformation ParseTagElement(XElement tagElement)
        {
            XAttribute nameAttribute = tagElement.Attribute("name");
            if (nameAttribute == null)
                throw new InvalidOperationException("Missed tag name.");

            XAttribute descriptionAttribute = tagElement.Attribute("description");
            if (descriptionAttribute == null)
                throw new InvalidOperationException("Missed tag description.");

            return new TagInformation { Name = nameAttribute.Value, Description = descriptionAttribute.Value };
        }

        #region Constructors
        static Tags()
        {
            _knownTagValueProvider = new KnownTagValueProvider();
            _tagTraits = new TagTraits { Prefix = EscapeCharacter.ToString(), Suffix = EscapeCharacter.ToString(), IgnoreCase = true };
            _knownTags = new[]
                {
                    new KnownTag
                        {
                            Information =
                                new TagInformation
                                    {
                                        Name = "UserName",
                                        Description = Resources.Tags.UserName
                                    },
                            Value = () => Environment.UserName
                        },
                    new KnownTag
                        {
                            Information =
                                new TagInformation
                                    {
                                        Name = "ComputerName",
                                        Description = Resources.Tags.ComputerName
                                    },
                            Value = () => Environment.MachineName
                        },
                    new KnownTag
                        {
                            Information = 
                                new TagInformation
                                    {
                                        Name = "Date",
                                        Description = Resources.Tags.Date
                                    },    
                            Value = () => DateTime.Now.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                        }
                };
        }
        #endregion

        #region KnownTagValueProvider class

        /// <summary>
        /// known tag value provider
        /// </summary>
        private sealed class KnownTagValueProvider : TagValueProvider
        {
            #region Overrided functions

            public override object GetTagValue(string tagName)
            {
                var knownTag = _knownTags.FirstOrDefault(t => string.Compare(t.Information.Name, tagName,
                                                                         StringComparison.InvariantCultureIgnoreCase) == 0);
                if (knownTag.Value != null)
                    return knownTag.Value();

                return base.GetTagValue(tagName);
            }
            #endregion
        }
        #endregion
    }
}
