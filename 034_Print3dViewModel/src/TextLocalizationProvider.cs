/*
 * Expands tags delimited by "$(res." and ")" in text, using strings from a named resource in an
 * assembly loaded from a file path. The first Localize call reads ResourceAssembly,
 * ResourceFileName and Culture once to build the provider, so later changes to them have no
 * effect. When the resources cannot be set up, text is returned unchanged.
 */
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using Nordeno.BuildProcessor.System.Helpers;
using Nordeno.Reflection;

namespace Print3dViewModel
{
	public sealed class TextLocalizationProvider
	{
		private sealed class TagValueFromResourceManagerProvider : TagValueProvider
		{
			private readonly ResourceManager _resourceManager;
			private readonly CultureInfo _culture;

			public TagValueFromResourceManagerProvider(ResourceManager resourceManager, CultureInfo culture)
			{
				_resourceManager = resourceManager;
				_culture = culture;
			}

			/// <summary>
			/// Lookup failures yield null instead of propagating out of tag expansion.
			/// </summary>
			public override object GetTagValue(string tagName)
			{
				try
				{
					return _resourceManager.GetString(tagName, _culture);
				}
				catch (System.InvalidOperationException)
				{
					return null;
				}
				catch (MissingManifestResourceException)
				{
					return null;
				}
				catch (MissingSatelliteAssemblyException)
				{
					return null;
				}
			}
		}

		private static readonly TagTraits _tagTraits = new TagTraits {Prefix = "$(res.", Suffix = ")", IgnoreCase = true};
		private bool _initialized;
		private Assembly _resourceAssembly;
		private TagValueProvider _tagValueProvider;

		public string ResourceAssembly { get; set; }

		public string ResourceFileName { get; set; }

		public CultureInfo Culture { get; set; }

		public string Localize(string text)
		{
			if (!_initialized)
			{
				// Loading needs both names to be non-blank and the assembly file to exist.
				// Otherwise a warning is traced if either name was set, and no provider is
				// created.
				if (!string.IsNullOrWhiteSpace(ResourceAssembly) && !string.IsNullOrWhiteSpace(ResourceFileName) && File.Exists(ResourceAssembly))
				{
					_resourceAssembly = Assembly.LoadFrom(ResourceAssembly);
					var resourceManager = new ResourceManager(ResourceFileName, _resourceAssembly);
					_tagValueProvider = new TagValueFromResourceManagerProvider(resourceManager, Culture);
				}
				else if (ResourceAssembly != null || ResourceFileName != null)
				{
					System.Diagnostics.Trace.TraceWarning("Cannot load resources from the assembly " + ResourceAssembly + " and the file name " + ResourceFileName);
				}

				// This is set even when loading failed, so a bad path is not retried on later
				// calls.
				_initialized = true;
			}

			if (_tagValueProvider != null)
			{
				// Expansion runs inside a resolver that is set up with the loaded resource
				// assembly and disposed right afterwards.
				using (var assemblyResolver = new AssemblyResolver())
				{
					assemblyResolver.SearchNearby(_resourceAssembly);
					return TagHelper.ExpandTags(text, _tagValueProvider, _tagTraits);
				}
			}

			return text;
		}
	}
}
