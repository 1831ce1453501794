/*
 * Loads the package list described in BootstrapperApplicationData.xml, read from the directory of
 * this assembly. Load turns each WixPackageProperties element under the root into a Package, in
 * document order; the constructor is protected, so instances come from Load or a subclass.
 * GetPackageById then looks packages up by Id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Bootstrapper
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public class BootstrapperAppData
    {
        public static BootstrapperAppData Load()
        {
            var document = XDocument.Load(Path.Combine(Path.GetDirectoryName(typeof(BootstrapperAppData).Assembly.Location), "BootstrapperApplicationData.xml"));

            var packages = new List<Package>();
            foreach (var element in document.Root.Elements().Where(e => e.Name.LocalName == "WixPackageProperties"))
            {
                // Package, DisplayName and Vital are required: a missing one makes .Value throw
                // NullReferenceException. Vital is true only for the exact text yes.
                var package = new Package
                {
                    Id = element.Attribute("Package").Value,
                    DisplayName = element.Attribute("DisplayName").Value,
                    Vital = element.Attribute("Vital").Value == "yes",
                    InstallCondition = GetAttributeValueOrNull(element, "InstallCondition")
                };

                packages.Add(package);
            }

            var data = new BootstrapperAppData
            {
                Packages = packages
            };

            return data;
        }

        /// <summary>
        /// Lets optional attributes such as InstallCondition come out as null instead of throwing.
        /// </summary>
        private static string GetAttributeValueOrNull(XElement element, string attributeName)
        {
            var attribute = element.Attribute(attributeName);
            if (attribute == null)
            {
                return null;
            }

            return attribute.Value;

        }

        protected BootstrapperAppData() { }

        public IReadOnlyCollection<Package> Packages { get; protected set; }

        public sealed class Package
        {
            public string Id { get; set; }
            public string DisplayName { get; set; }
            public bool Vital { get; set; }
            public string InstallCondition { get; set; }
        }

        /// <summary>
        /// Linear ordinal, case-sensitive search returning the first match; an unknown id throws
        /// ArgumentException rather than returning null.
        /// </summary>
        public Package GetPackageById(string id)
        {
            foreach (var package in Packages)
            {
                if (string.CompareOrdinal(package.Id, id) == 0)
                {
                    return package;
                }
            }

            throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "No package '{0}' found.", id));
        }
    }
}
