using System.Resources;

// The language of the texts built into the assembly; the other languages come as satellite assemblies.
[assembly: NeutralResourcesLanguage("en")]
